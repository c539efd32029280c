/*
 * Abstract access check picked through PluginManager by name; Serve lets a Basic-authenticated
 * request through only when Access returns 0 for it.
 */
using System.Security.Principal;

namespace jp.co.belnoria.ws.access
{
    public abstract class AccessControlManager
    {
        /// <summary>0 grants the request; anything else refuses it.</summary>
        public abstract int Access(RequestParser url, IPrincipal user);

        public static AccessControlManager newManager(string name = null)
        {
            return PluginManager<AccessControlManager>.GetInstance(name);
        }
    }
}
