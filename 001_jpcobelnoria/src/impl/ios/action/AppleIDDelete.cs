/*
 * Removes the configured Apple ID list conf\appleid.csv, relative to the working directory. The
 * response is left untouched.
 */
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.account;
using System.Security.Principal;
using System.IO;

namespace jp.co.belnoria.impl.ios.action
{
	[ModuleAttribute(Name="AppleIDDelete")]
	public class AppleIDDelete : HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			// File.Delete does nothing when the file is already absent.
			File.Delete(".\\conf\\appleid.csv");
		}
	}
}
