/*
 * Moves the request's uploaded file to appleid/tmplist.csv, replacing any earlier one, without
 * parsing it or setting a content type. CheckMailList reads the file from there.
 */
using System.IO;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
	[Module(Name = "ImportMailList")]
	public class ImportMailList : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			if (!string.IsNullOrEmpty(request.File) && File.Exists(request.File))
			{
				string csv = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "tmplist.csv");
				
				if (File.Exists(request.File))
				{
					if (File.Exists(csv))
					{
						File.Delete(csv);
					}
					File.Move(request.File, csv);
				}
			}
		}
		
	}
}
