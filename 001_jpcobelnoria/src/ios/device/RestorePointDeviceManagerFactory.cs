/*
 * Registers the plugin name RestorePoint and returns a new RestorePointDeviceManager on every
 * call.
 */
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.device
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="RestorePoint")]
  public class RestorePointDeviceManagerFactory : DeviceManagerFactory
  {
    public override IDeviceManager newManager()
    {
      return new RestorePointDeviceManager();
    }
  }
}
