/*
 * Tracks the devices of one restore-point set in a list that is binary-saved beside the set's
 * devicedata folder, keyed by data file name. Set chooses the set and loads its list. UpdateAll
 * reconciles the list with the files on disk, and saves and records licence use only when
 * something changed. Subclasses can redirect the data folder, the list file and the device type
 * through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.impl.ios.device;
using Util;

namespace jp.co.belnoria.ios.device
{
  /// <summary>
  ///   復元点の端末(RestorePoint\&lt;UUID&gt;\devicedata\*.xml)を管理する。
  ///   端末のリストは DeviceList.xml に保存し、UpdateAll でフォルダと合わせる。
  /// </summary>
  public class RestorePointDeviceManager : IDeviceManager
  {
    private const string restorePath = "RestorePoint";
    private const string ListFile = "DeviceList.xml";
    private const string devicedata = "devicedata";
    /// <summary>
    /// The UUID of the set chosen by Set; the path members depend on it, so Set must run before
    /// they are used.
    /// </summary>
    protected string UUID;
    private DeviceList _deviceList = new DeviceList();

    [Serializable]
    private class DeviceList
    {
      /// <summary>
      /// Keyed by the data file name without .xml, which is taken as the device UUID.
      /// </summary>
      public Dictionary<string, IDeviceInfo> Devices = new Dictionary<string, IDeviceInfo>();
      public DateTime LastUpdate;
      public DateTime LastCollation;
    }

    /// <summary>端末ファイルのフォルダ</summary>
    protected virtual string DataFolder
    {
      get { return Path.Combine(jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory(), restorePath, UUID, devicedata); }
    }

    /// <summary>端末リストの保存先(null は保存しない)</summary>
    protected virtual string ListFilePath
    {
      get { return Path.Combine(jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory(), restorePath, UUID, ListFile); }
    }

    protected virtual IDeviceInfo CreateDevice(string uuid)
    {
      return new RestorePointDeviceInfo(uuid, UUID);
    }

    void IDeviceManager.Set(object o, bool? watchermode)
    {
      UUID = (string)o;
      string path = ListFilePath;
      // A null list path or a missing list file starts an empty list.
      _deviceList = path != null && File.Exists(path) ? Serializer<DeviceList>.DeserializeBin(path) : new DeviceList();
    }

    /// <summary>フォルダの端末を追加し、無くなった端末を外す。force なら変更された端末を読み直す。</summary>
    bool IDeviceManager.UpdateAll(bool force)
    {
      var files = FileUtil.GetFiles(DataFolder, "*.xml").ToDictionary(f => Path.GetFileNameWithoutExtension(f.Name), f => f.FullName);
      var removed = _deviceList.Devices.Keys.Where(n => !files.ContainsKey(n)).ToList();
      // && binds tighter than ||, so a file is added when it is new, or, with force, when its
      // current hash differs from the stored device's hash.
      var added = files.Where(f => !_deviceList.Devices.ContainsKey(f.Key) || force && _deviceList.Devices[f.Key].Hash != DeviceIO.FileHash(f.Value)).Select(f => f.Key).ToList();
      foreach (var uuid in removed)
      {
        _deviceList.Devices.Remove(uuid);
      }
      foreach (var uuid in added)
      {
        _deviceList.Devices[uuid] = CreateDevice(uuid);
      }
      // Saving and licence consumption happen only when the list changed, and only newly added or
      // re-read devices are passed on.
      if (removed.Count + added.Count > 0)
      {
        _deviceList.LastUpdate = DateTime.Now;
        ((IDeviceManager)this).Save();
        LicenseConsume(added);
      }
      return true;
    }

    private void LicenseConsume(List<string> uuids)
    {
      if (uuids.Count > 0)
      {
        // Each device is reported as its UUID, its IMEI value and its registration time.
        new jp.co.belnoria.impl.ios.license.LicenseReader().Consume(uuids.Select(n => new Tuple<string, string, DateTime>(n, (string)_deviceList.Devices[n].Value("IMEI"), _deviceList.Devices[n].Registered)).ToArray());
      }
    }

    bool IDeviceManager.Update(string uuid, bool force)
    {
      // Replaces the entry whatever force is, and does not save the list.
      _deviceList.Devices[uuid] = CreateDevice(uuid);
      _deviceList.LastUpdate = DateTime.Now;
      return true;
    }

    bool IDeviceManager.Delete(string devUUID, bool removeFile)
    {
      if (removeFile)
      {
        // The parent of the devicedata folder is the set folder, which holds the app and backup
        // directories.
        string setdir = Path.GetDirectoryName(DataFolder);
        if (Directory.Exists(Path.Combine(setdir, "app", devUUID)))
        {
          Directory.Delete(Path.Combine(setdir, "app", devUUID), true);
        }
        // Every backup directory whose name starts with the device UUID is removed, not only one
        // named exactly after it.
        foreach (var resdir in Directory.Exists(Path.Combine(setdir, "backup")) ? Directory.GetDirectories(Path.Combine(setdir, "backup"), devUUID + "*") : new string[0])
        {
          Directory.Delete(resdir, true);
        }
        File.Delete(Path.Combine(DataFolder, devUUID + ".xml"));
      }
      _deviceList.LastUpdate = DateTime.Now;
      // Returns false when the UUID was not listed; the list is not saved here.
      return _deviceList.Devices.Remove(devUUID);
    }

    IEnumerable<IDeviceInfo> IDeviceManager.List()
    {
      return _deviceList.Devices.Values;
    }

    int IDeviceManager.CountDevice()
    {
      return _deviceList.Devices.Count;
    }

    int IDeviceManager.CountUnmatchDevice()
    {
      return _deviceList.Devices.Values.Count(n => !n.IsMatched && n.IsChecked);
    }

    DateTime IDeviceManager.LastUpdate
    {
      get { return _deviceList.LastUpdate; }
    }

    IDeviceInfo IDeviceManager.Get(string uuid)
    {
      IDeviceInfo device;
      return uuid != null && _deviceList.Devices.TryGetValue(uuid, out device) ? device : null;
    }

    bool IDeviceManager.CheckHash()
    {
      // True only when every listed device still has its file and that file's hash equals the
      // stored one; an empty list gives true.
      return _deviceList.Devices.Values.All(n => File.Exists(Path.Combine(DataFolder, n.UUID + ".xml")) && n.Hash == DeviceIO.FileHash(Path.Combine(DataFolder, n.UUID + ".xml")));
    }

    bool IDeviceManager.Save()
    {
      string path = ListFilePath;
      // A null path or a missing set directory skips writing, yet the method still returns true.
      if (path != null && Directory.Exists(Path.GetDirectoryName(path)))
      {
        Serializer<DeviceList>.SerializeBin(_deviceList, path);
      }
      return true;
    }

    DateTime IDeviceManager.LastCollation
    {
      get { return _deviceList.LastCollation; }
    }

    /// <summary>全端末をリストと照合する</summary>
    void IDeviceManager.CheckAll(IChecker c)
    {
      foreach (var device in _deviceList.Devices.Values)
      {
        c.Result(device);
      }
      _deviceList.LastCollation = DateTime.Now;
      ((IDeviceManager)this).Save();
    }

    bool IDeviceManager.DeleteAll(bool removeFile)
    {
      // The keys are copied first because Delete removes entries from the dictionary being
      // enumerated.
      foreach (var uuid in _deviceList.Devices.Keys.ToList())
      {
        ((IDeviceManager)this).Delete(uuid, removeFile);
      }
      return ((IDeviceManager)this).Save();
    }
  }
}
