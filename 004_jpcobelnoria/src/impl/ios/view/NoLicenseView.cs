/*
 * Renders only the license and license_import pages as requested and replaces every other option
 * with ErrorPage. The chosen .\htdocs\<name>.html is expanded with the same CONTROL-tag rules as
 * HTMLView, and no-cache headers are added when a tag is present. Status is always 200, and a
 * missing file gives an empty body.
 */
using System;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view
{
    [Module(Name = "NoLicense")]
    public class NoLicenseView : HttpView
    {
        private bool nocash = false;
        private WebHeaderCollection header;
        private string _errorpage;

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

        /// <summary>
        /// This property is write-only and must be set before MakeContent. Otherwise any other
        /// option yields a null name and the path .\htdocs\.html.
        /// </summary>
        public string ErrorPage
        {
            set { _errorpage = value; }
        }
        Stream HttpView.MakeContent(HttpController controller)
        {
            header = new WebHeaderCollection();
            MemoryStream buffer = new MemoryStream();

            RequestParser request = (RequestParser)Util.Dynamic.GetProperty(controller, "ParsedRequest");
            string option = request.Option;
            // For example, option license renders .\htdocs\license.html, while option index
            // renders the ErrorPage file instead.
            if (option != "license" && option != "license_import")
            {
                option = _errorpage;
            }

            string htmlFile = string.Format(@".\htdocs\{0}.html", option);
            if (File.Exists(htmlFile))
            {
                Encoding encoding = Encoding.UTF8;
                string content = File.ReadAllText(htmlFile, encoding);

                TagHelperManager tagMgr = TagHelperManager.newManager("Default");

                // The pattern expects param before helper, both in double quotes, and helper must
                // be non-empty.
                Regex reg = new Regex(@"<CONTROL\s+param=""(?<paramName>.*?)""\s+helper=""(?<helper>.+?)""\s*/>", RegexOptions.IgnoreCase);
                if (reg.IsMatch(content))
                {
                    nocash = true;
                }

                string result = reg.Replace(content, (match) =>
                {
                    string paramName = match.Groups["paramName"].Value;
                    string helper = match.Groups["helper"].Value;
                    object param;
                    if (string.IsNullOrEmpty(paramName))
                    {
                        param = null;
                    }
                    else if (paramName.StartsWith("'") && paramName.EndsWith("'"))
                    {
                        // A quoted param such as 'x' is passed as the literal x, with every single
                        // quote stripped.
                        param = paramName.Replace("'", "");
                    }
                    else
                    {
                        // Otherwise the value comes from the controller property of that name.
                        param = Util.Dynamic.GetProperty(controller, paramName);
                    }
                    ITagHelper ins = tagMgr.CreateTagHelper(helper);
                    if (ins != null)
                    {
                        object tmp = ins.Process(param);
                        return tmp.ToString();
                    }
                    // A tag whose helper cannot be created stays in the output as written.
                    return match.Value;
                });

                if (nocash)
                {
                    header.Add("Pragma", "no-cache");
                    header.Add("Cache-Control", "no-cache");
                    header.Add("Expires", "Thu, 01 Dec 1994 16:00:00 GMT");
                }

                byte[] bytes = encoding.GetBytes(result);
                buffer.Write(bytes, 0, bytes.Length);
            }
            return buffer;
        }
    }
}
