/*
 * Exercises the deploy-set features of the running web server through the shared server fixture,
 * plus two in-process checks of the selector helper and of the deploy master object. Most tests
 * create a restore point with RestorePointTests, send GET requests to the server, then inspect
 * both the response and the files under the fixture's Deploy folder. A new deploy set is found by
 * comparing the Deploy subfolder names before and after an action, so no other test may add sets
 * at the same moment.
 */
using System;
using System.IO;
using System.Linq;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;
using Util;
using Xunit;

namespace WebServer.Tests
{
    /// <summary>
    /// Sharing the "server" collection gives these tests one ServerFixture instance, and xUnit does
    /// not run tests of one collection in parallel, which the before/after folder comparisons rely
    /// on.
    /// </summary>
    [Collection("server")]
    public class DeployTests
    {
        private readonly ServerFixture server;

        public DeployTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the set folder names under Deploy, or an empty array when that folder does not
        /// exist yet, so the before/after Except also works on a fresh server.
        /// </summary>
        private string[] DeploySets()
        {
            return Directory.Exists(server.Path("Deploy")) ? Directory.GetDirectories(server.Path("Deploy")).Select(Path.GetFileName).ToArray() : new string[0];
        }

        [Fact]
        public void ConvertMakesADeploySetPerDeviceThatListsShowAndDeleteRemoves()
        {
            string rp = RestorePointTests.RestorePoint(server, "conv", ServerFixture.Device("iPhoneA", tel: "090-0000-0001", appleid: "master@example.com", date: "2026-12-01 10:00:00"));
            // The backup and app files sit under the device id conv0, the same id passed as check1
            // below, so the convert step has content to copy into the new set.
            server.Write("RestorePoint/" + rp + "/backup/conv0/Manifest.db", "backup");
            server.Write("RestorePoint/" + rp + "/app/conv0/Applications.xml", "<plist/>");
            // Snapshot of existing sets, taken before converting, so the one new folder can be
            // isolated afterwards.
            var before = DeploySets();

            Assert.Equal("conv", server.Get("/htmlf/RestorePointName?RestorePointID=" + rp).Text);
            // A second restore point for another device checks that the name lookup answers per
            // RestorePointID and not just the latest point.
            string other = RestorePointTests.RestorePoint(server, "conv-other", ServerFixture.Device("iPhoneB"));
            Assert.Equal("conv-other", server.Get("/htmlf/RestorePointName?RestorePointID=" + other).Text);
            // Success or failure of the convert is reported through the response content type, not
            // the body.
            Assert.Equal("application/x-convert-success", server.Get("/htmlf/?action=RestorePointConvert&RestorePointID=" + rp + "&check1=conv0").ContentType);
            // Single throws if the convert produced no folder or more than one, so exactly one new
            // set is required.
            string set = DeploySets().Except(before).Single();
            Assert.True(File.Exists(server.Path("Deploy/" + set + "/devicedata/conv0.xml")));
            // The backup file must arrive with identical content, not merely exist.
            Assert.Equal("backup", File.ReadAllText(server.Path("Deploy/" + set + "/backup/conv0/Manifest.db")));
            Assert.True(File.Exists(server.Path("Deploy/" + set + "/app/conv0/Applications.xml")));

            string list = server.Get("/htmlf/DeployMasterList").Text;
            // The set name is the restore point name, the device name in parentheses and a
            // date_time stamp; the comment column records the origin with the same stamp style and
            // the admin user, and the last column is the device count of 1.
            Assert.Matches(">conv\\(iPhoneA\\)\\d{8}_\\d{6}</a></td><td>復元ポイントから登録\\[\\d{8}_\\d{6},admin\\]</td><td>1</td>", list);
            // The master row shows device name, Apple ID and phone number from the device data,
            // with its date rendered in the Japanese year/month/day hour/minute form.
            Assert.Contains("<td>iPhoneA</td><td>master@example.com</td><td>090-0000-0001</td><td>2026年12月1日 10時0分</td>", list);

            string one = server.Get("/htmlf/DeployMasterOne?RestorePointID=" + set).Text;
            Assert.Contains("<tr><th>マスター端末</th><td>iPhoneA</td></tr>", one);
            Assert.Contains("<tr><th>端末 ID</th><td>conv0</td></tr>", one);
            Assert.Equal("conv0", server.Get("/htmlf/?action=MasterDeviceUUID&RestorePointID=" + set).Text);

            // Deletion goes through the generic backup-data action with class=Deploy, and must
            // remove both the folder and the list entry.
            server.Get("/htmlf/?action=BackupDataManagerDelete&class=Deploy&check1=" + set);
            Assert.False(Directory.Exists(server.Path("Deploy/" + set)));
            Assert.DoesNotContain(set, server.Get("/htmlf/DeployMasterList").Text);
        }

        [Fact]
        public void ConvertRefusesARestorePointOutsideItsFolder()
        {
            string rp = RestorePointTests.RestorePoint(server, "conv-out", ServerFixture.Device("x"));
            server.Get("/htmlf/RestorePointName?RestorePointID=" + rp);
            // The ID ../Deploy climbs out of the restore point folder; the server must answer with
            // the convert-error content type instead of converting.
            Assert.Equal("application/x-convert-error", server.Get("/htmlf/?action=RestorePointConvert&RestorePointID=../Deploy&check1=conv-out0").ContentType);
        }

        [Fact]
        public void AnAddedSetHasNoMaster()
        {
            var before = DeploySets();
            // A set added directly, without a restore point, lists its name and comment with a
            // device count of 0.
            server.Get("/htmlf/?action=BackupDataAdd&class=Deploy&name=empty-set&comment=none");
            string set = DeploySets().Except(before).Single();
            Assert.Contains(">empty-set</a></td><td>none</td><td>0</td>", server.Get("/htmlf/DeployMasterList").Text);
            // With no device in the set, MasterDeviceUUID answers an empty body rather than an
            // error.
            Assert.Equal("", server.Get("/htmlf/?action=MasterDeviceUUID&RestorePointID=" + set).Text);
        }

        [Fact]
        public void SelectorMarksTheDefaultSetAndHidesFromUsers()
        {
            using (var dir = new InProcess())
            {
                var set = new DeployMasterInfo("selected-set", "c");
                string uuid = ((IBackupDataInfo)set).UUID;
                Directory.CreateDirectory("Deploy/" + uuid);
                Serializer<DeployMasterInfo>.SerializeBin(set, Path.Combine(dir.Dir, "Deploy", uuid + ".xml"));
                Serializer<DeployMasterInfo>.SerializeBin(new DeployMasterInfo("other-set", "c"), Path.Combine(dir.Dir, "Deploy", "other.xml"));
                Serializer<DeployMasterInfo>.SerializeBin(new DeployMasterInfo("<b>bold", "c"), Path.Combine(dir.Dir, "Deploy", "bold.xml"));
                // settings.dat names the first set's UUID as the default, which is the option
                // expected to carry the selected attribute.
                Serializer<MobileConfigSettings>.Serialize(new MobileConfigSettings { _default = uuid }, Path.Combine(dir.Dir, "Deploy", "settings.dat"));

                // The tag helper is invoked directly with a principal, without going through HTTP.
                string admin = (string)InProcess.Helper("DeployMasterSelector", InProcess.Principal("admin"));
                Assert.Contains("<option value=\"" + uuid + "\" selected>selected-set</option>", admin);
                Assert.Contains("\" >other-set</option>", admin);
                // Set names are HTML-encoded inside the options, so markup in a name is shown as
                // text.
                Assert.Contains("\" >&lt;b&gt;bold</option>", admin);
                Assert.StartsWith("<p >", admin);
                // A non-admin user gets the wrapping paragraph hidden with display:none, while an
                // admin gets it with an empty attribute.
                Assert.StartsWith("<p style=\"display:none\">", (string)InProcess.Helper("DeployMasterSelector", InProcess.Principal("user")));
            }
        }

        [Fact]
        public void TheLastAddedDeviceIsTheMaster()
        {
            var set = new DeployMaster();
            set.AddDevice(new DeployDevice("one", ""));
            Assert.Equal("one", set.Master.UUID);
            // Updating with a new id replaces the master, so the master follows the most recently
            // added or updated device.
            set.UpdateDevice("two");
            Assert.Equal("two", set.Master.UUID);
        }
    }
}
