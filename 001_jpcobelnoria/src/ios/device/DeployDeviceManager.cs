/*
 * Keeps the device list of one Deploy master, chosen by UUID, in step with the per-device XML
 * files in Deploy\<UUID>\devicedata under the document directory. Set must run first: it selects
 * the master, loads DeviceList.xml or rebuilds it from the device files, and creates the single
 * FileSystemWatcher. The watcher only records which device files changed; UpdateAll later applies
 * those records, rehashes or rebuilds the list, and submits the devices it touched for license
 * consumption. List, watcher and lock are static, so every instance shares one master.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.Validation;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;
using Util;

namespace jp.co.belnoria.ios.device
{
  [jp.co.belnoria.ws.ModuleAttribute(Name = "Deploy")]
  public class DeployDeviceManager : IDeviceManager
  {
    private const string licprefix = "";
    private const string restorePath = "Deploy";
    private const string ListFile = "DeviceList.xml";
    private const string devicedata = "devicedata";
    /// <summary>
    /// Per-instance path to DeviceList.xml, assigned only in Set. Save does nothing on an instance
    /// where Set has not run.
    /// </summary>
    private string ListFilePath;
    /// <summary>
    /// UUID of the selected master, shared by all instances. Set compares against it to detect a
    /// switch.
    /// </summary>
    private static string UUID;
    /// <summary>
    /// Shared device list. Null means it must be loaded or rebuilt, and both Set and UpdateAll
    /// check for that.
    /// </summary>
    private static volatile DeployMaster _deviceList;
    private static FileSystemWatcher watcher;
    /// <summary>
    /// Set by the watcher handler and cleared by UpdateAll, both while holding locker.
    /// </summary>
    private static volatile bool changed;
    /// <summary>
    /// Names, without extension, of device files the watcher reported since the last UpdateAll.
    /// Replaced with an empty set when the master changes.
    /// </summary>
    private static HashSet<string> changedDevices;

    #region " IDeviceManager メンバ "

    /// <summary>
    /// Every new instance stops the shared watcher from raising events. Events resume only when Set
    /// is called with watchermode true.
    /// </summary>
    public DeployDeviceManager()
    {
      if (watcher != null){
        watcher.EnableRaisingEvents = false;
      }
    }

    void IDeviceManager.Set(object o, bool? watchermode)
    {
      var mod = false;
      // Switching to a different master drops the cached list, re-points the watcher and clears
      // pending changes. The first Set, made while no UUID is stored, does not count as a switch.
      if(!string.IsNullOrEmpty(UUID) && UUID != (string)o)
      {
        mod = true;
        _deviceList = null;
      }
      UUID = (string)o;

      string str2 = jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory();

      //データフォルダ
      string dataPath = Path.Combine(str2, restorePath, UUID, devicedata);

      if (!Directory.Exists(dataPath))
      {
        Directory.CreateDirectory(dataPath);
      }

      if(watcher == null)
      { 
        // The watcher is created only once, on the first Set, for that call's data folder. It
        // raises nothing until a watchermode of true is passed.
        watcher = new FileSystemWatcher(dataPath, "*.xml");
        watcher.Created += watcher_Changed;
        watcher.Changed += watcher_Changed;
      }
      else if(mod)
      {
        watcher.Path = dataPath;
      }

      // A null watchermode leaves the watcher's current state as it is.
      if(watchermode.HasValue)
      {
         watcher.EnableRaisingEvents = watchermode.Value;
      }

      if(changedDevices == null || mod)
      {
        changedDevices = new HashSet<string>();
      }

      ListFilePath = Path.Combine(str2, restorePath, UUID, ListFile);

      //デバイスリストファイル読み込み
      if (_deviceList == null || mod)
      {
        _deviceList = new DeployMaster ();
        _deviceList.Uuid = UUID;

        // A missing DeviceList.xml leaves the list empty. A file that fails to deserialize is
        // replaced by ReloadData, which rebuilds the list from the device files and saves it.
        if (File.Exists (ListFilePath)) {
          try{
          _deviceList = Serializer<DeployMaster>.DeserializeBin (ListFilePath);
          }catch{
            ReloadData();
          }
        }
      }
      else
      {
        _deviceList.Uuid = UUID;
      }
    }

    /// <summary>
    /// Runs on a watcher thread. The device UUID is the file name without its extension, so abc.xml
    /// gives abc, recorded for the next UpdateAll.
    /// </summary>
    static void watcher_Changed (object sender, FileSystemEventArgs e) {
      var file = new FileInfo(e.FullPath);
      var str = file.Name.Replace(file.Extension,"");
      locker.EnterWriteLock();
      try{
        changedDevices.Add(str);
        changed = true;
      }finally{
        locker.ExitWriteLock();
      }
     }

    /// <summary>
    /// Rebuilds the list with one DeployDevice per XML file in the data folder, writes it to
    /// DeviceList.xml, then submits every device for license consumption.
    /// </summary>
    private void ReloadData()
    {
      var list = new List<string>();
      string str2 = jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory();

      //データフォルダ
      string dataPath = Path.Combine(str2, restorePath, UUID, devicedata);

      _deviceList = new DeployMaster ();
      _deviceList.Uuid = UUID;
      //初めて作る場合はデータ入れ
      foreach(var file in FileUtil.GetFiles(dataPath, "*.xml", false))
      {
        var str = file.Name.Replace(file.Extension, "");
        var device = new DeployDevice(str, UUID);
        _deviceList.AddDevice(device);
        list.Add(str);
      }
      ((IDeviceManager)this).Save();

      LicenseConsume(list);
    }


    /// <summary>
    /// Sends one (UUID, IMEI, Registered) tuple per device in a single Consume call. Each UUID must
    /// already be in _deviceList. An empty list skips the license reader entirely.
    /// </summary>
    void LicenseConsume(List<string> uuids)
    {
      if (uuids.Count > 0) {
        var reader = new jp.co.belnoria.impl.ios.license.LicenseReader ();
        reader.Initialize ();
        var licl = new List<Tuple<string, string, DateTime>>();

        foreach (var uuid in uuids) {
          var imei = (string)_deviceList [uuid].Value ("IMEI");
          var rd = _deviceList [uuid].Registered;
          licl.Add (new Tuple<string, string, DateTime> (uuid??"", imei, rd));
        }
        //全リスト消費試行
        reader.Consume (licl.ToArray());
      }
    }

    /// <summary>
    ///   Uuidでリストに登録されているデバイスを全て更新する。
    /// </summary>
    bool IDeviceManager.UpdateAll(bool force)
    {
      // && binds tighter than ||, so work happens when a watcher change is pending, when force is
      // true, or when no list is loaded. Otherwise the method returns true at once.
      if (changed || _deviceList != null && force != false || _deviceList == null) {
        try{
          var cl = new List<string>();
          // Holding the write lock keeps the watcher handler from adding to changedDevices while
          // it is read and cleared.
          locker.EnterWriteLock();
          if(changed)
          {
             //ファイルの変更を検知したら追加、削除を判定
            changed = false;
            string recentChange = "";
            //最後に書き込まれた端末を残す
            foreach(var c in changedDevices.OrderByDescending(n => File.GetLastWriteTimeUtc(Path.Combine(jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory(), restorePath, UUID, devicedata, n + ".xml"))))
            {
              _deviceList.UpdateDevice(c);
              cl.Add(c);
              recentChange = c;
              break;
            }

            // The remaining pending names are discarded, so their changes are never applied.
            changedDevices.Clear();

            if(!string.IsNullOrEmpty(recentChange))
            {
              var rmmodel = new List<string>();
              foreach(var d in _deviceList.List)
              {
                if(recentChange != d.UUID)
                  rmmodel.Add(d.UUID);
              }
              foreach(var r in rmmodel)
                ((IDeviceManager)this).Delete(r, true);
            }


           //XMLにSave
            ((IDeviceManager)this).Save();
          }

          // 絶対パスを取得
          string str2 = jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory();

            string dataPath = Path.Combine(str2, restorePath, UUID, devicedata);

            string str;

          // With no loaded list, it is built from the data folder the same way ReloadData does,
          // and every device is queued for license consumption.
          if (_deviceList == null) {
            _deviceList = new DeployMaster ();
            _deviceList.Uuid = UUID;

            //初めて作る場合はデータ入れ
            foreach(var file in FileUtil.GetFiles(dataPath, "*.xml", false))
            {
              str = file.Name.Replace(file.Extension, "");
              var device = new DeployDevice(str, UUID);
              _deviceList.AddDevice(device);
              cl.Add(str);
            }

            (this as IDeviceManager).Save();
          }
          else if(_deviceList != null){
            //updateメソッド 追加と削除が同時に判定できない場合は定期的なチェックで
            if(force)
            {
              var removeems = new List<string>();
              //リストと相違がある場合は更新

              foreach(var dev in _deviceList.List)
              {
                // 正解のハッシュ値
                var fileName = dev.UUID + ".xml";
                foreach(var file in FileUtil.GetFiles(dataPath, fileName, true))
                {
                  var hash = jp.co.belnoria.impl.ios.device.DeviceIO.FileHash(file.FullName);
                  if(hash != dev.Hash)
                  { 
                    removeems.Add(dev.UUID);
                    cl.Add(dev.UUID);
                  }
                }
              }

              foreach(var uuid in removeems)
              {
                _deviceList.UpdateDevice(uuid);
                cl.Add(uuid);
              }

              // DeviceList.xml is rewritten only when at least one device was updated.
              if(removeems.Count > 0)
              {
                (this as IDeviceManager).Save();
              }
            }
        
          }
          // Every device updated, kept or added in this run is submitted for license consumption.
          LicenseConsume(cl);
        }finally{
          locker.ExitWriteLock();
        }
      }
      // Returns true in every case, including when nothing needed doing.
      return true;
    }

    /// <summary> 指定されたデバイスの情報を Update する。 </summary>
    bool IDeviceManager.Update(string UUID, bool force)
    {
      // The UUID parameter hides the static field, so here it is the device's ID.
      return _deviceList.UpdateDevice(UUID);
    }

    /// <summary> UUID で指定されたデバイスを削除する。 </summary>
    /// <param name="devUUID">デバイス固有の UUID。</param>
    /// <param name="removeFile">ファイルを削除するか。</param>
    /// <returns>成功すれば true、失敗すれば false。</returns>
    bool IDeviceManager.Delete(string devUUID, bool removeFile)
    {
      // With removeFile, three things are removed before the list entry: the device's app folder,
      // every top-level folder under backup whose name starts with the device UUID, and its
      // devicedata XML. The app and backup folders must exist, because Directory.Delete and
      // GetDirectories throw for missing ones.
      if(removeFile){
        string str = jp.co.belnoria.impl.ios.DeviceRestore.GetDocumentDirectory();
        string managementFile = Path.Combine(new string[]
                                  { str
                                  , restorePath
                                  , UUID
                                  , "app"
                                  , devUUID
                                  });
        // ディレクトリごと削除
        Directory.Delete (managementFile, true);

        managementFile = Path.Combine(str, restorePath, UUID, "backup");

        var resDirs = Directory.GetDirectories(managementFile, devUUID + "*", SearchOption.TopDirectoryOnly);
        foreach (var resdir in resDirs) {
          // ディレクトリごと削除
          Directory.Delete (resdir, true);
        }

        managementFile = Path.Combine(new string[]
                                    { str
                                    , restorePath
                                    , UUID
                                    , devicedata
                                    , devUUID + ".xml"
                                    });
        File.Delete (managementFile);
      }

      // Returns RemoveDevice's result for the in-memory list; the file removal above stays done
      // either way.
      return _deviceList.RemoveDevice (devUUID);
    }

    /// <summary>
    ///   すべてのデバイス情報のリストを List で返す。
    /// </summary>
    /// <returns>
    ///   デバイス情報を含む List<IDeviceInfo>。失敗時は空。
    /// </returns>
    System.Collections.Generic.IEnumerable<IDeviceInfo> IDeviceManager.List()
    {
      // This and the readers below use the shared list directly and need Set to have run first,
      // since _deviceList is null before that.
      return _deviceList.List;
    }

    /// <summary>
    ///   マネージャーが保持しているデバイスの数を返す。
    /// </summary>
    /// <returns>
    ///   デバイスの数。
    /// </returns>
    int IDeviceManager.CountDevice()
    {
      return _deviceList.Count;
    }

    /// <summary>
    ///   接続中で適正でないとみなされるデバイスの数を返す。
    /// </summary>
    /// <returns>
    ///   適正でないデバイスの数。
    /// </returns>
    int IDeviceManager.CountUnmatchDevice()
    {
      return _deviceList.CountUnmatchDevice();
    }

    /// <summary>
    ///   マネージャーが最後に UpdateAll を行った日付を返す。
    /// </summary>
    /// <returns>
    ///   最後に UpdateAll を行った日付。
    /// </returns>
    DateTime IDeviceManager.LastUpdate
    {
      get { return _deviceList.LastUpdate; }
    }

    /// <summary>
    ///   指定された UUID を持つデバイスを取得する。
    /// </summary>
    /// <param name="uuid">Uuid。</param>
    /// <returns>該当するデバイス情報は null か、デバイス情報のオブジェクト。</returns>
    IDeviceInfo IDeviceManager.Get(string uuid)
    {
      return _deviceList [uuid];
    }

    #endregion

    /// <summary>
    ///   デバイスリストのすべての端末のハッシュ値をチェックする。
    /// </summary>
    /// <returns> 成功したら true、失敗したら false。
    /// </returns>
    bool IDeviceManager.CheckHash()
    {
      return jp.co.belnoria.ios.Validation.Validator.ValidateAllHash();
    }

    //save file
    bool IDeviceManager.Save()
    {
      // Writes the binary serialization of the whole shared list to the .xml-named file, and
      // always returns true.
      if (!string.IsNullOrEmpty (ListFilePath)) {
        Serializer<DeployMaster>.SerializeBin (_deviceList, ListFilePath);
      }
      return true;
    }

    DateTime IDeviceManager.LastCollation
    {
      get { return _deviceList.LastCollation; }
    }

    /// <summary>
    /// Forces an UpdateAll, so file hashes are compared first, then checks every device and saves
    /// the results.
    /// </summary>
    void IDeviceManager.CheckAll(IChecker c)
    {
      (this as IDeviceManager).UpdateAll(true);
      _deviceList.CheckAllDevices ();
      (this as IDeviceManager).Save();
    }

    bool IDeviceManager.DeleteAll(bool removeFile){
      try{
        locker.EnterWriteLock();
        if (_deviceList != null) {
          // UUIDs are copied first because Delete removes entries from the list that would
          // otherwise be enumerated.
          var stack = new List<string>();
          foreach (var dev in _deviceList.List) {
            stack.Add (dev.UUID);
          }
          foreach (var uuid in stack)
            (this as IDeviceManager).Delete (uuid, removeFile);
          (this as IDeviceManager).Save ();
        }
      }finally{
        locker.ExitWriteLock();
      }

      return true;
    }

    /// <summary>
    /// Static lock shared by all instances and the watcher handler. UpdateAll and DeleteAll hold
    /// the write lock while changing the list, and the Delete and Save calls they make run inside
    /// it.
    /// </summary>
    static System.Threading.ReaderWriterLockSlim locker = new System.Threading.ReaderWriterLockSlim();

  }
}
