/*
 * Builds a header-only CSV from the {Name} placeholders found in appleid/control.txt and writes it
 * to tmpmailcsv.csv in the temp folder. FileName exposes that path. The response body carries only
 * the download name AppleID.csv.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
	[Module(Name = "ExportMail")]
	public class ExportMail : HttpAction, IExportAction
	{
		/// <summary>
		/// Set only when control.txt exists, and null otherwise.
		/// </summary>
		private string _path;


		public string FileName
		{
			get
			{
				return _path;
			}
		}


		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			string tmplt = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "control.txt");
			if (!File.Exists(tmplt))
			{
				response.ContentType = "application/x-iosinspector-noresult";
			}
			else
			{
				HashSet<string> mailItems = new HashSet<string>();
				string[] t = File.ReadAllLines(tmplt, Encoding.GetEncoding("Shift_JIS"));
				// The lazy match keeps tokens apart, so "{a}{b}" yields a and b rather than
				// "a}{b".
				Regex r = new Regex(@"{(?<Name>.*?)}");
				foreach (string l in t)
				{
					foreach (Match m in r.Matches(l))
					{
						string name = m.Groups["Name"].Value;
						// The HashSet drops repeated names, and its enumeration order sets the
						// column order.
						mailItems.Add(name);
					}
				}
				
				StringBuilder sb = new StringBuilder();
				foreach (string i in mailItems)
				{
					// Every name is followed by a comma, so names Name and Mail produce
					// "Name,Mail,".
					sb.AppendFormat("{0},", i);
				}
				
				string tempFolder = Util.FileUtil.GetTempPath();
				Directory.CreateDirectory(tempFolder);
				_path = Path.Combine(tempFolder, "tmpmailcsv.csv");
				File.WriteAllText(_path, sb.ToString(), Encoding.GetEncoding("Shift_JIS"));
				
				response.ContentType = "application/x-iosinspector-filename";
				
				string outputName = "AppleID.csv";
				
				MemoryStream ms = new MemoryStream();
				byte[] bytes = Encoding.UTF8.GetBytes(outputName);
				ms.Write(bytes, 0, bytes.Length);
				ms.Position = 0;
				ms.CopyTo(response.OutputStream);
				ms.Close();
			}
		}
	}
}
