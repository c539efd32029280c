/*
 * Validates an uploaded list by moving appleid/tmplist.csv to tmp2list.csv and parsing it with
 * MailList.Init, without saving it. The result goes out only as the response content type, with
 * ErrorRow and ErrorColumn headers on failure. ApplyMailList and NewMailList later read the
 * tmp2list.csv left behind by this step.
 */
using System.IO;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
	[Module(Name = "CheckMailList")]
	public class CheckMailList : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
		{
			string csv1 = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "tmplist.csv");
			if (File.Exists(csv1))
			{
				string csv2 = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "tmp2list.csv");
				if (File.Exists(csv2))
				{
					File.Delete(csv2);
				}
				// The move happens before parsing, so tmp2list.csv holds the latest upload even
				// when it is invalid.
				File.Move(csv1, csv2);
				
				MailList list = new MailList();
				if (list.Init(csv2))
				{
					response.ContentType = "application/x-pclist-import-ok";
				}
				else
				{
					response.Headers.Add("ErrorRow", list.Row.ToString());
					response.Headers.Add("ErrorColumn", list.Column.ToString());
					
					switch (list.ImportError)
					{
						case PCImportError.NoHeader:
							response.ContentType = "application/x-pclist-import-error-noheader";
							break;
						case PCImportError.DuplicateHeader:
							response.ContentType = "application/x-pclist-import-error-duplicateheader";
							break;
						case PCImportError.Count:
							response.ContentType = "application/x-pclist-import-error-count";
							break;
						case PCImportError.DuplicateKey:
							response.ContentType = "application/x-pclist-import-error-duplicatekey";
							break;
						// NotFound and any other unlisted error fall through to the generic error
						// type.
						default:
							response.ContentType = "application/x-pclist-import-error";
							break;
					}
				}
			}
			else
			{
				// Reports that no upload is waiting.
				response.ContentType = "application/x-pclist-import-none";
			}
		}
		
	}
}
