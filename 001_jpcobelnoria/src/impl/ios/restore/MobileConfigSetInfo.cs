/*
 * Serializable description of one MobileConfigSet entry. Name, comment and a fresh GUID are fixed
 * by the two-argument constructor. Created, Modified and Count are read on each access from a new
 * DefaultMobileConfigManager bound to that GUID, so they reflect the profiles stored for the set.
 * Initialize and Delete likewise work through a manager bound to the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.impl.ios.mobileconfig;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;
using Util;

namespace jp.co.belnoria.impl.ios.restore
{
  /// <summary> エディタなどで必要な情報を表します。 </summary>
  [Serializable]
  public class MobileConfigSetInfo : IBackupDataInfo
  {
    #region フィールド

    private String _name;
    private String _comment;
    private DateTime _created;
    private DateTime _modified;
    private string _uuid;
    private int _count;

    #endregion

    #region 初期化

    /// <summary> 新しいインスタンスを生成します。 </summary>
    public MobileConfigSetInfo()
    {
    }

    /// <summary>
    ///   MobileConfigSetInfo オブジェクトを作成します。
    /// </summary>
    public MobileConfigSetInfo(String name, String comment)
    {
      _name = name;
      _comment = comment;
      _created = DateTime.Now;
      // This GUID string is the key passed to Set by every manager call in this class. An instance
      // made with the parameterless constructor has a null key.
      _uuid = Guid.NewGuid().ToString();
      _count = 0;
      _modified = DateTime.Now;
    }

    #endregion

    #region IBackupDataInfo メンバ

    void IBackupDataInfo.Initialize()
    {
      IMobileConfigManager conf = new DefaultMobileConfigManager();
      conf.Set(_uuid);
     }


    String IBackupDataInfo.Name
    {
      get { return _name; }
    }

    String IBackupDataInfo.Comment
    {
      get { return _comment; }
    }

    DateTime IBackupDataInfo.Modified {
      get { 
        IMobileConfigManager conf = new DefaultMobileConfigManager();
        conf.Set(_uuid);
        return conf.Modified; 
      }
    }

    DateTime IBackupDataInfo.Created {
      get { 
        IMobileConfigManager conf = new DefaultMobileConfigManager();
        conf.Set(_uuid);
        return conf.Created; 
      }
    }
    
    string IBackupDataInfo.UUID
    {
      get
      {
        return _uuid;
      }
    }

    int IBackupDataInfo.Count
    {
      get
      {
        IMobileConfigManager conf = new DefaultMobileConfigManager();
        conf.Set(_uuid);
        // Enumerates the bound manager's full profile list on every read to produce the count.
        return conf.List().Count();
      }
    }

    bool IBackupDataInfo.Delete(string devuuid)
    {
      IMobileConfigManager conf = new DefaultMobileConfigManager();
      conf.Set(_uuid);
      conf.Delete(devuuid);
      // Returns true whatever the manager's Delete did.
      return true;
    }

    #endregion
  }
}
