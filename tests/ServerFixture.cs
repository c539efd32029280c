using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebServer.Tests
{
    /// <summary>A temp copy of the built program folder.</summary>
    public static class ProgramFolder
    {
        public static string Built
        {
            get
            {
                return Path.GetFullPath(typeof(ProgramFolder).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .First(n => n.Key == "ProgramFolder").Value);
            }
        }

        public static string Copy()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));
            Process.Start("cp", string.Format("-a \"{0}\" \"{1}\"", Built, dir)).WaitForExit();
            return dir;
        }
    }

    public class Response
    {
        public HttpStatusCode Status;
        public string ContentType;
        public string Disposition;
        public HttpResponseHeaders Headers;
        public byte[] Bytes;
        public string Text { get { return Encoding.UTF8.GetString(Bytes); } }
        public string Header(string name)
        {
            IEnumerable<string> values;
            return Headers.TryGetValues(name, out values) ? values.First() : null;
        }
    }

    /// <summary>WebServer.exe started under Mono in a temp copy of the program folder on a free port.</summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Dir = ProgramFolder.Copy();
        public readonly int Port;
        public readonly StringBuilder Output = new StringBuilder();
        private readonly Process process;

        public ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var info = new ProcessStartInfo("mono", "WebServer.exe " + Port)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
            var started = new ManualResetEvent(false);
            process.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); if (e.Data != null && e.Data.StartsWith("http://")) started.Set(); };
            process.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(started.WaitOne(30000), "the server did not start");
        }

        public string Path(string relative)
        {
            return System.IO.Path.Combine(Dir, relative);
        }

        public void Write(string relative, string content, Encoding encoding = null)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path(relative)));
            File.WriteAllText(Path(relative), content, encoding ?? new UTF8Encoding(false));
        }

        public Response Get(string url, string user = "admin", string password = "admin", HttpContent post = null)
        {
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                if (user != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                }
                var message = post == null ? client.GetAsync("http://localhost:" + Port + url).Result : client.PostAsync("http://localhost:" + Port + url, post).Result;
                return new Response
                {
                    Status = message.StatusCode,
                    ContentType = message.Content.Headers.ContentType == null ? null : message.Content.Headers.ContentType.MediaType,
                    Headers = message.Headers,
                    Disposition = message.Content.Headers.ContentDisposition == null ? null : message.Content.Headers.ContentDisposition.ToString(),
                    Bytes = message.Content.ReadAsByteArrayAsync().Result,
                };
            }
        }

        /// <summary>The two requests of a download: the export names the file, the Download view sends it.</summary>
        public byte[] Export(string query, out string name)
        {
            var named = Get("/export/?controller=ExportAll&" + query);
            Assert.Equal("application/x-iosinspector-filename", named.ContentType);
            name = named.Text;
            var file = Get("/Download/export.csv?controller=ExportAll&action=Download");
            Assert.Equal("attachment; filename=export.csv", file.Disposition);
            return file.Bytes;
        }

        /// <summary>A device data file (root Root) as the device program writes it.</summary>
        public static string Device(string name, string tel = "090-1234-5678", string date = "2026-12-01 10:00:00", string serial = "SN1", string appleid = "a@example.com", string imei = "351234567890123", string tag = "tag")
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Root><DeviceName>{0}</DeviceName><DeviceIdentifier>{0}</DeviceIdentifier><Date>{1}</Date><Tag>{6}</Tag><AppleID>{4}</AppleID><PhoneNumber>{2}</PhoneNumber><IMEI>{5}</IMEI><SerialNumber>{3}</SerialNumber><ProductVersion>17.1</ProductVersion><ActivationState>Activated</ActivationState><IsSupervised>1</IsSupervised></Root>",
                name, date, tel, serial, appleid, imei, tag);
        }

        public void Dispose()
        {
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
