/*
 * Creates tag helpers by Module name through PluginManager; an unknown name yields null.
 */
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "Default")]
    public class DefaultTagHelperManager : TagHelperManager
    {
        public override ITagHelper CreateTagHelper(string name)
        {
            return PluginManager<ITagHelper>.GetInstance(name);
        }
    }
}
