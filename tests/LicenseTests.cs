using System;
using System.IO;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.ws.license;
using Xunit;

namespace WebServer.Tests
{
    [Collection("server")]
    public class LicenseTests
    {
        private readonly ServerFixture server;

        public LicenseTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>An expired licence (no test makes any other).</summary>
        public static string Expired(int devices = 0, string option = "Deploy")
        {
            return "<?xml version=\"1.0\"?><License><Expiration>2020-03-31T00:00:00</Expiration><NumberOfDevices>" + devices
                + "</NumberOfDevices><UserID>u</UserID><Options><Option>" + option + "</Option></Options></License>";
        }

        [Fact]
        public void GateShowsTheLicenceMessageWithoutOrWithAnExpiredLicence()
        {
            File.Delete(server.Path("conf/license.lic"));
            Assert.Contains("ライセンスがないか、有効期限が切れています", server.Get("/html/index").Text);
            server.Write("conf/license.lic", Expired());
            Assert.Contains("ライセンスがないか、有効期限が切れています", server.Get("/html/index").Text);
            Assert.Contains("<h1>ライセンス</h1>", server.Get("/html/license").Text);
            server.Write("license.lic", Expired());
            Assert.Contains("<h1>ライセンスのインポート</h1>", server.Get("/html/license_import").Text);
            File.Delete(server.Path("license.lic"));
            File.Delete(server.Path("conf/license.lic"));
        }

        [Fact]
        public void ImportShowsThePlacedLicenceAndApplyMovesItIntoConf()
        {
            File.Delete(server.Path("conf/license.lic"));
            Assert.Equal("application/x-inspector-import-error", server.Get("/htmlf/?action=LicenseImportApply").ContentType);

            server.Write("license.lic", Expired(0));
            string page = server.Get("/html/license_import").Text;
            Assert.Contains(server.Path("license.lic"), page);
            Assert.Contains(new DateTime(2020, 3, 31).ToString("D"), page);
            Assert.Contains("無制限", page);
            server.Write("license.lic", Expired(5));
            Assert.Contains("<td>5</td>", server.Get("/html/license_import").Text);

            Assert.Equal("application/x-license-import-complete", server.Get("/htmlf/?action=LicenseImportApply").ContentType);
            Assert.False(File.Exists(server.Path("license.lic")));
            Assert.Equal(Expired(5), File.ReadAllText(server.Path("conf/license.lic")));
            File.Delete(server.Path("conf/license.lic"));
        }

        [Fact]
        public void ExportAnswersEachCaseAndMovesTheLicence()
        {
            File.Delete(server.Path("conf/license.lic"));
            string dest = server.Path("export-dest");
            Directory.CreateDirectory(dest);
            Assert.Equal("application/x-license-export-error-empty", server.Get("/htmlf/?action=LicenseExport&filepath=").ContentType);
            Assert.Equal("application/x-license-export-error-nolic", server.Get("/htmlf/?action=LicenseExport&filepath=" + dest).ContentType);
            server.Write("conf/license.lic", Expired());
            Assert.Equal("application/x-license-export-error-notfound", server.Get("/htmlf/?action=LicenseExport&filepath=" + dest + "/none").ContentType);
            Assert.Equal("application/x-license-export-complete", server.Get("/htmlf/?action=LicenseExport&filepath=" + dest).ContentType);
            Assert.False(File.Exists(server.Path("conf/license.lic")));
            Assert.Equal(Expired(), File.ReadAllText(Path.Combine(dest, "license.lic")));
        }

        [Fact]
        public void ErrorControllersViewsAndResources()
        {
            Assert.Contains("ライセンスがないか、有効期限が切れています", server.Get("/?controller=ExpirationError").Text);
            Assert.Contains("ライセンスの端末数を超えています", server.Get("/?controller=NumberOfDeivicesError").Text);
            string expired = server.Get("/ExpirationError/").Text;
            Assert.Contains("ライセンスがないか、有効期限が切れています", expired);
            Assert.Contains("バージョン 1.0.0.0", expired);
            string about = server.Get("/Resource/about").Text;
            Assert.Contains("<h1>バージョン情報</h1>", about);
            Assert.Contains("バージョン 1.0.0.0", about);
            Assert.Equal("jp.co.belnoria.impl.ios.Resource1", server.Get("/Resource/none").Text);
        }

        [Fact]
        public void AccountEditorShowsTheAccountOrHidesTheForm()
        {
            string admin = server.Get("/htmlf/AccountEditor?name=admin").Text;
            Assert.Contains("<td>admin</td>", admin);
            Assert.Contains("disabled=\"disabled\" checked/>", admin);
            Assert.Contains("<td>" + new DateTime(2026, 1, 1).ToString() + "</td>", admin);
            Assert.StartsWith("<form >", admin);
            Assert.StartsWith("<form style=\"display:none\">", server.Get("/htmlf/AccountEditor").Text);
            Assert.Contains("<td>&lt;b&gt;x</td>", server.Get("/htmlf/AccountEditor?name=%3Cb%3Ex").Text);
        }

        [Fact]
        public void SignedInUserHelpersAndDefaultFunction()
        {
            using (new InProcess())
            {
                Assert.Equal("ユーザ名: admin", InProcess.Helper("UserInfo", InProcess.Principal("admin")));
                Assert.Equal("ユーザ名: user", InProcess.Helper("UserInfo", InProcess.Principal("user")));
                Assert.Equal("", InProcess.Helper("UserInfo", null));
                Assert.Contains("/html/account", (string)InProcess.Helper("SystemMenu", InProcess.Principal("admin")));
                Assert.DoesNotContain("設定", (string)InProcess.Helper("SystemMenu", InProcess.Principal("admin")));
                File.WriteAllText("conf/setup.ini", "Title");
                Assert.Contains("設定", (string)InProcess.Helper("SystemMenu", InProcess.Principal("admin")));
                string user = (string)InProcess.Helper("SystemMenu", InProcess.Principal("user"));
                Assert.DoesNotContain("/html/account", user);
                Assert.Contains("設定", user);
                Assert.Equal("", InProcess.Helper("DisplayNone", InProcess.Principal("admin")));
                Assert.Equal("display:none;", InProcess.Helper("DisplayNone", InProcess.Principal("user")));

                File.WriteAllText("conf/license.lic", Expired(0, "Deploy"));
                Assert.Equal("", InProcess.Helper("DefaultFunction", null));
            }
        }

        [Fact]
        public void ReaderRefusesMissingUnreadableExpiredAndAbsentOptions()
        {
            using (var dir = new InProcess())
            {
                var checkers = LicenseCheckerFactory.newFactory("Default");
                Func<string, LicenseChecker> checker = name => { var c = checkers.CreateChecker(name); c.Initialize(); return c; };
                Assert.Null(LicenseReader.Read("conf/license.lic"));
                Assert.False(checker("Expiration").Check(null));
                Assert.False(checker("NumberOfDevices").Check(null));

                File.WriteAllText("conf/license.lic", "not a licence");
                Assert.Null(LicenseReader.Read("conf/license.lic"));
                Assert.False(checker("Expiration").Check(null));

                File.WriteAllText("conf/license.lic", Expired(1, "Restore"));
                Assert.False(checker("Expiration").Check(null));
                Assert.True(checker("Option").CheckOption("restore"));
                Assert.False(checker("Option").CheckOption("Deploy"));

                var reader = new LicenseReader();
                reader.Initialize();
                reader.Consume(new[] { Tuple.Create("d1", "imei", DateTime.Now), Tuple.Create("d1", "imei", DateTime.Now) });
                Assert.True(checker("NumberOfDevices").Check(null));
                reader.Consume(new[] { Tuple.Create("d2", "imei", DateTime.Now) });
                Assert.False(checker("NumberOfDevices").Check(null));
            }
        }
    }
}
