/*
 * Checks framework pieces in this process without the web server: the SQLite logging API, plugin
 * lookup by module name, and the ini, serializer and file helpers. The logging tests delete
 * ioslog.sqlite in the program directory first, because the API writes there and the assertions
 * count rows from an empty log. The plugin test reflects over the server assembly for every type
 * carrying ModuleAttribute and resolves each by name through the PluginManager of its base type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using jp.co.belnoria.impl.isoa.logging;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.view.tag;
using Util;
using Xunit;

namespace WebServer.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void LoggingWritesReadsRepairsAndCountsDevices()
        {
            string db = Path.Combine(Util.Application.GetProgramDirectory(), "ioslog.sqlite");
            File.Delete(db);
            // RegistTag links a tag to a device name, Apple ID and phone number, which Read joins
            // into each log row.
            iOSLoggingAPI.RegistTag("tag1", "iPhone 1", "a@example.com", "090");
            iOSLoggingAPI.RegistTag("tag2", "iPhone 2", "b@example.com", "080");
            iOSLoggingAPI.Write(typeof(FrameworkTests), 2, "BackupStart", "tag1", new object[0]);
            // The pause puts the second entry in a later second, so Read's newest-first order is
            // fixed: the error for tag2 comes before the start for tag1.
            System.Threading.Thread.Sleep(1100);
            iOSLoggingAPI.Write("AMDevice.Backup", 8, "Error", "tag2", new object[] { "disk full" });

            // Read takes a comma-separated list of levels; level 8 reads as an error with its
            // argument appended, level 2 as info with a fixed message, and the first column is
            // skipped in the comparisons.
            var rows = iOSLoggingAPI.Read("2,8");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "エラー", "iPhone 2", "b@example.com", "080", "エラー: disk full" }, rows[0].Skip(1));
            Assert.Equal(new[] { "情報", "iPhone 1", "a@example.com", "090", "バックアップを開始しました" }, rows[1].Skip(1));
            Assert.Single(iOSLoggingAPI.Read("8"));

            // tag2 has only an error entry and fails verification; Repair makes it pass, and also
            // returns true for tag3, which had no entries, raising the device count to 3.
            Assert.False(iOSLoggingAPI.Verify("tag2"));
            Assert.True(iOSLoggingAPI.Repair("tag2", "admin"));
            Assert.True(iOSLoggingAPI.Verify("tag2"));
            Assert.True(iOSLoggingAPI.Repair("tag3", "admin"));
            Assert.Equal(3, iOSLoggingAPI.DeviceCount());
        }

        [Fact]
        public void VerifyNeedsOneBackupBeforeOneEnd()
        {
            string db = Path.Combine(Util.Application.GetProgramDirectory(), "ioslog.sqlite");
            File.Delete(db);
            // Verify passes only with exactly one backup end before a device end: twice has two
            // backup ends and noBackup has none, while Repair later makes twice pass.
            iOSLoggingAPI.Write("AMDevice.Backup", 2, "BackupEnd", "ok", new object[0]);
            iOSLoggingAPI.Write("AMDevice.Backup", 2, "BackupEnd", "twice", new object[0]);
            iOSLoggingAPI.Write("AMDevice.Backup", 2, "BackupEnd", "twice", new object[0]);
            System.Threading.Thread.Sleep(1100);
            iOSLoggingAPI.Write("AMDevice.end", 2, "DeviceEnd", "ok", new object[0]);
            iOSLoggingAPI.Write("AMDevice.end", 2, "DeviceEnd", "twice", new object[0]);
            iOSLoggingAPI.Write("AMDevice.end", 2, "DeviceEnd", "noBackup", new object[0]);

            Assert.True(iOSLoggingAPI.Verify("ok"));
            Assert.False(iOSLoggingAPI.Verify("twice"));
            Assert.False(iOSLoggingAPI.Verify("noBackup"));
            iOSLoggingAPI.Repair("twice", "admin");
            Assert.True(iOSLoggingAPI.Verify("twice"));
            // no verification leaves the log open
            var fds = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ls", "-l /proc/" + System.Diagnostics.Process.GetCurrentProcess().Id + "/fd") { UseShellExecute = false, RedirectStandardOutput = true });
            // ls -l shows each open descriptor's target path, so a log left open would show its
            // file name here.
            Assert.DoesNotContain("ioslog.sqlite", fds.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void PluginManagerFindsEveryModuleByItsName()
        {
            // Each module must derive from exactly one of these bases; SingleOrDefault returns
            // null when none match and throws when several do.
            var bases = new[] { typeof(HttpAction), typeof(HttpView), typeof(ITagHelper), typeof(HttpController), typeof(ViewFactory), typeof(TagHelperManager),
                typeof(jp.co.belnoria.ws.license.LicenseChecker), typeof(jp.co.belnoria.ws.license.LicenseCheckerFactory), typeof(jp.co.belnoria.ws.logging.Logger),
                typeof(jp.co.belnoria.ws.logging.LoggerFactory), typeof(jp.co.belnoria.ws.access.AccessControlManager), typeof(jp.co.belnoria.ws.account.AccountManager),
                typeof(DeviceManagerFactory), typeof(IDeviceManager), typeof(BackupDataManagerFactory), typeof(jp.co.belnoria.ios.check.CheckerManagerFactory) };
            var modules = typeof(RequestParser).Assembly.GetTypes().Where(t => t.GetCustomAttribute<ModuleAttribute>() != null).ToList();
            // A lower bound on the module count stops the test from passing when the scan finds
            // almost nothing.
            Assert.True(modules.Count > 90);
            foreach (var type in modules)
            {
                var kind = bases.SingleOrDefault(b => b.IsAssignableFrom(type));
                Assert.True(kind != null, type.FullName);
                // GetInstance is a static method of the closed generic type, so it is invoked with
                // a null target and the module's registered name.
                var get = typeof(PluginManager<>).MakeGenericType(kind).GetMethod("GetInstance");
                Assert.IsType(type, get.Invoke(null, new object[] { type.GetCustomAttribute<ModuleAttribute>().Name }));
            }
            // A null or empty name resolves to the default controller, an unknown name to null,
            // and each call creates a new instance.
            Assert.IsType<jp.co.belnoria.impl.ios.controller.DefaultController>(PluginManager<HttpController>.GetInstance(null));
            Assert.IsType<jp.co.belnoria.impl.ios.controller.DefaultController>(PluginManager<HttpController>.GetInstance(""));
            Assert.Null(PluginManager<HttpController>.GetInstance("NoSuchModule"));
            Assert.NotSame(PluginManager<HttpAction>.GetInstance("Login"), PluginManager<HttpAction>.GetInstance("Login"));
        }

        [Fact]
        public void IniSerializerAndFileUtilRules()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string ini = Path.Combine(dir, "a.ini");
            // The lookup tolerates spaces around the equals sign; a missing key, section or file
            // all read as an empty string.
            File.WriteAllText(ini, "[One]\nKey=1\n[Two]\nKey = 2\n");
            Assert.Equal("2", Ini.Read("Two", "Key", ini));
            Assert.Equal("", Ini.Read("Two", "Missing", ini));
            Assert.Equal("", Ini.Read("Three", "Key", ini));
            Assert.Equal("", Ini.Read("One", "Key", Path.Combine(dir, "none.ini")));

            string file = Path.Combine(dir, "s");
            // Serialize/Deserialize, Serialize2/Deserialize2 and SerializeBin/DeserializeBin are
            // used as matched pairs on the same overwritten file, and Deserialize2 answers null
            // for a missing file.
            Serializer<MobileConfigSettings>.Serialize(new MobileConfigSettings { _default = "x" }, file);
            Assert.Equal("x", Serializer<MobileConfigSettings>.Deserialize(file)._default);
            var list = new jp.co.belnoria.impl.MailList();
            Serializer<jp.co.belnoria.impl.MailList>.Serialize2(list, file);
            Assert.NotNull(Serializer<jp.co.belnoria.impl.MailList>.Deserialize2(file));
            Assert.Null(Serializer<jp.co.belnoria.impl.MailList>.Deserialize2(Path.Combine(dir, "none")));
            Serializer<RestorePointInfo>.SerializeBin(new RestorePointInfo("n", "c"), file);
            Assert.Equal("n", ((IBackupDataInfo)Serializer<RestorePointInfo>.DeserializeBin(file)).Name);

            // GetFiles on a missing folder returns an empty result instead of throwing.
            Assert.Empty(FileUtil.GetFiles(Path.Combine(dir, "none"), "*.xml"));
            Directory.Delete(dir, true);
        }
    }
}
