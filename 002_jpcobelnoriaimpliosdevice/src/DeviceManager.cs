using System;
using System.IO;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;

namespace jp.co.belnoria.impl.ios.device {
    /// <summary>
    /// A device whose data file the device program wrote into the devicedata folder.
    /// </summary>
    [Serializable]
    public class DeviceInfo : RestorePointDeviceInfo {
        public DeviceInfo(String uuid) : base(uuid, DeviceIO.DeviceDataFolder, "devicedata") {
        }
        protected override String FileName() {
            return Path.Combine(DeviceIO.DeviceDataFolder, ((IDeviceInfo)this).UUID + ".xml");
        }
    }

    /// <summary>
    /// The devices in the devicedata folder, read afresh by each manager; the list is not saved.
    /// </summary>
    public class DeviceManager : RestorePointDeviceManager {
        public DeviceManager() {
            ((IDeviceManager)this).UpdateAll(false);
        }
        protected override String DataFolder {
            get { return DeviceIO.DeviceDataFolder; }
        }
        protected override String ListFilePath {
            get { return null; }
        }
        protected override IDeviceInfo CreateDevice(String uuid) {
            return new DeviceInfo(uuid);
        }
    }

    [Module(Name = "Default")]
    public class DefaultDeviceManagerFactory : DeviceManagerFactory {
        public override IDeviceManager newManager() {
            return new DeviceManager();
        }
    }
}
