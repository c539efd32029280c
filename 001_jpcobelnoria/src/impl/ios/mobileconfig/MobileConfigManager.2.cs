/*
 * Declares the contracts for configuration profiles. IMobileConfig exposes a profile's descriptive
 * fields and timestamps. IMobileConfigManager lists profiles, creates them from a path, imports,
 * adds and deletes them, returning bool from Import and Delete.
 */
using System;
using System.Collections.Generic;
using jp.co.belnoria.ios.device;
using Util;

namespace jp.co.belnoria.impl.ios.mobileconfig
{
    public interface IMobileConfig
    {
        string DisplayName { get; }
        string Description { get; }
        string Organization { get; }
        string FileName { get; }
        string Identifier { get; }
        DateTime Modified { get; }
        DateTime Created { get; }
    }

    public interface IMobileConfigManager
    {
        void Set(string id);
        DateTime Created { get; }
        DateTime Modified { get; }
        IMobileConfig Create(string path);
        IEnumerable<IMobileConfig> List();
        bool Import(string path);
        void Add(IMobileConfig mc);
        bool Delete(string uuid);
    }
}
