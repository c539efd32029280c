/*
 * Creates a licence checker by its Module name through PluginManager: a new instance on each call,
 * or null when the name is unknown.
 */
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;

namespace jp.co.belnoria.impl.ios.license
{
    [Module(Name = "Default")]
    public class DefaultLicenseCheckerFactory : LicenseCheckerFactory
    {
        public override LicenseChecker CreateChecker(string name)
        {
            return PluginManager<LicenseChecker>.GetInstance(name);
        }
    }
}
