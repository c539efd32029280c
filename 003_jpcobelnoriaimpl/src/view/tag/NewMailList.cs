/*
 * Previews the upload waiting to be applied by parsing appleid/tmp2list.csv again and returning
 * MailList.Table's HTML. It returns an empty string when the file is missing or fails to parse.
 */
using System.IO;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl;

namespace jp.co.belnoria.impl.view.tag
{
	[Module(Name = "NewMailList")]
	public class NewMailList : ITagHelper
	{
		object ITagHelper.Process(object obj)
		{
			string csv = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "tmp2list.csv");
			if (File.Exists(csv))
			{
				MailList list = new MailList();
				
				if (list.Init(csv))
				{
					return list.Table();
				}
			}
			
			return "";
		}
	}
}
