/*
 * Checks the devices named in the target parameter, a semicolon-separated list of UUIDs, against
 * the Apple IDs configured in conf\appleid.csv. The result is reported only through the response
 * content type. Each failing device is written as a DEVICE entry with STATUS 22 into
 * restorestatus.xml in the working directory, replacing the previous file. If the CSV cannot be
 * loaded, the check fails and the file is not touched.
 */
using System;
using System.Net;
using System.Xml.Linq;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.account;
using System.Security.Principal;


namespace jp.co.belnoria.impl.ios.action
{
	[ModuleAttribute(Name="AppleIDCheck")]
	public class AppleIDCheck : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			// 対象端末のUUIDを取得する
			string stemp = System.Linq.Enumerable.First<System.Collections.Generic.KeyValuePair<string,string>>(request.Parameter, n => n.Key == "target").Value;
			string[] temp = stemp.Split(';');
			// 確認結果
			bool isresult = true;
			// AppleIDチェック

			string AppleIDCSV = ".\\conf\\appleid.csv";
			AppleIDManager appmanager = new AppleIDManager();
			// 構成済みAppleIDと比較して同一かどうかチェック
			if (!appmanager.Load(AppleIDCSV))
			{
				// Load失敗、チェックを中断、チェック失敗を返す
				isresult = false;
			}
			else{
				XDocument xmlString = new XDocument();
				// 正常
				XElement node = new XElement("DEVICESTATUS");
				foreach (string str in temp) {
					// Blank segments, such as the one left by a trailing semicolon, are skipped
					// rather than checked.
					if(!string.IsNullOrWhiteSpace(str))
					{
						if (!appmanager.CheckConnectedDevice(str))
						{
							isresult = false;
							// 接続してあるUUID
							node.Add(new XElement("DEVICE", new XElement("UUID", str),
							                          // 通知
							                          new XElement("STATUS", 22),
							                          // 0-100%
							                          new XElement("PROGRESS", -1),
							                          // 接続フラグ
							                          new XElement("CONNECT", 0)));
						}
					}
				}
				xmlString.Add(node);
				string watch = xmlString.ToString();
				// The file is rewritten even when every device passes, leaving only an empty
				// DEVICESTATUS element.
				System.IO.File.WriteAllText(".\\restorestatus.xml", watch);
			}
			response.ContentType = (isresult==true)
				// AppleIDが構成AppleIDと一致
				? "application/x-appleid-check-success"
				: "application/x-appleid-check-failure";
		}
	}
}
