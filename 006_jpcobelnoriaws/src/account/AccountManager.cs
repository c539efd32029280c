/*
 * Abstract account service obtained through PluginManager by name: it checks a name and password,
 * lists users and maps an authenticated principal to its IUserInfo.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace jp.co.belnoria.ws.account
{
    public abstract class AccountManager
    {
        public abstract bool Check(string name, string password);
        public abstract IEnumerable<IUserInfo> GetUserList();
        public abstract IUserInfo GetCurrentUser(IPrincipal user);

        public static AccountManager newManager(string name = null)
        {
            return PluginManager<AccountManager>.GetInstance(name);
        }
    }
}
