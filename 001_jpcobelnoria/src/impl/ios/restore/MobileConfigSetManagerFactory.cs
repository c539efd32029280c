/*
 * Registers the plugin name MobileConfigSet, which the import action and the profile list helper
 * pass to newFactory, and creates a new MobileConfigSetManager per call.
 */
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;
using Util;

namespace jp.co.belnoria.impl.ios.restore
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="MobileConfigSet")]
  public class MobileConfigSetManagerFactory : BackupDataManagerFactory
  {
    public override IBackupDataManager newManager() {
      return new MobileConfigSetManager();
    }
  }
}
