/*
 * Tag helper that returns the style declaration display:none; for users whose group is not 0, and
 * an empty string for group 0, so group-0-only markup is hidden from everyone else.
 */
using System.Security.Principal;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using jp.co.belnoria.ws;

	[ModuleAttribute(Name="DisplayNone")]
	public class DisplayNoneHelper : ITagHelper
	{
		object ITagHelper.Process(object obj)
		{
			// ログインユーザ
			IPrincipal principal = obj as IPrincipal;
			AccountManager account = AccountManager.newManager();
			IUserInfo userInfo = account.GetCurrentUser(principal);
			// 管理者以外には表示しない
			if (userInfo.Group != 0) {
				return "display:none;";
			}
			return "";
		}
	}
}
