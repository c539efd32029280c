/*
 * Deletes the file named by FileName when the action proceeds; the property has to be set
 * beforehand, and an empty name or an already missing file leaves nothing to do.
 */
using System.IO;
using System.Net;
using System.Security.Principal;

namespace jp.co.belnoria.ws.controller
{
    /// <summary>Runs after the exported file was sent: removes that file.</summary>
    [Module(Name = "Download")]
    public class DownloadAction : HttpAction
    {
        public string FileName { get; set; }

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            if (!string.IsNullOrEmpty(FileName) && File.Exists(FileName))
            {
                File.Delete(FileName);
            }
        }
    }
}
