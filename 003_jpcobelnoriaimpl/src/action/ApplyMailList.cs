/*
 * Commits a checked upload: it parses appleid/tmp2list.csv and, if that succeeds, saves the stored
 * XML list and moves the CSV to mail.csv. The content type is set to the generic import error
 * first and changes to import-complete only on that path, so a missing or invalid file reports
 * failure.
 */
using System.IO;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.action
{
	[Module(Name = "ApplyMailList")]
	public class ApplyMailList : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			string csv1 = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "tmp2list.csv");
			response.ContentType = "application/x-pclist-import-error";
			if (File.Exists(csv1))
			{
				MailList list = new MailList();
				if (list.Init(csv1))
				{
					list.Save();
					
					string csv2 = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "mail.csv");
					if (File.Exists(csv2))
					{
						// The existing file is deleted first because File.Move throws when the
						// destination already exists.
						File.Delete(csv2);
					}
					File.Move(csv1, csv2);
					
					response.ContentType = "application/x-pclist-import-complete";
				}
			}
		}
	}
}
