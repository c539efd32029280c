/*
 * Serves the device list of one restore point as XML. It points a RestorePoint device manager at
 * the RestorePointID request parameter, refreshes it, and lists the devices newest first. For each
 * device it reads the stored device XML and copies the date, Apple ID, product version and serial
 * number into a Device element. An isAdmin flag is then appended, and the document is written to
 * the response as UTF-8.
 */
using System;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
	using System.Linq;
	using System.IO;
	using System.Text;
	using System.Xml.Linq;
	using System.Collections.Generic;
	using System.Net;
	using System.Security.Principal;
	using Util;
	using jp.co.belnoria.ws;

	/// <summary>
	/// データ復元用の端末一覧を表示するためのアクションクラス
	/// </summary>
	[ModuleAttribute(Name="RestoreTargetList")]
	public class RestoreTargetAction : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			// バックアップデータのIDを取得する
			string BackupUUID = request.GetParameter("RestorePointID");
				
			DeviceManagerFactory factory = DeviceManagerFactory.newFactory("RestorePoint");
			IDeviceManager manager = factory.newManager();
			manager.Set(BackupUUID, false);
			manager.UpdateAll(true);
			// Pointから検索
			XDocument doc = new XDocument();
			XElement devices = new XElement("Devices");
			foreach (IDeviceInfo info in manager.List().OrderByDescending(n => n.Registered)) {
				StreamReader buttonTag = new StreamReader(info.OpenStream());
				// Element returns null for a missing child, so a device file that lacks any of
				// these four elements makes .Value throw.
				XElement x = XElement.Parse(buttonTag.ReadToEnd());
				string createdDate = x.Element("Date").Value;
				string appleID = x.Element("AppleID").Value;
				string ProductVersion = x.Element("ProductVersion").Value;
				string SerialNumber = x.Element("SerialNumber").Value;
				buttonTag.Close();
				devices.Add(new XElement("Device",
					new XElement("DeviceName", info.Name),
					new XElement("DeviceIdentifier", info.UUID),
					new XElement("Date", createdDate),
					new XElement("AppleID", appleID),
					new XElement("SerialNumber", SerialNumber),
					new XElement("ProductVersion", ProductVersion)
				));
			}
			
			{
				bool isAdmin = false;
				if (user != null) {
					AccountManager manage = AccountManager.newManager();
					IUserInfo ue = manage.GetCurrentUser(user);
					// Group 0 is treated as administrator, the same rule DisplayNoneHelper uses.
					// With no logged-in user, isAdmin stays false.
					if (ue.Group == 0) {
						isAdmin = true;
					}
				}
				// isAdmin is added as a sibling of the Device elements inside Devices, so a client
				// walking the children sees it after the last Device.
				devices.Add(new XElement("isAdmin", isAdmin));
				doc.Add(devices);
				
				// 文字列をXMLで出力
				response.ContentType = "application/xml";
				// Neither XDocument.ToString nor Encoding.UTF8.GetBytes adds an XML declaration or
				// byte-order mark. The body is bare UTF-8 XML, staged in memory and then copied to
				// the output.
				using (MemoryStream stream = new MemoryStream()) {
					byte[] buttonCCStaticCtrl = Encoding.UTF8.GetBytes(doc.ToString());
					stream.Write(buttonCCStaticCtrl, 0, buttonCCStaticCtrl.Length);
					stream.Position = 0;
					stream.CopyTo(response.OutputStream);
					stream.Close();
				}
			}
		}
	}
}
