/*
 * Factory registered under the module name Deploy that returns a new DeployDeviceManager on every
 * call.
 */
namespace jp.co.belnoria.ios.device
{
	using jp.co.belnoria.ws;
	
	[ModuleAttribute(Name="Deploy")]
	public class DeployDeviceManagerFactory : DeviceManagerFactory
	{
		public override IDeviceManager newManager()
		{
			return new DeployDeviceManager();
		}
	}
}
