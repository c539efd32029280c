/*
 * Given an IPrincipal, returns the current user's name after a fixed label, looked up through a
 * new AccountManager. Any other argument, including null, gives an empty string.
 */
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.account;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "UserInfo")]
    public class UserInfoHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            string ret = "";
            IPrincipal user =obj as IPrincipal;
            if (user != null)
            {
                AccountManager manager = AccountManager.newManager();
                IUserInfo userInfo=manager.GetCurrentUser(user);
                ret = string.Format( "ユーザ名: {0}",userInfo.Name);
            }
            return ret;
        }
    }
}
