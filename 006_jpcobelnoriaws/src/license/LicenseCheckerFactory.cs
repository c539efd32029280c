/*
 * Abstract factory creating a LicenseChecker by name; newFactory obtains the implementation from
 * PluginManager.
 */
namespace jp.co.belnoria.ws.license
{
    public abstract class LicenseCheckerFactory
    {
        public abstract LicenseChecker CreateChecker(string name);

        public static LicenseCheckerFactory newFactory(string name = null)
        {
            return PluginManager<LicenseCheckerFactory>.GetInstance(name);
        }
    }
}
