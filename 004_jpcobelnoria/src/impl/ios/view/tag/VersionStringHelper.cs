/*
 * Tag helper that ignores its argument and returns the version of the executing assembly as text.
 */
using System.Reflection;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
    /// <summary>このプログラムのバージョン</summary>
    [Module(Name = "VersionString")]
    public class VersionStringHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
