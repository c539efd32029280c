using System;
using System.Collections.Generic;
using jp.co.belnoria.ios.check;

namespace jp.co.belnoria.ios.device
{
    /// <summary>The devices of one place (a backup set, given to Set, or the connected devices).</summary>
    public interface IDeviceManager
    {
        void Set(object o, bool? watchermode = null);
        bool UpdateAll(bool force = false);
        bool Update(string UUID, bool force);
        bool Delete(string devUUID, bool removeFile);
        IEnumerable<IDeviceInfo> List();
        int CountDevice();
        int CountUnmatchDevice();
        DateTime LastUpdate { get; }
        IDeviceInfo Get(string uuid);
        bool CheckHash();
        bool Save();
        DateTime LastCollation { get; }
        void CheckAll(IChecker c);
        bool DeleteAll(bool removeFile);
    }
}
