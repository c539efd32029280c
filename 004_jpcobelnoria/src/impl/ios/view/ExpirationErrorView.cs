/*
 * Renders htdocs\license-msg1.html, replaces each CONTROL tag with a tag helper's output, and
 * returns the text as UTF-8 with status 200. A tag's param is either a quoted literal or the name
 * of a controller property. A missing file gives an empty stream rather than null, so the
 * controller sends 200 with no body.
 */
namespace jp.co.belnoria.impl.ios.view
{
  using System;
  using System.Net;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.view;
  using System.IO;
  using jp.co.belnoria.ws.controller;
  
  [ModuleAttribute(Name="ExpirationError")]
  public class ExpirationErrorView : HttpView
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
      this.header = new WebHeaderCollection();
      string filepath = ".\\htdocs\\license-msg1.html";
      System.IO.MemoryStream stream = new System.IO.MemoryStream();
      if (File.Exists(filepath))
      {
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        string content = File.ReadAllText(filepath, encoding);
        jp.co.belnoria.ws.view.tag.TagHelperManager tagMgr = jp.co.belnoria.ws.view.tag.TagHelperManager.newManager("Default");
        // Matches tags like <CONTROL param="'x'" helper="Name"/>. The param text may be empty, but
        // the helper needs at least one character.
        var reg = new System.Text.RegularExpressions.Regex("<CONTROL\\s+param=\"(?<paramName>.*?)\"\\s+helper=\"(?<helper>.+?)\"\\s*/>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        string output = reg.Replace(content, delegate(System.Text.RegularExpressions.Match match) {
          string paramName = match.Groups["paramName"].Value;
          // The helper named in the tag is ignored, and every tag is processed by VersionString.
          string helper = "VersionString";
          
          object paramValue;
          if (string.IsNullOrEmpty(paramName))
          {
            paramValue = null;
          }
          else
          {
            // 'abc' becomes abc. All single quotes are removed, so 'a'b' becomes ab.
            if (paramName.StartsWith("\'") && paramName.EndsWith("\'"))
            {
              paramValue = paramName.Replace("\'", "");
            }
            else
            {
              paramValue = Util.Dynamic.GetProperty(controller, paramName);
            }
          }
          jp.co.belnoria.ws.view.tag.ITagHelper h = tagMgr.CreateTagHelper(helper);
          if((h != null)){
            object b = h.Process(paramValue);
            return b.ToString();
          }else{
            // If no helper is found, the tag is kept as written.
            return match.Value;
          }
        }
        );
        byte[] buf = encoding.GetBytes(output);
        stream.Write(buf, 0, buf.Length);
      }
      // The stream is left at its end, and the controller resets Position before copying.
      return stream;
    }
  }
}
