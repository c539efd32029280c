/*
 * Abstract factory for backup-data managers, looked up by plugin name. newFactory rescans plugins
 * on every call and returns the instance registered under the given name, such as MobileConfigSet
 * or RestorePoint, which callers then ask for a manager.
 */
using jp.co.belnoria.ws;

namespace jp.co.belnoria.impl.ios.restore
{
  public abstract class BackupDataManagerFactory
  {
    public abstract IBackupDataManager newManager();

    static public BackupDataManagerFactory newFactory (string name = null)
    {
      PluginManager<BackupDataManagerFactory>.FindPlugins (false);
      return PluginManager<BackupDataManagerFactory>.GetInstance (name);
    }
  }

  [jp.co.belnoria.ws.ModuleAttribute(Name="Deploy")]
  public class DeployMasterManagerFactory : jp.co.belnoria.ios.master.MasterManagerFactory
  {
    public override IBackupDataManager newManager() {
      return new DeployMasterManager();
    }
  }
}
