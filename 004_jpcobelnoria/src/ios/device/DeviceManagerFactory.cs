/*
 * Base for device manager factories. newFactory loads the plugins and returns the one registered
 * under the given name, and each subclass creates the manager.
 */
namespace jp.co.belnoria.ios.device
{
  using jp.co.belnoria.ws;
  
  public abstract class DeviceManagerFactory
  {
    public abstract IDeviceManager newManager();
    
    public static DeviceManagerFactory newFactory(string name = null)
    {
      // Plugins are searched first so that GetInstance can resolve the name.
      PluginManager<DeviceManagerFactory>.FindPlugins(false);
      return PluginManager<DeviceManagerFactory>.GetInstance(name);
    }
  }
}
