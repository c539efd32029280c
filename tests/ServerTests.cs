using System.IO;
using System.Net;
using Xunit;

namespace WebServer.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel, so they can
    /// rewrite files under it.
    /// </summary>
    [Collection("server")]
    public class ServerTests
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void StartRedirectsToTheStartPageAndServesStaticFilesWithoutCredentials()
        {
            var root = server.Get("/", user: null);
            Assert.Equal(HttpStatusCode.Found, root.Status);
            Assert.EndsWith("/html/index", root.Headers.Location.ToString());

            var image = server.Get("/images/ball_green.png", user: null);
            Assert.Equal(HttpStatusCode.OK, image.Status);
            Assert.Equal("image/png", image.ContentType);
            Assert.Equal(File.ReadAllBytes(server.Path("htdocs/images/ball_green.png")), image.Bytes);
        }

        [Fact]
        public void BasicAuthenticationRefusesMissingOrWrongCredentials()
        {
            const string url = "/htmlf/RestorePointUUID?RestorePointID=a%3Cb";
            Assert.Equal(HttpStatusCode.Unauthorized, server.Get(url, user: null).Status);
            var wrong = server.Get(url, password: "wrong");
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.Status);
            Assert.StartsWith("Basic", wrong.Headers.WwwAuthenticate.ToString());
            Assert.Equal(HttpStatusCode.Unauthorized, server.Get(url, user: "nobody").Status);

            // Get with no credential arguments must authenticate, so its defaults are valid ones.
            var ok = server.Get(url);
            Assert.Equal(HttpStatusCode.OK, ok.Status);
            // The percent-encoded %3C in the query is '<', so the form must echo it HTML-escaped
            // as a&lt;b rather than raw.
            Assert.Contains("name=\"RestorePointID\" value=\"a&lt;b\"", ok.Text);
        }

        [Fact]
        public void LoginAnswersOkWithCookieOrError()
        {
            var ok = server.Get("/htmlf/?action=Login&name=admin&password=admin");
            Assert.Equal("application/x-inspector-login-ok", ok.ContentType);
            Assert.Contains("devTANC=", string.Join(";", ok.Headers.GetValues("Set-Cookie")));

            Assert.Equal("application/x-inspector-login-error", server.Get("/htmlf/?action=Login&name=admin&password=bad").ContentType);
            var empty = server.Get("/htmlf/?action=Login&name=&password=admin");
            // An empty name counts as neither a good nor a bad login. ContentType may be null
            // here, hence the fallback.
            Assert.DoesNotContain("login", empty.ContentType ?? "");
        }

        [Fact]
        public void PlainActionAppleIDDeleteRemovesTheList()
        {
            // The list is written first so the test proves a deletion rather than passing on a
            // file that never existed.
            server.Write("conf/appleid.csv", "AppleID,Password\r\na@example.com,pw\r\n");
            server.Get("/htmlf/?action=AppleIDDelete");
            Assert.False(File.Exists(server.Path("conf/appleid.csv")));
        }

        [Fact]
        public void GetConfAnswersTheValueAndNothingOutsideConf()
        {
            Assert.Equal("Restore", server.Get("/htmlf/?action=GetConf&section=Config&key=Default").Text);
            // A file argument that climbs out of conf must answer empty, just like a missing key,
            // so no other file can be read.
            Assert.Equal("", server.Get("/htmlf/?action=GetConf&section=Config&key=Default&file=../WebServer.exe.config").Text);
            Assert.Equal("", server.Get("/htmlf/?action=GetConf&section=Config&key=Missing").Text);
        }
    }
}
