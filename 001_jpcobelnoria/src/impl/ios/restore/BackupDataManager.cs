/*
 * Declares CSV validation result codes and the contracts for backup sets and their manager. In the
 * actions shown, Select is called before Current is read. Add returns the identifier that also
 * names the new set's folder.
 */
using System;
using System.Collections.Generic;
using Util;
using jp.co.belnoria.impl.ios.mobileconfig;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.restore
{
    /// <summary>
    /// SUCCESS is zero, and each nonzero value stands for one distinct failed check.
    /// </summary>
    public enum CSVERROR
    {
        SUCCESS = 0,
        NO_FILE = 1,
        NO_HEADER = 2,
        DUPLICATE_HEADER = 3,
        NOT_EQUAL_COLUMNNUM = 4,
        NO_APPLEID_COLUMN = 5,
        NO_PASSWORD_COLUMN = 6,
        EMPTY_APPLEID = 7,
        EMPTY_PASSWORD = 8,
        INVALID_APPLEID = 9
    }

    public interface IBackupDataInfo
    {
        void Initialize();
        string Name { get; }
        string Comment { get; }
        DateTime Modified { get; }
        DateTime Created { get; }
        string UUID { get; }
        int Count { get; }
        bool Delete(string devuuid);
    }

    public interface IBackupDataManager
    {
        IBackupDataInfo Current { get; }
        string Default { get; set; }
        void Select(string uuid);
        bool Delete(string uuid);
        string Add(string name, string comment);
        void Reload();
        IEnumerable<IBackupDataInfo> BackupDataList();
    }
}
