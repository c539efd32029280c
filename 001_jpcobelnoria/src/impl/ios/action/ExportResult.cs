/*
 * Exports .\\appleidstatus.xml as a CSV with serial, name, phone, IMEI, Apple ID and password
 * columns. The CSV is saved in Shift_JIS as deployresult.csv in FileUtil's temp directory. The
 * response carries no CSV data: its content type signals the outcome, and its body is a suggested
 * download name stamped with the current time. FileName exposes the path that was written.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Data;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Util;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.controller;

using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.action{
	[Module(Name="ExportResult")]
	public class ExportResult:HttpAction, IExportAction
	{
		/// <summary>
		/// Set only when a CSV is written. It stays null until then, and it keeps the previous path
		/// when the status file is missing.
		/// </summary>
		string _path;
				
		public string FileName{
			get{
				return _path;
			}
		}
			
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			string appleidstatus = ".\\appleidstatus.xml";
			string resulttext;
			if(File.Exists(appleidstatus)){
				resulttext = File.ReadAllText(appleidstatus);

			}else{
				// When the status file is missing, the response gets only this content type and an
				// empty body, and no CSV is written.
				response.ContentType = "application/x-iosinspector-noresult";
				
				return; 
			}

			var root = XElement.Parse(resulttext);
			
			StringBuilder res = new StringBuilder();
			res.AppendLine("Serial,Name,Tel,IMEI,AppleID,Password");

			foreach(var el in root.XPathSelectElements("/AppleID").ToArray())
			{
				// Element(...) returns null for a missing child, so the NullReferenceException
				// that follows is swallowed by the empty catch and that row is left out.
				try{
					string aid = el.Element("AppleID").Value;
					string apwd = el.Element("Password").Value;
					string d = el.Element("DeviceIdentifier").Value;
					string n = el.Element("DeviceName").Value;
					string s = el.Element("SerialNumber").Value;
					string t = el.Element("PhoneNumber").Value;

					string imei = "";
					if(el.Elements().Any(x=>x.Name=="IMEI")){
						imei = el.Element("IMEI").Value;
	
						imei = imei.Replace(" ", "");
						// After spaces are stripped, IMEIs of 15 or more characters get three
						// spaces inserted, so 123456789012345 becomes 12 345678 901234 5. Shorter
						// values stay unspaced.
						if(imei.Length>=15){
							imei = imei.Insert(2, " ").Insert(9, " ").Insert(16, " ");
						}
					}
					
					res.AppendFormat("{0},{1},{2},{3},{4},{5}", s, n, t, imei, aid, apwd);
					res.AppendLine();
				}
				catch
				{
				}
			}

			string dir = FileUtil.GetTempPath();
			Directory.CreateDirectory(dir);
			_path = Path.Combine(dir, "deployresult.csv");

			File.WriteAllText(_path, res.ToString(), Encoding.GetEncoding("Shift_JIS"));
			
			response.ContentType = "application/x-iosinspector-filename";
			var dt = DateTime.Now;
			string s1 = dt.ToString("_yyyyMMdd_HHmmss");
			string src = "展開結果" + s1 + ".csv";
			using(MemoryStream stream = new MemoryStream()){
				Byte[] data = Encoding.UTF8.GetBytes(src);
				stream.Write(data, 0, data.Length);
				stream.Position = 0;
				stream.CopyTo(response.OutputStream);	
				stream.Close();
			}
		}
	}
}
