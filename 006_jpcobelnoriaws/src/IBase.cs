/*
 * Contracts for choosing authentication schemes for each listener request and for building a start
 * page URI from a port number.
 */
using System;
using System.Net;

namespace jp.co.belnoria.ws
{
    public interface IAuthSwitch
    {
      AuthenticationSchemes GetAuthSchemes(HttpListenerRequest req);
    }

    public interface IStartPage
    {
      Uri StartPage(int port);
    }
}
