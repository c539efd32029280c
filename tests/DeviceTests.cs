/*
 * Drives the server's device-related actions: listing and clearing connected devices, Shift_JIS
 * CSV exports, Apple ID list import and check, launching and stopping the device program, enabling
 * USB devices, the folder dialog, and log rotation and repair. Device state is staged by writing
 * XML files into the fixture's connected and devicedata folders and status files into its root,
 * then reading back responses, headers and files. Log tests build the SQLite log in this process
 * through the logging API and copy it into the server folder. Several tests share the connected
 * folder, so each clears it before staging devices.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using jp.co.belnoria.impl.isoa.logging;
using Xunit;

namespace WebServer.Tests
{
    [Collection("server")]
    public class DeviceTests
    {
        private readonly ServerFixture server;

        public DeviceTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Removes every staged device file so devices left by earlier tests cannot add rows to
        /// lists, exports or checks.
        /// </summary>
        private void ClearConnected()
        {
            foreach (var file in Directory.GetFiles(server.Path("connected"), "*.xml"))
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BackupTargetListsConnectedDevicesAndClearTargetRemovesThem()
        {
            ClearConnected();
            server.Write("connected/b1.xml", ServerFixture.Device("iPhone B1", serial: "SNB1"));
            // Without status.xml the answer must carry no Passcode element; with it, STATUS 2 maps
            // to true and STATUS 1 to false.
            File.Delete(server.Path("status.xml"));
            var xml = XElement.Parse(server.Get("/htmlf/?action=BackupTarget").Text);
            Assert.Equal("SNB1", xml.Element("Device").Element("SerialNumber").Value);
            Assert.Equal("Activated", xml.Element("Device").Element("ActivationState").Value);
            Assert.Null(xml.Element("Passcode"));
            server.Write("status.xml", "<DEVICESTATUS><DEVICE><STATUS>2</STATUS></DEVICE></DEVICESTATUS>");
            Assert.Equal("true", XElement.Parse(server.Get("/htmlf/?action=BackupTarget").Text).Element("Passcode").Value);
            server.Write("status.xml", "<DEVICESTATUS><DEVICE><STATUS>1</STATUS></DEVICE></DEVICESTATUS>");
            Assert.Equal("false", XElement.Parse(server.Get("/htmlf/?action=BackupTarget").Text).Element("Passcode").Value);

            // ClearTarget must also delete restorestatus.xml, so one is written first to watch it
            // disappear.
            server.Write("restorestatus.xml", "<DEVICESTATUS/>");
            server.Get("/htmlf/?action=ClearTarget");
            Assert.Empty(Directory.GetFiles(server.Path("connected"), "*.xml"));
            Assert.False(File.Exists(server.Path("restorestatus.xml")));
        }

        [Fact]
        public void ExportConnectedDevicesAndResults()
        {
            ClearConnected();
            server.Write("connected/e1.xml", ServerFixture.Device("端末E", tel: "080", serial: "SNE1", imei: "35 123456 789012 3", appleid: "e@example.com"));
            string name;
            // Exports come back as Shift_JIS bytes, so the expected text, Japanese device names
            // included, is compared after decoding with that encoding.
            var sjis = Encoding.GetEncoding("Shift_JIS");
            // The header is fixed, the Password column is empty for connected devices, and every
            // line including the last ends with a newline.
            Assert.Equal("Serial,Name,Tel,IMEI,AppleID,Password" + Environment.NewLine + "SNE1,端末E,080,35 123456 789012 3,e@example.com," + Environment.NewLine,
                sjis.GetString(server.Export("action=ExportConnectedDevices", out name)));
            Assert.StartsWith("接続デバイス一覧_", name);

            // With no appleidstatus.xml, ExportResult answers a no-result content type instead of
            // a file.
            File.Delete(server.Path("appleidstatus.xml"));
            Assert.Equal("application/x-iosinspector-noresult", server.Get("/export/?controller=ExportAll&action=ExportResult").ContentType);
            // The result row takes AppleID and Password from this status file but serial, name,
            // tel and IMEI from the connected device: the output keeps the spaced IMEI although
            // the status file's IMEI has no spaces.
            server.Write("appleidstatus.xml", "<AppleIDStatus><AppleID><AppleID>r@example.com</AppleID><Password>pw</Password><DeviceIdentifier>e1</DeviceIdentifier>"
                + "<DeviceName>端末E</DeviceName><SerialNumber>SNE1</SerialNumber><PhoneNumber>080</PhoneNumber><IMEI>351234567890123</IMEI></AppleID></AppleIDStatus>");
            Assert.Equal("Serial,Name,Tel,IMEI,AppleID,Password" + Environment.NewLine + "SNE1,端末E,080,35 123456 789012 3,r@example.com,pw" + Environment.NewLine,
                sjis.GetString(server.Export("action=ExportResult", out name)));
            Assert.StartsWith("展開結果_", name);
            ClearConnected();
        }

        [Fact]
        public void AppleIDImportStagesAGoodListAndAnswersEachError()
        {
            // Each import writes the CSV in Shift_JIS and passes its server-side path as filepath,
            // so nothing is uploaded.
            Func<string, Response> import = csv =>
            {
                server.Write("in/appleid.csv", csv, Encoding.GetEncoding("Shift_JIS"));
                return server.Get("/appleid/?action=AppleIDImport&filepath=" + server.Path("in/appleid.csv"));
            };
            // Each tuple holds CSV text, the error suffix of the content type, and the expected
            // ErrorRow and ErrorColumn headers. Errors about the list as a whole give -1 for both,
            // while cell errors give 1-based positions counting the header as row 1: the
            // single-space AppleID on the third line, second field, gives row 3, column 2. A data
            // line shorter than the header fails with count.
            var cases = new[]
            {
                Tuple.Create("AppleID,AppleID\r\na@example.com,b@example.com\r\n", "duplicateheader", "-1", "-1"),
                Tuple.Create("AppleID,Password\r\na@example.com\r\n", "count", "-1", "-1"),
                Tuple.Create("Serial,Password\r\nSN,pw\r\n", "noappleids", "-1", "-1"),
                Tuple.Create("AppleID,Serial\r\na@example.com,SN\r\n", "nopasswords", "-1", "-1"),
                Tuple.Create("Serial,AppleID,Password\r\nSN,a@example.com,pw\r\nSN2, ,pw\r\n", "emptyappleid", "3", "2"),
                Tuple.Create("Serial,AppleID,Password\r\nSN,not-an-address,pw\r\n", "invalidappleid", "2", "2"),
                Tuple.Create("Serial,AppleID,Password\r\nSN,a@example.com,\r\n", "emptypassword", "2", "3"),
            };
            foreach (var c in cases)
            {
                var response = import(c.Item1);
                Assert.Equal("application/x-appleid-import-error-" + c.Item2, response.ContentType);
                Assert.Equal(c.Item3, response.Header("ErrorRow"));
                Assert.Equal(c.Item4, response.Header("ErrorColumn"));
            }
            // A path that does not exist is answered with notfound rather than a parse error.
            Assert.Equal("application/x-appleid-import-error-notfound", server.Get("/appleid/?action=AppleIDImport&filepath=" + server.Path("in/none.csv")).ContentType);

            // A good list is only staged as conf/new_appleid.csv, rewritten with a trailing comma
            // on every line; AppleIDImportApply then copies it byte for byte to conf/appleid.csv
            // and also writes a UTF-8 copy.
            Assert.Equal("application/x-appleid-import-complete", import("Serial,AppleID,Password\r\nSN1,端末@example.com,pw\r\n").ContentType);
            Assert.Equal("Serial,AppleID,Password," + Environment.NewLine + "SN1,端末@example.com,pw," + Environment.NewLine,
                File.ReadAllText(server.Path("conf/new_appleid.csv"), Encoding.GetEncoding("Shift_JIS")));
            Assert.Equal("application/x-appleid-import-complete", server.Get("/htmlf/?action=AppleIDImportApply").ContentType);
            Assert.Equal(File.ReadAllBytes(server.Path("conf/new_appleid.csv")), File.ReadAllBytes(server.Path("conf/appleid.csv")));
            Assert.Contains("端末@example.com", File.ReadAllText(server.Path("conf/appleid_utf8.csv"), Encoding.UTF8));
            // Quoted fields holding a comma or doubled quotes are written back with the same
            // quoting, so the CSV reader and writer agree on escaping.
            Assert.Equal("application/x-appleid-import-complete", import("Name,AppleID,Password\r\n\"Sato, Taro\",a@example.com,\"p\"\"w\"\r\n").ContentType);
            Assert.Equal("Name,AppleID,Password," + Environment.NewLine + "\"Sato, Taro\",a@example.com,\"p\"\"w\"," + Environment.NewLine,
                File.ReadAllText(server.Path("conf/new_appleid.csv"), Encoding.GetEncoding("Shift_JIS")));
            // AppleIDDelete removes the applied list file.
            server.Get("/htmlf/?action=AppleIDDelete");
            Assert.False(File.Exists(server.Path("conf/appleid.csv")));
        }

        [Fact]
        public void AppleIDCheckChecksConnectedDevicesByTheFirstColumn()
        {
            ClearConnected();
            server.Write("connected/k1.xml", ServerFixture.Device("k1", tel: "090-1"));
            server.Write("connected/k2.xml", ServerFixture.Device("k2", tel: "090-2"));
            // The list's first column is Tel, so targets are matched by phone number: k1 has a
            // row, k2 has none and gone has no device file at all.
            server.Write("conf/appleid.csv", "Tel,AppleID,Password\r\n090-1,a@example.com,pw\r\n");
            // The trailing semicolon in the target list must not produce an extra, failing target.
            Assert.Equal("application/x-appleid-check-success", server.Get("/htmlf/?action=AppleIDCheck&target=k1;").ContentType);
            // A single unmatched target fails the whole check; each failing target is then
            // recorded as a DEVICE element in restorestatus.xml, in request order.
            Assert.Equal("application/x-appleid-check-failure", server.Get("/htmlf/?action=AppleIDCheck&target=k1;k2;gone").ContentType);
            Assert.Equal(new[] { "k2", "gone" }, XElement.Parse(File.ReadAllText(server.Path("restorestatus.xml"))).Elements("DEVICE").Select(n => n.Element("UUID").Value));
            File.Delete(server.Path("conf/appleid.csv"));
            ClearConnected();
        }

        /// <summary>
        /// Scans each /proc entry's cmdline, whose arguments are NUL-separated, turning NULs into
        /// spaces so a whole command line can be searched; entries that are not processes, have
        /// exited or cannot be read count as not matching.
        /// </summary>
        private static bool Running(string text)
        {
            return Directory.GetDirectories("/proc").Select(d => Path.Combine(d, "cmdline")).Any(f =>
            {
                try { return File.ReadAllText(f).Replace('\0', ' ').Contains(text); } catch (IOException) { return false; } catch (UnauthorizedAccessException) { return false; }
            });
        }

        [Fact]
        public void DeviceProgramStartsWithItsArgumentsAndStops()
        {
            // A second launch must replace the first: afterwards the --watch process is gone and
            // only the --again one runs.
            server.Get("/htmlf/?action=LaunchiOSInspectorEx&args=--watch%20" + server.Port);
            server.Get("/htmlf/?action=LaunchiOSInspectorEx&args=--again%20" + server.Port);
            // The pause gives the replaced process time to exit and the new one time to start
            // before /proc is read.
            Thread.Sleep(500);
            Assert.False(Running("iOSInspector.exe --watch " + server.Port));
            Assert.True(Running("iOSInspector.exe --again " + server.Port));
            // stop=1 ends the running program, checked after another pause.
            server.Get("/htmlf/?action=LaunchiOSInspectorEx&stop=1");
            Thread.Sleep(500);
            Assert.False(Running("iOSInspector.exe --again " + server.Port));
        }

        [Fact]
        public void EnableDeviceRunsTheDeviceConsole()
        {
            server.Get("/htmlf/?action=EnableDevice");
            server.Get("/htmlf/?action=EnableDevice&disable=1");
            string output;
            // The devcon command lines appear in the fixture's collected Output, which is read
            // under its own lock because other threads may append to it while the server runs.
            lock (server.Output) output = server.Output.ToString();
            Assert.Contains("devcon enable =USB USB", output);
            Assert.Contains("devcon disable =USB USB", output);
        }

        private static void Xdotool(string args)
        {
            // Waiting for xdotool to exit means each click is finished before the test moves on.
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            p.WaitForExit();
        }

        [Fact]
        public void ShowFolderDialogAnswersTheChosenFolder()
        {
            // The dialog needs an X display, so the test fails at once with a hint when DISPLAY is
            // unset.
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "needs a display: run the tests under xvfb-run");
            // The request does not answer until the dialog closes, so it runs on another task
            // while xdotool picks a folder and then presses OK; the sleeps give each window time
            // to appear.
            var answer = Task.Run(() => server.Get("/htmlf/?action=ShowFolderDialog"));
            Thread.Sleep(4000);
            Xdotool("search --sync --name \"Browse For Folder\" mousemove --window %1 60 80 click 1");
            Thread.Sleep(500);
            Xdotool("search --sync --name \"^OK$\" mousemove --window %1 5 5 click 1");
            // Up to 20 seconds are allowed for the answer after OK is pressed.
            Assert.True(answer.Wait(20000));
            string chosen = answer.Result.Text;
            Assert.True(Directory.Exists(chosen), chosen);
            // The chosen folder is both returned in the body and saved in the server's selected
            // file.
            Assert.Equal(chosen, File.ReadAllText(server.Path("selected")));
        }

        /// <summary>A log made by the logging API in this process, then given to the server.</summary>
        private void Log(Action write)
        {
            // The logging API writes ioslog.sqlite in the program directory, so it is deleted
            // first to start empty and afterwards copied over the server's own log.
            string db = Path.Combine(Util.Application.GetProgramDirectory(), "ioslog.sqlite");
            File.Delete(db);
            write();
            File.Copy(db, server.Path("ioslog.sqlite"), true);
        }

        [Fact]
        public void RotateLogMovesALogOfOver300Devices()
        {
            // Rotation is judged by what lands in logs, so the folder is emptied first.
            foreach (var old in Directory.GetFiles(server.Path("logs")))
            {
                File.Delete(old);
            }
            // Two devices stay under the limit, so rotation moves nothing.
            Log(() => { iOSLoggingAPI.Repair("one", "u"); iOSLoggingAPI.Repair("two", "u"); });
            server.Get("/htmlf/?action=RotateLog");
            Assert.Empty(Directory.GetFiles(server.Path("logs")));

            // 301 devices exceed 300, so the log is moved into logs under a date_time stamped name
            // and the live log is gone.
            Log(() => { for (int i = 0; i < 301; i++) iOSLoggingAPI.Repair("tag" + i, "u"); });
            server.Get("/htmlf/?action=RotateLog");
            var rotated = Directory.GetFiles(server.Path("logs")).Single();
            Assert.Matches(@"\d{8}_\d{4}_ioslog\.sqlite$", rotated);
            Assert.False(File.Exists(server.Path("ioslog.sqlite")));
            // Rotating again with no live log leaves a new ioslog.sqlite in place and moves
            // nothing, so logs still holds one file.
            server.Get("/htmlf/?action=RotateLog");
            Assert.True(File.Exists(server.Path("ioslog.sqlite")));
            Assert.Single(Directory.GetFiles(server.Path("logs")));
            File.Delete(rotated);
        }

        [Fact]
        public void RepairWritesTheUserForEveryDeviceWhoseLogDoesNotVerify()
        {
            // Repair walks the devicedata folder, so it is emptied to leave exactly the two staged
            // devices.
            foreach (var file in Directory.GetFiles(server.Path("devicedata")))
            {
                File.Delete(file);
            }
            server.Write("devicedata/good.xml", ServerFixture.Device("good", tag: "tag-good"));
            server.Write("devicedata/bad.xml", ServerFixture.Device("bad", tag: "tag-bad"));
            // tag-good gets a backup end and then a device end, while tag-bad gets only the backup
            // end, so only tag-bad should fail verification.
            Log(() =>
            {
                iOSLoggingAPI.Write("AMDevice.Backup", 2, "BackupEnd", "tag-good", new object[0]);
                iOSLoggingAPI.Write("AMDevice.Backup", 2, "BackupEnd", "tag-bad", new object[0]);
                // The pause puts the device end in a later second than the backup end, so their
                // order can be told apart.
                Thread.Sleep(1100);
                iOSLoggingAPI.Write("AMDevice.end", 2, "DeviceEnd", "tag-good", new object[0]);
            });
            // Repair is reached through the export route and marks each failing device's log
            // entries with the requesting user, admin here.
            server.Get("/export/?controller=ExportAll&action=Repair");
            using (var connection = new SQLiteConnection("Data Source=" + server.Path("ioslog.sqlite")))
            {
                connection.Open();
                // Exactly one tag, tag-bad, may carry a repair user; a second row would fail the
                // last Read check.
                var command = new SQLiteCommand("select tag, repairuser from IOSLog where repairuser is not null", connection);
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("tag-bad", reader.GetString(0));
                    Assert.Equal("admin", reader.GetString(1));
                    Assert.False(reader.Read());
                }
            }
            File.Delete(server.Path("devicedata/good.xml"));
            File.Delete(server.Path("devicedata/bad.xml"));
        }
    }
}
