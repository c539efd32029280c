/*
 * Handles the RotateLog request by calling iOSLoggingAPI.Rotate. It ignores the request, the user
 * and the response, so nothing is written back.
 */
using System.Security.Principal;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.impl.isoa.logging;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "RotateLog")]
    public class RotateLogAction : HttpAction
    {
        void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, HttpListenerResponse response)
        {
            iOSLoggingAPI.Rotate();
        }
    }
}
