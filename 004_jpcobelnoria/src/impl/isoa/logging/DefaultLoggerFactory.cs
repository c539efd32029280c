/*
 * Returns a Logger from PluginManager for each newLogger call, looked up by an empty name.
 */
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.logging;

namespace jp.co.belnoria.impl.isoa.logging
{
    [Module(Name = "Default")]
    public class DefaultLoggerFactory : LoggerFactory
    {
        public override Logger newLogger()
        {
            return PluginManager<Logger>.GetInstance("");
        }
    }
}
