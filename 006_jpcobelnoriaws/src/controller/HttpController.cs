/*
 * Controller contract that looks up actions by name, supplies its view, and serves a parsed
 * request for a principal into a listener response.
 */
using System;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using System.Net;

namespace jp.co.belnoria.ws.controller
{
  public interface HttpController
  {
    HttpAction GetAction(String ActionName);
    HttpView GetView();
    void Service(RequestParser req, IPrincipal us, HttpListenerResponse response);
  }
}
