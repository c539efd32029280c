/*
 * One action step: it handles a parsed request for a principal by writing to the listener
 * response.
 */
using System.Web;
using System.Security.Principal;
using System.Net;

namespace jp.co.belnoria.ws.controller
{
  public interface HttpAction
  {
    void Proceed( RequestParser request, IPrincipal user, HttpListenerResponse response );
  }
}
