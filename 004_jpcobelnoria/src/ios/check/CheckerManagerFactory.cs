/*
 * Subclasses supply newChecker. newFactory runs PluginManager's plugin search, then returns the
 * factory registered under name.
 */
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.check
{
    public abstract class CheckerManagerFactory
    {
        public abstract ICheckerManager newChecker();

        public static CheckerManagerFactory newFactory(string name = null)
        {
            PluginManager<CheckerManagerFactory>.FindPlugins(true);
            return PluginManager<CheckerManagerFactory>.GetInstance(name);
        }
    }
}
