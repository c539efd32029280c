/*
 * Turns a semicolon-joined list of device UUIDs into an XML Devices document, taking device
 * details from per-device files under .\\connected. Each real UUID yields one Device element and
 * one (UUID, IMEI, time) tuple. The XML is saved to .\\restoretarget.xml, the tuples go to
 * LicenseReader, and the same XML text is returned as the response body.
 */
using System;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using System.Security.Principal;
using System.Net;
using System.Text;
using System.Linq;

using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.ios.device;
using Util;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

/// <summary>
/// 復元対象(デバイスのUUID)を取得し、返す機能集
/// </summary>
namespace jp.co.belnoria.impl.ios{
	[Module(Name="RestoreTarget")]
	public class RestoreDeviceAction:HttpAction
	{
		const string licprefix = "";
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			//UUIDのリストが、;で繋がれたものが一行で来る。
			string target = request.Parameter.First(n=>n.Key=="target").Value;
			// The target parameter above is read with First, so a request without it throws
			// InvalidOperationException before anything is written. Splitting "A;;B;" gives A, "",
			// B and "", and the empty parts are skipped in the loop.
			string[] uuidlist = target.Split(';');
			
			List<Tuple<string, string, DateTime>> ltup = new List<Tuple<string, string, DateTime>>();

			XDocument xresp = new XDocument();
			XElement root_devices = new XElement("Devices");

			//デバイスIDを分割-> UUID.xmlを開く-> デバイスID,シリアル,電話番号,OS,appleidを取り出す
			foreach(string uuid in uuidlist)
			{
				//中身が空白や空文字列だった場合は飛ばす
				//undefinedやnullの場合を想定
				if(string.IsNullOrWhiteSpace(uuid) || uuid=="undefined" || uuid=="null"){
					continue;
				}

				string deviceinfopath =    ".\\connected\\" + uuid + ".xml";
				// A UUID whose file is missing, or whose path would resolve outside .\\connected,
				// still gets a Device element holding only DeviceIdentifier and a tuple with an
				// empty IMEI, so every accepted UUID is reported.
				if(!IsFileInDirectory(".\\connected", deviceinfopath) || !File.Exists(deviceinfopath)){
				    root_devices.Add(new XElement("Device", new XElement("DeviceIdentifier", uuid)));
					ltup.Add(new Tuple<string, string, DateTime>(uuid??"", "", DateTime.Now));
					continue;
				}
				
				StreamReader sr =             new StreamReader(deviceinfopath);
				//ファイルの読み込み
				string text =             sr.ReadToEnd();
				sr.Close();
				// Element(...).Value is read without null checks. A device file lacking
				// DeviceName, SerialNumber, PhoneNumber, ProductVersion, AppleID or IMEI throws
				// NullReferenceException, which ends the request before restoretarget.xml is
				// written.
				XElement deviceinfo =             XElement.Parse(text);
				
				string m =             deviceinfo.Element("DeviceName").Value;
				string sn =             deviceinfo.Element("SerialNumber").Value;
				string pn =             deviceinfo.Element("PhoneNumber").Value;
				string pv =             deviceinfo.Element("ProductVersion").Value;
				
				string aid =             deviceinfo.Element("AppleID").Value;
				
				
				//リストへ追加
				root_devices.Add(new XElement("Device",
				                              new XElement("DeviceName", m),
				                              new XElement("DeviceIdentifier", uuid),
				                              new XElement("SerialNumber", sn),
				                              new XElement("PhoneNumber", pn),
				                              new XElement("ProductVersion", pv),
				                              new XElement("AppleID", aid)
				                             ));
				                             
				string im =             deviceinfo.Element("IMEI").Value;
				
				ltup.Add(new Tuple<string, string, DateTime>(uuid??"", im, DateTime.Now));
			}
			xresp.Add(root_devices);		

			//restoretarget.xmlファイルも更新
			string resptext = xresp.ToString();
			// Overwritten on every call, even with an empty Devices element when no UUID passes
			// the filter.
			File.WriteAllText(".\\restoretarget.xml", resptext);

			//ライセンスの書き込み。
			LicenseReader lr = new LicenseReader();
			lr.Initialize();
			lr.Consume(ltup.ToArray());
			
			response.ContentType = "application/xml";
			using(MemoryStream stream = new MemoryStream()){
				Byte[] data = Encoding.UTF8.GetBytes(resptext);
				stream.Write(data, 0, data.Length);
				stream.Position = 0;
				stream.CopyTo(response.OutputStream);	
				stream.Close();
			}
		}

		/// <summary>
		/// Returns true only when the resolved parent directory of path equals the resolved
		/// basedir, compared case-insensitively after trimming trailing separators. For example,
		/// .\\connected\\..\\x.xml resolves to the working directory and gives false, and so does
		/// .\\connected\\sub\\x.xml. Any exception during resolution, such as one for invalid
		/// characters, also gives false.
		/// </summary>
		private static bool IsFileInDirectory(string basedir, string path)
		{
			try{
				string basefull = Path.GetFullPath(basedir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string parent = Path.GetDirectoryName(Path.GetFullPath(path));
				return parent != null && string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), basefull, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception){
				return false;
			}
		}
	}
}
