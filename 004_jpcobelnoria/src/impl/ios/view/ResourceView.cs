/*
 * Serves a string from the embedded resource set Resource1, keyed by the request's Option, after
 * expanding its CONTROL tags through tag helpers. Unlike the error view, the helper name here
 * comes from each tag. Pages with at least one tag get no-cache headers, because their text is
 * built from controller values. A missing or non-string resource gives the resource set's name as
 * the body, still with status 200.
 */
namespace jp.co.belnoria.impl.ios.view
{
  using System;
  using System.IO;
  using System.Net;
  using System.Reflection;
  using System.Resources;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.controller;
  using jp.co.belnoria.ws.view;
  using jp.co.belnoria.ws.view.tag;
  using Util;
  
  [ModuleAttribute(Name="Resource")]
  public class ResourceView : HttpView
  {
    /// <summary>
    /// Set by the first page with tags and never reset, so later calls on the same instance add the
    /// no-cache headers too.
    /// </summary>
    bool nocash = false;
    private WebHeaderCollection header;
    
    string HttpView.GetHeader(string name)
    {
      return this.header[name];
    }
    
    WebHeaderCollection HttpView.Header()
    {
      return this.header;
    }
    
    HttpStatusCode HttpView.StatusCode()
    {
      return System.Net.HttpStatusCode.OK;
    }
    
    Stream HttpView.MakeContent(HttpController controller)
    {
      this.header = new WebHeaderCollection();
      System.IO.MemoryStream stream = new System.IO.MemoryStream();
      RequestParser request = (RequestParser)Dynamic.GetProperty(controller, "ParsedRequest");
      string resourceName = "jp.co.belnoria.impl.ios.Resource1";
      Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
      ResourceManager local_rm = new ResourceManager(resourceName, assembly);
      // An unknown key gives null, and non-string resources such as byte arrays fail the type
      // test. Both cases take the else branch.
      object target = local_rm.GetObject(request.Option);
      if ((target != null) && (target.GetType() == typeof(string)))
      {
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        string content = target.ToString();
        TagHelperManager tagMgr = TagHelperManager.newManager("Default");

        var reg = new System.Text.RegularExpressions.Regex("<CONTROL\\s+param=\"(?<paramName>.*?)\"\\s+helper=\"(?<helper>.+?)\"\\s*/>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      if(reg.IsMatch(content)) {
        this.nocash = true;
      }

        string output = reg.Replace(content, delegate(System.Text.RegularExpressions.Match match) {
          string paramName = match.Groups["paramName"].Value;
          string helper = match.Groups["helper"].Value;
          
          object paramValue;
          if (string.IsNullOrEmpty(paramName))
          {
            paramValue = null;
          }
          else
          {
            if (paramName.StartsWith("\'") && paramName.EndsWith("\'"))
            {
              // 'abc' becomes the literal abc, with every single quote removed.
              paramValue = paramName.Replace("\'", "");
            }
            else
            {
              // Resolved by name on the controller; for example, param="User" passes the
              // controller's User principal to the helper.
              paramValue = Dynamic.GetProperty(controller, paramName);
            }
          }

          ITagHelper h = tagMgr.CreateTagHelper(helper);
          if((h != null)){
            object b = h.Process(paramValue);
            return b.ToString();
          }else{
            return match.Value;
          }
        }
        );
        if(this.nocash == true) {
          this.header.Add("Pragma", "no-cache");
          this.header.Add("Cache-Control", "no-cache");
          // An Expires date in the past marks the response as already stale.
          this.header.Add("Expires", "Thu, 01 Dec 1994 16:00:00 GMT");
        }
        byte[] buf = encoding.GetBytes(output);
        stream.Write(buf, 0, buf.Length);
      }
      else
      {
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        // The body is the resource set name rather than an error page.
        byte[] nofound = encoding.GetBytes(resourceName);
        stream.Write(nofound, 0, nofound.Length);
      }
      return stream;
    }
  }
}
