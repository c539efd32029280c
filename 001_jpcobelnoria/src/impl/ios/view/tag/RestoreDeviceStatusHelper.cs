/*
 * Renders one restore point's device table as HTML. It points a RestorePoint device manager at the
 * RestorePointID parameter and refreshes it. For each device, newest first, it fills the
 * RestoreStatusLine template and then places all rows into the RestoreStatusTable template.
 */
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using System.Xml.XPath;
	using System.Xml.Linq;
	using jp.co.belnoria.ws;
	using System.IO;
	using System.Text;
	using System.Linq;

	[ModuleAttribute(Name="RestoreDeviceStatus")]
	public class RestoreDeviceStatusHelper : ITagHelper
	{
		object ITagHelper.Process(object obj)
		{
			RequestParser request = (RequestParser)obj;
			// リクエスト情報
			string uuid = request.GetParameter("RestorePointID");
			// restorepoint/端末名/UUID
			// 占有
			DeviceManagerFactory factory = DeviceManagerFactory.newFactory("RestorePoint");
			IDeviceManager manager = factory.newManager();
			manager.Set(uuid, false);
			// 更新、占有も実行する
			manager.UpdateAll(true);
			// restorestatus.html
			string template = File.ReadAllText(@".\htdocs\helper\RestoreStatusTable.html");
			// Both templates are used as string.Format patterns, so literal braces in them must be
			// doubled or formatting throws.
			string line = File.ReadAllText(@".\htdocs\helper\RestoreStatusLine.html");
			StringBuilder builder = new StringBuilder();
			foreach (IDeviceInfo info in manager.List().OrderByDescending(n => n.Registered)) 
			{
				StreamReader buttonTag = new StreamReader(info.OpenStream());
				string text = buttonTag.ReadToEnd();
				buttonTag.Close();
				XElement x = XElement.Parse(text);
				string createdDate = x.Element("Date").Value;
				string appleID = x.Element("AppleID").Value;
				// Placeholders are {0} UUID, {1} name, {2} Apple ID and {3} date. Only the name
				// and Apple ID are HTML-encoded.
				builder.AppendFormat(line, info.UUID, System.Web.HttpUtility.HtmlEncode(info.Name), System.Web.HttpUtility.HtmlEncode(appleID), createdDate);
			}
			// テンプレートをしまう
			return string.Format(template, builder.ToString());
		}
	}
}
