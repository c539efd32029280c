/*
 * Returns one value from an ini file under .\conf as the UTF-8 response body, taking section, key
 * and file from the request parameters. A missing or empty file parameter means config.ini. The
 * file is read only when IsUnderDirectory confirms the combined path stays inside .\conf;
 * otherwise the body is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.IO;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
    [Module(Name = "GetConf")]
    public class GetConfAction : HttpAction
    {

        const string inidir = @".\conf";
        const string defaultini = "config.ini";
        

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            string section = request.GetParameter("section");
            string key = request.GetParameter("key");
            string file = request.GetParameter("file");
            if (string.IsNullOrEmpty(file))
            {
                file=defaultini;
            }
            // Path.Combine returns file itself when it is rooted, e.g. C:\x.ini, and ..\ segments
            // can climb out of the folder, which the check below catches.
            string path = Path.Combine(inidir, file);
            string imgSize = IsUnderDirectory(inidir, path) ? Util.Ini.Read(section, key, path) : "";

            MemoryStream buffer = new MemoryStream();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(imgSize);
            buffer.Write(bytes, 0, bytes.Length);
            buffer.Position = 0;
            buffer.CopyTo(response.OutputStream);
            buffer.Close();
        }

        private static bool IsUnderDirectory(string baseDir, string path)
        {
            try
            {
                // The appended separator stops a sibling such as .\confX from passing the prefix
                // test; any exception counts as outside.
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
