/*
 * Renders the summary of one restore point. It finds the backup whose UUID equals RestorePointID
 * and fills the RestorePointOneTable template once with the encoded name and comment, device
 * count, creation date, modification date and UUID. If nothing matches, it returns an empty
 * string.
 */
using System;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using jp.co.belnoria.ws;
	using System.Linq;
	using System.IO;
	using System.Text;

	[ModuleAttribute(Name="RestorePointOne")]
	public class RestorePointOneHelper : ITagHelper
	{
		object ITagHelper.Process(object obj)
		{
			// リクエスト情報
			RequestParser request = (RequestParser)obj;
			// uuid
			string uuid = request.GetParameter("RestorePointID");
			BackupDataManagerFactory managerFactory = BackupDataManagerFactory.newFactory("RestorePoint");
			IBackupDataManager manager = managerFactory.newManager();
			// テンプレート
			string template = File.ReadAllText(@".\htdocs\helper\RestorePointOneTable.html");
			StringBuilder builder = new StringBuilder();
			foreach (IBackupDataInfo info in manager.BackupDataList().Where(n => n.UUID == uuid)) {
				DateTime modified = info.Modified;
				// A Modified value of DateTime.MinValue is rendered as an empty field instead of a
				// date.
				builder.AppendFormat(template, System.Web.HttpUtility.HtmlEncode(info.Name), System.Web.HttpUtility.HtmlEncode(info.Comment), info.Count, info.Created.ToLongDateString(), modified == DateTime.MinValue ? "" : modified.ToLongDateString(), uuid);
				break;
			}
			return builder.ToString();
		}
	}
}
