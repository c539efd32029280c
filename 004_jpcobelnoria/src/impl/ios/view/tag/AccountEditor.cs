/*
 * Fills the account editor template for the account named by the request's name parameter.
 * Placeholders {0} to {4} receive, in order: the HTML-encoded name, checked for group 0, the
 * registered time, the modified time, and a display:none attribute when no name is given.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.IO;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.account;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "AccountEditor")]
    public class AccountEditor : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            RequestParser parsed = obj as RequestParser;
            string user = parsed.GetParameter("name");
            string f = File.ReadAllText(@".\htdocs\helper\AccountEditorF.html");
            string ct = "";
            string mt = "";
            string gf = "";
            string dispNO = "";
            if (string.IsNullOrEmpty(user))
            {
                dispNO = "style=\"display:none\"";
            }
            else
            {
                AccountManager mana = AccountManager.newManager();
                IUserInfo info = mana.GetUserList().FirstOrDefault(n => n.Name == user);
                // An unknown name leaves the group, time fields empty while the name is still
                // shown.
                if (info != null)
                {
                    gf = info.Group == 0 ? "checked" : "";
                    mt = info.Modified.ToString();
                    ct = info.Registered.ToString();
                }
            }
            return string.Format(f, System.Web.HttpUtility.HtmlEncode(user), gf, ct, mt, dispNO);
        }
    }
}
