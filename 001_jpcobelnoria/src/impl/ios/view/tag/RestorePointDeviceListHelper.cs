/*
 * Renders a restore point's device list by running each device's XML through
 * restorepointdevicelist.xslt, with uuid, a running count and the supervised flag as parameters.
 * The joined output is wrapped in the RestorePointDeviceList template. The result is written to a
 * cache file, and two static fields record which restore point and LastUpdate it belongs to. A
 * request with the same pair returns the file directly, and this state is shared by all requests.
 */
using System;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using System.Collections.Generic;
	using System.Xml.XPath;
	using System.IO;
	using System.Linq;
	using System.Text;
	using jp.co.belnoria.ws;
	using Util;

	[ModuleAttribute(Name="RestorePointDeviceList")]
	public class RestorePointDeviceListHelper : ITagHelper
	{
		private const string ListFile = @"htdocs\cache\RestorePointDeviceList.html";
		/// <summary>
		/// With the default DateTime and a null UUID, the first request after start reuses an
		/// existing cache file only when uuid is null and LastUpdate is the default DateTime.
		/// </summary>
		private static DateTime lastupdated = new DateTime();
		private static string lastUUID = null;
			
		object ITagHelper.Process(object obj)
		{
			RequestParser request = (RequestParser)obj;
			string uuid = request.GetParameter("RestorePointID");
			DeviceManagerFactory factory = DeviceManagerFactory.newFactory("RestorePoint");
			IDeviceManager manager = factory.newManager();
			manager.Set(uuid, true);
			// 更新
			manager.UpdateAll(true);
			// カレントパスの取得
			string curDir = Util.Application.GetProgramDirectory();
			string file = Path.Combine(curDir, ListFile);
			// キャッシュが存在し、かつ、日付が同一で、バックアップデータのIDが同じ場合は、キャッシュを読む
			if (File.Exists(file) && lastupdated == manager.LastUpdate && lastUUID == uuid) {
				string ret = File.ReadAllText(file);
				return ret;
			}
			int counter = 0;
			string template = File.ReadAllText(@".\htdocs\helper\RestorePointDeviceList.html");
			StringBuilder builder = new StringBuilder();
			foreach (IDeviceInfo info in manager.List().OrderByDescending(n => n.Registered)) 
			{
				// 端末ストリームを取得
				Stream stream = info.OpenStream();
				// オブジェクトの変数に諸々を格納
				Dictionary<string, Object> objectmap = new Dictionary<string,object>();
				objectmap.Add("uuid", info.UUID);
				// Post-increment gives the first device 0, the second 1, and so on.
				objectmap.Add("count", counter++);
				objectmap.Add ("supervised", info.Supervised);

				string item = Util.XML.XslTransformToString(stream, @".\xslt\restorepointdevicelist.xslt", objectmap);
				// string.Format with no arguments still turns {{ into { and throws on any {n}
				// placeholder, so braces in the XSLT output must be escaped.
				string edited = string.Format(item);
				// ビルダーにアペンド
				builder.Append(edited);
				// 念のため
				stream.Close();
			}
			string result = string.Format(template, builder.ToString());
			// キャッシュフォルダの有無を確認。無ければ作る。
			if (!Directory.Exists(@".\htdocs\cache")) {
				Directory.CreateDirectory(@".\htdocs\cache");
			}
			File.WriteAllText(file, result);
			// The cache key is stored only after the file is written, so a failed write keeps the
			// previous key.
			lastupdated = manager.LastUpdate;
			lastUUID = uuid;
			return result;
		}
	}
}
