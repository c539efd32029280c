/*
 * Builds the system menu for a user passed as an IPrincipal; anything else yields an empty string.
 * Group 0 users get SystemMenu0, which includes the SystemMenu_Conf fragment only when
 * .\conf\setup.ini exists. Other users get SystemMenu1 with the fragment always included, and both
 * templates take the fragment as {0}.
 */
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.IO;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.account;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "SystemMenu")]
    public class RestoreMenuHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            string ret = "";
            IPrincipal user = obj as IPrincipal;
            if (user != null)
            {
                bool existSetupFile = File.Exists(@".\conf\setup.ini");
                // The fragment is read even when it ends up unused.
                string tap = File.ReadAllText(@".\htdocs\helper\SystemMenu_Conf.html");

                AccountManager manager = AccountManager.newManager();
                IUserInfo userInfo = manager.GetCurrentUser(user);
                if (userInfo.Group == 0)
                {
                    string templete = File.ReadAllText(@".\htdocs\helper\SystemMenu0.html");
                    ret = string.Format(templete,
                                        existSetupFile ? tap : "");
                }
                else
                {
                    string templete = File.ReadAllText(@".\htdocs\helper\SystemMenu1.html");
                    ret = string.Format(templete, tap);
                }
            }
            return ret;
        }
    }
}
