/*
 * Parses an HttpListener request once, in its constructor. The path gives View and Option, and the
 * query fields, then the body fields, are appended in order to one parameter list. A multipart
 * body is split on its boundary: text parts become parameters, and a part with a file name is
 * written to a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace jp.co.belnoria.ws
{
    /// <summary>
    /// The request as the modules see it: /{View}/{Option}, the query and form fields in order,
    /// and the temp file of an uploaded file part.
    /// </summary>
    public class RequestParser
    {
        /// <summary>
        /// Keeps arrival order and duplicate names; GetParameter returns the first value.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> parameter = new List<KeyValuePair<string, string>>();

        public string View { get; private set; }
        public string Option { get; private set; }
        public string Action { get { return GetParameter("action"); } }
        public string File { get; private set; }
        public IEnumerable<KeyValuePair<string, string>> Parameter { get { return parameter; } }

        public RequestParser(HttpListenerRequest request)
        {
            // For /Error/a%20b/c, View is Error and Option is "a b/c"; for /Top, Option is empty.
            string path = request.Url.AbsolutePath.TrimStart('/');
            int slash = path.IndexOf('/');
            View = Uri.UnescapeDataString(slash < 0 ? path : path.Substring(0, slash));
            Option = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));
            AddFields(request.Url.Query.TrimStart('?'));
            if (request.HasEntityBody)
            {
                string type = request.ContentType ?? "";
                // The whole body is read into memory before parsing.
                using (var body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                    {
                        // The boundary is the text after boundary= with quotes trimmed, so
                        // boundary="xyz" gives xyz.
                        ReadMultipart(body.ToArray(), type.Substring(type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Trim('"'));
                    }
                    else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                    {
                        // Bodies of other content types are read but ignored.
                        AddFields(Encoding.UTF8.GetString(body.ToArray()));
                    }
                }
            }
        }

        public string GetParameter(string name)
        {
            return parameter.Where(n => n.Key == name).Select(n => n.Value).FirstOrDefault();
        }

        private void AddFields(string fields)
        {
            // Empty pieces are skipped, and a piece without = gets an empty value: a=1&&b gives
            // (a,1) and (b, empty).
            foreach (var pair in fields.Split('&').Where(n => n.Length > 0))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                // UrlDecode also turns + into a space.
                parameter.Add(new KeyValuePair<string, string>(HttpUtility.UrlDecode(key), HttpUtility.UrlDecode(value)));
            }
        }

        private void ReadMultipart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                // Skips the delimiter and the CRLF that ends its line.
                int partStart = start + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, partStart);
                // The closing --boundary-- has no later delimiter, which ends the loop.
                if (next < 0)
                {
                    break;
                }
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                int dataStart = headerEnd + 4;
                // Excludes the CRLF before the next delimiter: for the data abc\r\n--xyz the
                // length is 3.
                int dataLength = next - 2 - dataStart;
                string name = HeaderValue(headers, "name");
                string filename = HeaderValue(headers, "filename");
                // A part with an empty filename is skipped, and File holds only the last file part
                // written.
                if (filename == null)
                {
                    parameter.Add(new KeyValuePair<string, string>(name, Encoding.UTF8.GetString(body, dataStart, dataLength)));
                }
                else if (filename.Length > 0)
                {
                    File = Path.GetTempFileName();
                    using (var fs = new FileStream(File, FileMode.Create))
                    {
                        fs.Write(body, dataStart, dataLength);
                    }
                }
                start = next;
            }
        }

        private static string HeaderValue(string headers, string name)
        {
            // The leading space or semicolon keeps name from matching inside filename: in
            // form-data; name="f"; filename="x.txt" it finds f and x.txt, whether the values are
            // quoted or not.
            var match = System.Text.RegularExpressions.Regex.Match(headers, "[ ;]" + name + "=(\"(?<v>[^\"]*)\"|(?<v>[^;\r\n]*))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups["v"].Value : null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            // Returns the first position at or after from where the whole pattern matches, or -1.
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
