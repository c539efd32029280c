/*
 * Checks a name and password from the request against the account manager and answers with a
 * login-ok or login-error content type. On success it adds a devTANC cookie whose value is the
 * text of name.GetHashCode(), not the name itself.
 */
namespace jp.co.belnoria.impl.ios.action
{
  using System.Linq;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.controller;
  using System.Net;
  using System.Security.Principal;
  
  [ModuleAttribute(Name="Login")]
  public class LoginAction : HttpAction
  {
    void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      var q = request.Parameter;
      // A missing key makes First throw, while an empty value ends the request with no content
      // type set.
      string name = q.First(n => (n.Key == "name")).Value;
      
      if(string.IsNullOrEmpty(name) == true)
      {
        return;
      }

      string passwd = q.First(n => (n.Key == "password")).Value;
      
      if(string.IsNullOrEmpty(passwd) == true)
      {
        return;
      }

      jp.co.belnoria.ws.account.AccountManager account = jp.co.belnoria.ws.account.AccountManager.newManager();
      if(account.Check(name, passwd) == true)
      {
        // cookieにname情報を含んでおく
        Cookie c = new Cookie("devTANC", name.GetHashCode().ToString());
        response.AppendCookie(c);
        response.ContentType = "application/x-inspector-login-ok";
      }else{
        response.ContentType = "application/x-inspector-login-error";
      }
    }
  }
}
