/*
 * Abstract source of ITagHelper instances by name; newManager fetches the implementation from
 * PluginManager by the given name.
 */
namespace jp.co.belnoria.ws.view.tag
{
    public abstract class TagHelperManager
    {
        public abstract ITagHelper CreateTagHelper(string name);

        public static TagHelperManager newManager(string name = null)
        {
            return PluginManager<TagHelperManager>.GetInstance(name);
        }
    }
}
