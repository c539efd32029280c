/*
 * Sends the text of idstatus.xml as a UTF-8 XML body. The path is relative, so it resolves against
 * the process's current directory.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Net;
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
	[Module(Name = "AppleIDStatus")]
	public class AppleIDStatusAction : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			string filePath = ".\\idstatus.xml";
			string retValue = "";
			try
			{
				retValue = File.ReadAllText(filePath);
			}
			catch
			{
			}
			
			response.ContentType = "application/xml";

			MemoryStream ms = new MemoryStream();
			byte[] bytes = Encoding.UTF8.GetBytes(retValue.ToString());
			ms.Write(bytes, 0, bytes.Length);
			ms.Position = 0;
			ms.CopyTo(response.OutputStream);
			ms.Close();
		}
	}
}
