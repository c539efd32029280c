/*
 * Renders the saved list as an HTML table with a select-all checkbox in the header and one
 * checkbox row per key from MailList.Load. It returns an empty string when Load yields null.
 */
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl;

namespace jp.co.belnoria.impl.ios.view.tag
{
	[Module(Name = "CurrentMailList")]
	public class CurrentMailList : ITagHelper
	{
		object ITagHelper.Process(object obj)
		{
			MailList list = MailList.Load();
			if (list == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<table class=\"sortable\" id=\"targetList\">");
			sb.AppendLine("<tr>");
			sb.AppendLine("<th class=\"t_top unsortable\" width=\"20\">");
			sb.AppendLine("<input type=\"checkbox\" value=\"\" name=\"checkall\" onclick=\"checkAll()\" />");
			sb.AppendLine("</th>");
			sb.AppendLine("<th class=\"t_top\" width=\"400\">メールアドレス</th>");
			sb.AppendLine("<th class=\"t_top\" ></th>");
			sb.AppendLine("</tr>");
			foreach (string rawKey in list.Keys)
			{
				// The key is encoded once and reused as the checkbox value, the cell text and part
				// of the status cell's id.
				string key = System.Net.WebUtility.HtmlEncode(rawKey);
				sb.AppendLine("<tr>");
				// AppendFormat without placeholders behaves like Append, so a row's cells are not
				// separated by newlines.
				sb.AppendFormat("<td class=\"t_line01 no_img\" width=\"20\">");
				sb.AppendFormat("<input type=\"checkbox\" value=\"{0}\" name=\"mail\" />", key);
				sb.AppendFormat("</td>");
				sb.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", key);
				sb.AppendFormat("<td class=\"t_line01 no_img\" id=\"status_{0}\"></td>", key);
				sb.AppendLine("</tr>");
			}
			sb.AppendLine("</table>");
			return sb.ToString();
		}
	}
}
