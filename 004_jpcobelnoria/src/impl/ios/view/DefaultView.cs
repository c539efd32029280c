/*
 * Serves a static file from htdocs, at htdocs\View\Option taken from the controller's
 * ParsedRequest, with status 200 and a Content-Type chosen by extension. The controller is read by
 * property name through Util.Dynamic, so any controller that exposes ParsedRequest can use this
 * view. MakeContent replaces the header collection on every call, so Header and GetHeader reflect
 * the last call and the collection is null before the first. A missing file, or one whose full
 * path falls outside htdocs, gives a null stream, which the controllers answer with 404.
 */
namespace jp.co.belnoria.impl.ios.view
{
  using System;
  using System.Net;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.view;
  using System.IO;
  using jp.co.belnoria.ws.controller;
  
  [ModuleAttribute(Name="Default")]
  public class DefaultView : HttpView
  {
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
      RequestParser request = ((RequestParser)(Util.Dynamic.GetProperty(controller, "ParsedRequest")));
      // Example: View "html" and Option "index.html" give .\htdocs\html\index.html. The format
      // text is never empty, so the next check always passes.
      string filepath = string.Format(".\\htdocs\\{0}\\{1}", request.View, request.Option);
      Stream res = null;
      this.header = new WebHeaderCollection();
      if ((string.IsNullOrEmpty(filepath) == false))
      {
        // Rejects an Option such as ..\..\conf\license.lic whose full path leaves htdocs, even
        // when that file exists.
        if (File.Exists(filepath) && this.IsInsideDocumentRoot(filepath))
        {
          res = new MemoryStream();
          byte[] buffer = File.ReadAllBytes(filepath);
          res.Write(buffer, 0, buffer.Length);
          this.SetContentType(filepath);
        }
      }
      return res;
    }
    
    private bool IsInsideDocumentRoot(string filepath)
    {
      try
      {
        // The trailing separator stops a sibling folder such as htdocs2 from passing the prefix
        // test. Characters that make GetFullPath throw are treated as outside the root.
        string root = Path.GetFullPath(".\\htdocs").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(filepath);
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception)
      {
        return false;
      }
    }
    
    private void SetContentType(string filepath)
    {
      string contenttype;
      // The suffix tests are case-sensitive, so .PNG or an unknown extension such as .svg adds no
      // Content-Type header.
      if (filepath.EndsWith(".png"))
      {
        contenttype = "image/png";
      }
      else
      {
        if (filepath.EndsWith(".jpg"))
        {
          contenttype = "image/jpeg";
        }
        else
        {
          if (filepath.EndsWith(".css"))
          {
            contenttype = "text/css";
          }
          else
          {
            if (filepath.EndsWith(".js"))
            {
              contenttype = "text/javascript";
            }
            else
            {
              if (filepath.EndsWith(".html"))
              {
                contenttype = "text/html";
              }
              else
              {
                if (filepath.EndsWith(".gif"))
                {
                  contenttype = "image/gif";
                }
                else
                {
                  return;
                }
              }
            }
          }
        }
      }
      this.header.Add("Content-Type", contenttype);
    }
  }
}
