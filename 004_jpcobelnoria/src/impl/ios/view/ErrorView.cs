/*
 * Renders an HTML page chosen by the controller's MessageFile property, replacing each CONTROL tag
 * with the output of a named tag helper. MakeContent builds the headers as well as the body, so
 * Header and GetHeader only have values after it has run.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view
{
    /// <summary>The page named by the controller's MessageFile, its CONTROL tags filled.</summary>
    [Module(Name = "Error")]
    public class ErrorView : HttpView
    {
        private WebHeaderCollection header;

        string HttpView.GetHeader(string name)
        {
            return header[name];
        }

        WebHeaderCollection HttpView.Header()
        {
            return header;
        }

        HttpStatusCode HttpView.StatusCode()
        {
            return HttpStatusCode.OK;
        }

        Stream HttpView.MakeContent(HttpController controller)
        {
            header = new WebHeaderCollection();
            header.Add("Content-Type", "text/html; charset=utf-8");
            MemoryStream buffer = new MemoryStream();
            string htmlFile = (string)Util.Dynamic.GetProperty(controller, "MessageFile");
            // A missing file gives an empty body, with the HTML content type still set.
            if (File.Exists(htmlFile))
            {
                TagHelperManager tagMgr = TagHelperManager.newManager("Default");
                // Matches tags such as <CONTROL param="'Error'" helper="VersionString"/>,
                // capturing the param text and the helper name.
                Regex reg = new Regex(@"<CONTROL\s+param=""(?<paramName>.*?)""\s+helper=""(?<helper>.+?)""\s*/>", RegexOptions.IgnoreCase);
                string result = reg.Replace(File.ReadAllText(htmlFile, Encoding.UTF8), (match) =>
                {
                    string paramName = match.Groups["paramName"].Value;
                    object param = null;
                    // A quoted param is passed as literal text with its quotes removed ('Error'
                    // becomes Error); any other non-empty param names a controller property, and
                    // an empty one passes null.
                    if (paramName.StartsWith("'") && paramName.EndsWith("'"))
                    {
                        param = paramName.Replace("'", "");
                    }
                    else if (!string.IsNullOrEmpty(paramName))
                    {
                        param = Util.Dynamic.GetProperty(controller, paramName);
                    }
                    ITagHelper ins = tagMgr.CreateTagHelper(match.Groups["helper"].Value);
                    // An unknown helper leaves the tag unchanged in the page.
                    return ins != null ? ins.Process(param).ToString() : match.Value;
                });
                byte[] bytes = Encoding.UTF8.GetBytes(result);
                buffer.Write(bytes, 0, bytes.Length);
            }
            return buffer;
        }
    }
}
