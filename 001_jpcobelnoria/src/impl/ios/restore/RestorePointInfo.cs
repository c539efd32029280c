/*
 * Serializable record of a restore point: name, comment, creation time and a GUID string, all set
 * once by the two-argument constructor. Count and Modified are not taken from fields. Each is
 * fetched on every read from a new RestorePoint device manager set to this point's UUID, and
 * Delete works through the same kind of manager.
 */
using System;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Util;
using jp.co.belnoria.ios.device;


namespace jp.co.belnoria.impl.ios.restore{
	[Serializable]
	public class RestorePointInfo:IBackupDataInfo{
		string _name;//復元点の名前
		string _comment;//復元点コメント
		DateTime _created;//バックアップの作成日
		DateTime _modified;//バックアップの更新日
		string _uuid;//復元点UUID
		int _count;//復元点端末数
			
		/// <summary>
		/// Leaves every field at its default, including a null UUID.
		/// </summary>
		public RestorePointInfo()
		{
		}
		
		public RestorePointInfo(string name, string comment)
		{
			_name = name;
			_comment = comment;
			_created = DateTime.Now;
			_uuid = Guid.NewGuid().ToString();
			_count = 0;
			_modified = DateTime.Now;
		}
		string IBackupDataInfo.Name{
			get{
				return _name;
			}
		}
		
		string IBackupDataInfo.Comment{
			get{
				return _comment;
			}
		}
		/// <summary>
		/// Each read builds a fresh manager and calls Set, so the value reflects the device store
		/// at the moment of reading.
		/// </summary>
		DateTime IBackupDataInfo.Modified{
			get{
				DeviceManagerFactory fact = DeviceManagerFactory.newFactory("RestorePoint");
		        IDeviceManager dmgr = fact.newManager();
		        
				dmgr.Set(_uuid);
		        return dmgr.LastUpdate;
			}
		}
		DateTime IBackupDataInfo.Created{
			get{
				return _created;
			}
		}
		
	    string IBackupDataInfo.UUID{
			get{
				return _uuid;
			}
		}
		int IBackupDataInfo.Count{
			get{
				DeviceManagerFactory fact = DeviceManagerFactory.newFactory("RestorePoint");
		        IDeviceManager dmgr = fact.newManager();
		
				dmgr.Set(_uuid);
				return dmgr.CountDevice();
			}
		}
	    /// <summary>
	    /// Removes the device from this restore point and saves; returns true whatever the
	    /// manager's Delete did.
	    /// </summary>
	    bool IBackupDataInfo.Delete(string devuuid){
	    	//指定UUIDと一致するデバイスファイルを削除
	    	DeviceManagerFactory fact = DeviceManagerFactory.newFactory("RestorePoint");
	        IDeviceManager dmgr = fact.newManager();
		    dmgr.Set(_uuid);
		    dmgr.Delete(devuuid, true);
		    
		    dmgr.Save();
		    return true;
	    }
		void IBackupDataInfo.Initialize(){
			throw new NotSupportedException();
		}
	}
}
