/*
 * Renders an HTML fragment. The tag helper named by the request's Option is given the whole parsed
 * request, and its string result becomes the UTF-8 body. The no-cache headers are always set, and
 * when no helper matches the name, the body is empty with status 200.
 */
using System.Web;
using System.Text;
using System.IO;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view
{
    [Module(Name = "htmlf")]
    public class HTMLFragmentView : HttpView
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

        /// <summary>
        /// Header and GetHeader read the collection built here, so they return null until
        /// MakeContent has run.
        /// </summary>
        Stream HttpView.MakeContent(HttpController controller)
        {
            RequestParser request = (RequestParser)Util.Dynamic.GetProperty(controller, "ParsedRequest");
            header = new WebHeaderCollection();
            header.Add("Pragma", "no-cache");
            header.Add("Cache-Control", "no-cache");
            header.Add("Expires", "Thu, 01 Dec 1994 16:00:00 GMT");

            MemoryStream buffer = new MemoryStream();
            Encoding encoding = Encoding.UTF8;
            TagHelperManager tagMgr = TagHelperManager.newManager("Default");
            ITagHelper ins = tagMgr.CreateTagHelper(request.Option);
            if (ins != null)
            {
                string result = ins.Process(request) as string;
                byte[] bytes = encoding.GetBytes(result);
                buffer.Write(bytes, 0, bytes.Length);
            }

            // The stream is returned positioned at its end; the controller rewinds it before
            // copying.
            return buffer;
        }
    }
}
