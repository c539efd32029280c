/*
 * Moves the local license file into a folder named by the request's filepath parameter and reports
 * the outcome only through the response content type. Checks run in order: empty path, missing
 * license file, missing folder. Only after all three pass is the move tried, followed by
 * LicenseReader.Clear.
 */
namespace jp.co.belnoria.impl.ios.action
{
  using System.Linq;
  using System.Net;
  using System.Security.Principal;
  using System.IO;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.controller;
  using jp.co.belnoria.impl.ios.license;
  
  [ModuleAttribute(Name="LicenseExport")]
  public class LicenseExportAction : HttpAction
  {
    void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      var q = request.Parameter;
      // First throws if the parameter has no filepath key, so only a present but empty or null
      // value reaches the empty-path answer.
      string fpath = q.First(n => (n.Key == "filepath")).Value;

      if(string.IsNullOrEmpty(fpath) == true)
      {
        response.ContentType = "application/x-license-export-error-empty";
        return;
      }

      if(File.Exists(@".\conf\license.lic") == false)
      {
        response.ContentType = "application/x-license-export-error-nolic";
        return;
      }

      if(Directory.Exists(fpath) == false)
      {
        response.ContentType = "application/x-license-export-error-notfound";
        return;
      }
      string dest = Path.Combine(fpath, "license.lic");
      bool ok = false;
      // Any exception from the move or from Clear leaves ok false and is answered with the same
      // notfound type as a missing folder.
      try
      {
        File.Move(@".\conf\license.lic", dest);
        jp.co.belnoria.impl.ios.license.LicenseReader.Clear();
        ok = true;
      }
      catch
      {

      }
      if(ok == true)
      {
        response.ContentType = "application/x-license-export-complete";
      }else{
        response.ContentType = "application/x-license-export-error-notfound";
      }
    }
  }
}
