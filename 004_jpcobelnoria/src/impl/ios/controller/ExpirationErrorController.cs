/*
 * Renders the Default factory's Error view for every request and has no actions. Service stores
 * the request and user first, because the view reads them back through ParsedRequest and User.
 * GetView also sets MessageFile to the license-msg1 page, so MessageFile is null until GetView has
 * run once.
 */
namespace jp.co.belnoria.impl.ios.controller
{
  using System;
  using System.Net;
  using System.Security.Principal;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.controller;
  using jp.co.belnoria.ws.view;
  using System.IO;
  
  [ModuleAttribute(Name="ExpirationError")]
  public class ExpirationErrorController : HttpController
  {
    RequestParser _parsed;
    IPrincipal _user;
    String _errormessagefile;

    public RequestParser ParsedRequest
    {
      get
      {
        return _parsed;
      }
    }
    
    public IPrincipal User
    {
      get
      {
        return _user;
      }
    }
    
    public string MessageFile
    {
      get
      {
        return _errormessagefile;
      }
    }
    
    void HttpController.Service(RequestParser req, IPrincipal us, HttpListenerResponse response)
    {
      this._parsed = req;
      this._user = us;
      HttpView view = ((HttpController)(this)).GetView();
      if ((view != null))
      {
        Stream stream = view.MakeContent(((HttpController)(this)));
        if ((stream != null))
        {
          // Status and headers come from the view. Position is reset to 0 because the view leaves
          // the stream at its end after writing.
          response.StatusCode = ((int)(view.StatusCode()));
          response.Headers = view.Header();
          stream.Position = 0;
          stream.CopyTo(response.OutputStream);
          stream.Close();
        }
        else
        {
          // A null stream becomes 404, while a null view leaves the response untouched.
          response.StatusCode = 404;
        }
      }
    }
    
    HttpAction HttpController.GetAction(string ActionName)
    {
      throw new System.NotSupportedException();
    }
    
    HttpView HttpController.GetView()
    {
      ViewFactory factory = ViewFactory.newFactory("Default");
      HttpView view = factory.CreateView("Error");
      _errormessagefile = ".\\htdocs\\license-msg1.html";
      return view;
    }
  }
}
