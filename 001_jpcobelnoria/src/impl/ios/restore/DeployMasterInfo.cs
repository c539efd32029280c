/*
 * Represents one deploy master as backup data. Name, comment, creation time and a new GUID are
 * fixed at construction. Modification time and device count are not stored: each read builds a
 * Deploy device manager pointed at that GUID and asks it. Deleting a device also goes through a
 * fresh manager and saves it, and Initialize is not supported.
 */
using System;
using System.Net.NetworkInformation;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.restore
{
	using System.Xml.XPath;
	using System.Xml.Xsl;

	/// <summary>
	/// 占有情報
	/// </summary>
	[Serializable()]
	public class DeployMasterInfo : IBackupDataInfo
	{
		/// <summary>
		/// This is the factory module name resolved by DeviceManagerFactory.newFactory, matching
		/// the Deploy attribute on DeployDeviceManagerFactory.
		/// </summary>
		private const string factoyName = "Deploy";
		private string _name;
		private string _comment;
		private DateTime _created;
		private DateTime _modified;
		private string _uuid;
		private int _count;
		
		/// <summary>
		/// Leaves every field at its default, so the UUID is null.
		/// </summary>
		public DeployMasterInfo()
		{}

		public DeployMasterInfo(string name, string comment)
		{
			_name = name;
			_comment = comment;
			_created = DateTime.Now;
			_uuid  = System.Guid.NewGuid().ToString();
			_count = 0;
			_modified = DateTime.Now;
		}
			
		// 名称
		string IBackupDataInfo.Name
		{
			get { return _name; }
		}
		// コメント
		string IBackupDataInfo.Comment
		{
			get { return _comment; }
		}
		// 改正日
		DateTime IBackupDataInfo.Modified
		{
			get
			{
				DeviceManagerFactory factory = DeviceManagerFactory.newFactory(factoyName);
				IDeviceManager manager = factory.newManager();
				// Each getter creates a new manager and points it at this master's UUID, so values
				// come from the manager at the moment of the read.
				manager.Set(_uuid, null);
				return manager.LastUpdate;
			}
		}
		// 作成日
		DateTime IBackupDataInfo.Created
		{
			get { return _created;}
		}
		// UUID
		string IBackupDataInfo.UUID
		{
			get
			{ return _uuid;}

		}
		// 端末数
		int IBackupDataInfo.Count
		{
			get
			{
				DeviceManagerFactory factory = DeviceManagerFactory.newFactory(factoyName);
				IDeviceManager manager = factory.newManager();
				manager.Set(_uuid, null);
				return manager.CountDevice();
			}
		}
		// 要素を削除する
		bool IBackupDataInfo.Delete(string devuuid)
		{
			DeviceManagerFactory factory = DeviceManagerFactory.newFactory(factoyName);
			IDeviceManager manager = factory.newManager();
			manager.Set(_uuid, null);
			manager.Delete(devuuid, true);
			manager.Save();
			// Returns true whenever the manager calls complete; a failure can only surface as an
			// exception.
			return true;
		}
		// 初期化する
		void IBackupDataInfo.Initialize()
		{ 
			throw new NotSupportedException();
		}
	}
}
