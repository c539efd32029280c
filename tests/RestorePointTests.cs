using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace WebServer.Tests
{
    [Collection("server")]
    public class RestorePointTests
    {
        private readonly ServerFixture server;

        public RestorePointTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>Makes a restore point named name with the given devices (uuid, device file).</summary>
        public static string RestorePoint(ServerFixture server, string name, params string[] devices)
        {
            var before = Directory.Exists(server.Path("RestorePoint")) ? Directory.GetDirectories(server.Path("RestorePoint")) : new string[0];
            server.Get("/htmlf/?action=BackupDataAdd&class=RestorePoint&name=" + name + "&comment=comment-" + name);
            string uuid = Path.GetFileName(Directory.GetDirectories(server.Path("RestorePoint")).Except(before).Single());
            for (int i = 0; i < devices.Length; i++)
            {
                server.Write("RestorePoint/" + uuid + "/devicedata/" + name + i + ".xml", devices[i]);
            }
            return uuid;
        }

        [Fact]
        public void AddListAndDeleteRestorePoints()
        {
            string uuid = RestorePoint(server, "rp-add");
            Assert.True(File.Exists(server.Path("RestorePoint/" + uuid + ".xml")));
            int sets = Directory.GetFiles(server.Path("RestorePoint"), "*.xml").Length;
            server.Get("/htmlf/?action=BackupDataAdd&class=RestorePoint&name=&comment=none");
            Assert.Equal(sets, Directory.GetFiles(server.Path("RestorePoint"), "*.xml").Length);

            string list = server.Get("/htmlf/RestorePointList").Text;
            Assert.Contains("RestorePointID=" + uuid + "\">rp-add</a></td><td>comment-rp-add</td><td>0</td>", list);

            server.Get("/htmlf/?action=BackupDataManagerDelete&class=RestorePoint&check1=" + uuid);
            Assert.False(File.Exists(server.Path("RestorePoint/" + uuid + ".xml")));
            Assert.False(Directory.Exists(server.Path("RestorePoint/" + uuid)));
            Assert.DoesNotContain(uuid, server.Get("/htmlf/RestorePointList").Text);
        }

        [Fact]
        public void OneNameUuidDeviceListStatusAndTargetList()
        {
            string uuid = RestorePoint(server, "rp-one", ServerFixture.Device("old", date: "2026-11-01 09:00:00"), ServerFixture.Device("new", date: "2026-12-01 09:00:00"));
            Assert.Contains("<td>rp-one</td></tr>\n<tr><th>コメント</th><td>comment-rp-one</td>", server.Get("/htmlf/RestorePointOne?RestorePointID=" + uuid).Text);
            Assert.Equal("rp-one", server.Get("/htmlf/RestorePointName?RestorePointID=" + uuid).Text);
            Assert.Contains("value=\"" + uuid + "\"", server.Get("/htmlf/RestorePointUUID?RestorePointID=" + uuid).Text);

            string devices = server.Get("/htmlf/RestorePointDeviceList?RestorePointID=" + uuid).Text;
            Assert.True(devices.IndexOf("<td>new</td>") < devices.IndexOf("<td>old</td>"));
            Assert.Contains("name=\"check0\" value=\"rp-one1\"", devices);
            Assert.Contains("監視対象", devices);
            Assert.Equal(devices, File.ReadAllText(server.Path("htdocs/cache/RestorePointDeviceList.html")));
            File.WriteAllText(server.Path("htdocs/cache/RestorePointDeviceList.html"), "cached");
            Assert.Equal("cached", server.Get("/htmlf/RestorePointDeviceList?RestorePointID=" + uuid).Text);
            server.Write("RestorePoint/" + uuid + "/devicedata/third.xml", ServerFixture.Device("third"));
            Assert.Contains("<td>third</td>", server.Get("/htmlf/RestorePointDeviceList?RestorePointID=" + uuid).Text);

            string status = server.Get("/htmlf/RestoreDeviceStatus?RestorePointID=" + uuid).Text;
            Assert.Contains("<tr><td>new</td><td>a@example.com</td><td>2026-12-01 09:00:00</td><td id=\"status_rp-one1\"></td></tr>", status);
            string marked = RestorePoint(server, "rp-mark", ServerFixture.Device("&lt;b&gt;x", appleid: "&lt;i&gt;a@example.com"));
            Assert.Contains("<tr><td>&lt;b&gt;x</td><td>&lt;i&gt;a@example.com</td>", server.Get("/htmlf/RestoreDeviceStatus?RestorePointID=" + marked).Text);

            var targets = server.Get("/htmlf/?action=RestoreTargetList&RestorePointID=" + uuid);
            Assert.Equal("application/xml", targets.ContentType);
            var xml = XElement.Parse(targets.Text);
            Assert.Equal(new[] { "new", "third", "old" }.OrderBy(n => n), xml.Elements("Device").Select(n => n.Element("DeviceName").Value).OrderBy(n => n));
            Assert.Equal("true", xml.Element("isAdmin").Value);
        }

        [Fact]
        public void DeviceManageUpdateFollowsTheDeviceFiles()
        {
            string uuid = RestorePoint(server, "rp-update", ServerFixture.Device("one"));
            server.Get("/htmlf/?action=DeviceManageUpdate&class=RestorePoint&RestorePointID=" + uuid);
            Assert.Contains("<td>1</td>", server.Get("/htmlf/RestorePointOne?RestorePointID=" + uuid).Text);
            server.Write("RestorePoint/" + uuid + "/devicedata/two.xml", ServerFixture.Device("two"));
            Assert.Contains("<td>1</td>", server.Get("/htmlf/RestorePointOne?RestorePointID=" + uuid).Text);
            server.Get("/htmlf/?action=DeviceManageUpdate&class=RestorePoint&RestorePointID=" + uuid);
            Assert.Contains("<td>2</td>", server.Get("/htmlf/RestorePointOne?RestorePointID=" + uuid).Text);
        }

        [Fact]
        public void RestoreTargetWritesTheTargetsAndConsumesTheLicence()
        {
            server.Write("connected/c-target.xml", ServerFixture.Device("connected one", serial: "SNT", imei: "359999999999999"));
            var response = server.Get("/htmlf/?action=RestoreTarget&target=c-target;missing;undefined;");
            Assert.Equal("application/xml", response.ContentType);
            var xml = XElement.Parse(response.Text);
            Assert.Equal(response.Text, File.ReadAllText(server.Path("restoretarget.xml")));
            Assert.Equal(2, xml.Elements("Device").Count());
            Assert.Equal("SNT", xml.Elements("Device").First().Element("SerialNumber").Value);
            Assert.Equal("missing", xml.Elements("Device").Last().Element("DeviceIdentifier").Value);
            Assert.Null(xml.Elements("Device").Last().Element("DeviceName"));
            string consumed = Encoding.UTF8.GetString(File.ReadAllBytes(server.Path("conf/devices.dat")));
            Assert.Contains("359999999999999", consumed);
            Assert.DoesNotContain("undefined", consumed);
            File.Delete(server.Path("connected/c-target.xml"));
        }

        [Fact]
        public void ExportTargetDownloadsTheDevicesAsShiftJis()
        {
            string uuid = RestorePoint(server, "rp-export", ServerFixture.Device("端末", tel: "090", serial: "SNE", imei: "351234567890123"));
            string name;
            byte[] csv = server.Export("action=ExportTarget&RestorePointID=" + uuid, out name);
            Assert.StartsWith("復元対象デバイス一覧_", name);
            Assert.Equal("Serial,Name,Tel,IMEI,AppleID,Password" + Environment.NewLine + "SNE,端末,090,35 123456 789012 3,a@example.com," + Environment.NewLine, Encoding.GetEncoding("Shift_JIS").GetString(csv));
        }

        [Fact]
        public void AppleIDCheck2ChecksTheRestorePointDevicesAgainstTheList()
        {
            string uuid = RestorePoint(server, "rp-check", ServerFixture.Device("listed", serial: "SNOK"), ServerFixture.Device("unlisted", serial: "SNNG"));
            server.Write("conf/appleid.csv", "Serial,AppleID,Password\r\nSNOK,a@example.com,pw\r\n", Encoding.GetEncoding("Shift_JIS"));
            Assert.Equal("application/x-appleid-check-success", server.Get("/htmlf/?action=AppleIDCheck2&RestorePointID=" + uuid + "&target=rp-check0").ContentType);
            Assert.Equal("application/x-appleid-check-failure", server.Get("/htmlf/?action=AppleIDCheck2&RestorePointID=" + uuid + "&target=rp-check0;rp-check1").ContentType);
            var status = XElement.Parse(File.ReadAllText(server.Path("restorestatus.xml")));
            Assert.Equal(new[] { "rp-check1" }, status.Elements("DEVICE").Select(n => n.Element("UUID").Value));
            File.Delete(server.Path("conf/appleid.csv"));
            Assert.Equal("application/x-appleid-check-failure", server.Get("/htmlf/?action=AppleIDCheck2&RestorePointID=" + uuid + "&target=rp-check0").ContentType);
        }
    }
}
