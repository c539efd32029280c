/*
 * Abstract factory making an HttpView by name; newFactory fetches its implementation through
 * PluginManager.
 */
namespace jp.co.belnoria.ws.view
{
    public abstract class ViewFactory
    {
        public abstract HttpView CreateView(string name);

        public static ViewFactory newFactory(string name = null)
        {
            return PluginManager<ViewFactory>.GetInstance(name);
        }
    }
}
