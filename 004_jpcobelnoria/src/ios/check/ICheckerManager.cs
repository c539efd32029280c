using System.Collections.Generic;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.ios.check
{
    /// <summary>Keeps the current list that devices are checked against.</summary>
    public interface ICheckerManager
    {
        /// <summary>The saved list, checked against the present devices; Current is null when there is none.</summary>
        void Load();
        /// <summary>Imports a list file under a name; false when the file does not pass.</summary>
        bool Load(string path, string name);
        IChecker Current { get; }
    }

    /// <summary>A list that devices are checked against.</summary>
    public interface IChecker
    {
        string Source { get; }
        string Name { get; }
        int Count { get; }
        int CheckedCount { get; }
        int DupeCount { get; }
        /// <summary>Each item of the row that matches the device's key, true when the device has its value; null when no row matches.</summary>
        Dictionary<string, object> Result(IDeviceInfo device);
    }
}
