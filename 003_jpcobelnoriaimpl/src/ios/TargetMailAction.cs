/*
 * Deletes any previous idstatus.xml in the program directory, then writes the addresses from the
 * "target" parameter to appleid/target.txt.
 */
using System;
using System.IO;
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
	[Module(Name = "TargetMailList")]
	public class TargetMailAction : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			string filePath = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "target.txt");
			string statusPathThis = Path.Combine(Util.Application.GetProgramDirectory(), "idstatus.xml");
			
			if (File.Exists(statusPathThis))
			{
				File.Delete(statusPathThis);
			}
			
			string target = request.GetParameter("target");
			
			// Each semicolon-separated piece becomes one line. For example, "a@x;b@y;" yields two
			// addresses and an empty last line.
			string[] torunMail = target.Split(new char[]{';'});
			
			File.WriteAllLines(filePath, torunMail);
		}
	}
}
