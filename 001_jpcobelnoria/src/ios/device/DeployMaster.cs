/*
 * In-memory, serializable set of devices for one deploy master, keyed by device UUID. It holds a
 * pointer to the master device and timestamps for the last change and the last full collation.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;

using jp.co.belnoria.impl.ios.device;

namespace jp.co.belnoria.ios.device{
	[Serializable]
	public class DeployMaster{
		string _uuid;
		DateTime _lastUpdate;
		DateTime _lastCollation;
		
		//参照用のデータベース
		Dictionary<string, IDeviceInfo> _devices;
		string _masterUUID;

		public  string Uuid{
			get{
				return _uuid;
			}
			set{
				_uuid = value;
			}
		}
		
		public DeployMaster()
		{
			_devices = new Dictionary<string, IDeviceInfo>();
		}

		/// <summary>
		/// Throws ArgumentNullException before any device is added, and KeyNotFoundException once
		/// the master's entry has been removed, since RemoveDevice leaves _masterUUID as it was.
		/// </summary>
		public IDeviceInfo Master{
			get{
				return _devices[_masterUUID];
			}
		}
		
		public IDeviceInfo this[string id]
		{
			get{
			    return (_devices[id]);
			}
		}
		
		public int Count
		{
			get{
			    return _devices.Keys.Count;
			}
		}

		public DateTime LastUpdate
		{
			get{
				return _lastUpdate;
			}
		}
		
		public IEnumerable<IDeviceInfo> List{
			get{
			    return _devices.Values;
			}
		}
		
		/// <summary>
		/// Clears the set first, so afterwards it holds exactly this device, which becomes the
		/// master.
		/// </summary>
		public void AddDevice(IDeviceInfo dev)
		{
			//ver.2で、端末を一台しかもたないもののため、クリアして再登録する
			_devices.Clear();			
			_devices.Add(dev.UUID, dev);
			_masterUUID = dev.UUID;
			_lastUpdate = DateTime.Now;
		}
		
		public bool RemoveDevice(string uuid)
		{
			// LastUpdate moves even when uuid was not in the set.
			_lastUpdate = DateTime.Now;
			return _devices.Remove(uuid);
		}
		
		/// <summary>
		/// Unlike AddDevice, this does not clear. A new UUID is added beside the existing ones and
		/// becomes master, while a known one is replaced by a fresh DeployDevice and the master
		/// stays the same.
		/// </summary>
		public bool UpdateDevice(string uuid)
		{
			_lastUpdate = DateTime.Now;
			if(_devices.ContainsKey(uuid))
			{
				_devices[uuid] = new DeployDevice(uuid, _uuid);
			}
			else
			{
				_devices.Add(uuid, new DeployDevice(uuid, _uuid));
				_masterUUID = uuid;
			}
			return true;
		}
		
		//全端末を照合した日時を記録
		public void CheckAllDevices()
		{
			_lastCollation = DateTime.Now;
		}
		
		//未照合端末をカウント
		public int CountUnmatchDevice()
		{
			return _devices.Values.Where(n=>!n.IsMatched && n.IsChecked).Count();
		}
		
		public DateTime LastCollation
		{
			get{
				return _lastCollation;
			}
		}
	}
}
