/*
 * Abstract factory for Logger instances; newFactory fetches the implementation from PluginManager
 * by name.
 */
namespace jp.co.belnoria.ws.logging
{
    public abstract class LoggerFactory
    {
        public abstract Logger newLogger();

        public static LoggerFactory newFactory(string name = null)
        {
            return PluginManager<LoggerFactory>.GetInstance(name);
        }
    }
}
