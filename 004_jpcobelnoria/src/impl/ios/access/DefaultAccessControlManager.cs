/*
 * Decides access from the Basic identity's name and password, checked through a new
 * AccountManager. It returns -1 for an empty name, 0 when the check passes and 1 otherwise.
 */
using System.Net;
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.access;

using jp.co.belnoria.ws.account;

namespace jp.co.belnoria.impl.ios.access
{
    [Module(Name = "Default")]
    public class DefaultAccessControlManager : AccessControlManager
    {
        public override int Access(RequestParser url, IPrincipal user)
        {
            HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)user.Identity;
            AccountManager mana = AccountManager.newManager();

            if (string.IsNullOrEmpty(identity.Name))
                return -1;//error
            if(mana.Check(identity.Name,identity.Password))
                return 0;

            return 1;
        }
    }
}
