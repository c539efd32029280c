using System;
using System.Collections.Generic;
using System.IO;
using jp.co.belnoria.impl.ios.app;

namespace jp.co.belnoria.ios.device
{
    /// <summary>One device's data file (root Root) and what is read from it.</summary>
    public interface IDeviceInfo
    {
        string UUID { get; }
        string Tag { get; }
        bool IsMatched { get; }
        string Name { get; }
        DateTime Registered { get; }
        /// <summary>The device's data file; the caller disposes it.</summary>
        Stream OpenStream();
        void CheckUnique();
        void Check();
        bool IsChecked { get; }
        int UnMatchCount { get; }
        string Hash { get; }
        string MasterHash { get; }
        object Value(string name);
        bool Supervised { get; }
        IEnumerable<IAppInfo> Apps { get; }
    }
}
