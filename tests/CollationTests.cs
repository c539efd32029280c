/*
 * End-to-end checks of list collation through the running server: CSV import and the error place
 * it reports, the list and detail pages, the three CSV exports, and direct calls to normalization
 * and to CollationManager.Load. Devices builds a fixture in which two devices collide on one
 * normalized phone key, one matches another key with a wrong AppleID, and one list key has no
 * device. Each test that needs the fixture rebuilds the device folder and reimports the list,
 * because the server is shared.
 */
using System;
using System.IO;
using System.Text;
using jp.co.belnoria.impl.ios.checker;
using Xunit;

namespace WebServer.Tests
{
    /// <summary>
    /// Tests in this collection share one ServerFixture and, with it, the stored list and the
    /// device files.
    /// </summary>
    [Collection("server")]
    public class CollationTests
    {
        private readonly ServerFixture server;

        public CollationTests(ServerFixture server)
        {
            this.server = server;
        }

        private Response Import(string csv)
        {
            server.Write("in/list.csv", csv, Encoding.GetEncoding("Shift_JIS"));
            // The import's outcome comes back in the response ContentType, and error places in the
            // ErrorRow and ErrorColumn headers.
            return server.Get("/collation/?action=CsvImport&filepath=" + server.Path("in/list.csv") + "&listname=devices");
        }

        /// <summary>Devices d1 and d3 share a phone number, d2 has its own, the list's third key has none.</summary>
        private void Devices()
        {
            // Old device files are removed so that only d1 to d3 take part.
            foreach (var file in Directory.GetFiles(server.Path("devicedata")))
            {
                File.Delete(file);
            }
            server.Write("devicedata/d1.xml", ServerFixture.Device("iPhone1", tel: "090-1111-0001", appleid: "u1@example.com", date: "2026-12-01 10:00:00"));
            server.Write("devicedata/d2.xml", ServerFixture.Device("iPhone2", tel: "090-1111-0002", appleid: "u2@example.com", date: "2026-12-02 10:00:00"));
            // "+81 90 1111 0001" normalizes to 09011110001, the same key as d1's "090-1111-0001".
            server.Write("devicedata/d3.xml", ServerFixture.Device("iPhone3", tel: "+81 90 1111 0001", appleid: "u3@example.com", date: "2026-12-03 10:00:00"));
            // Row keys: 09011110001 matches d1 and d3, 090-1111-0002 matches d2 with a wrong
            // AppleID and IMEI "#", and 09099990000 matches no device.
            Assert.Equal("application/x-inspector-import-complete",
                Import("Tel,AppleID,IMEI\r\n09011110001,u1@example.com,351234567890123\r\n090-1111-0002,wrong@example.com,#\r\n09099990000,x@example.com,#\r\n").ContentType);
        }

        [Fact]
        public void ImportAnswersEachErrorWithItsPlace()
        {
            // A missing file fails before any line is read.
            Assert.Equal("application/x-inspector-import-error-notfound", server.Get("/collation/?action=CsvImport&filepath=" + server.Path("in/none.csv") + "&listname=x").ContentType);
            // Expected Row and Column, traced through Load: an empty file gives 0,0; a duplicate
            // header 1,0; the unknown "Colour" header 1,2; a one-cell row 2,0; a second-row key
            // colliding after normalization 3,1; and "12345" failing Tel validation 3,1.
            var cases = new[]
            {
                Tuple.Create("", "noheader", "0", "0"),
                Tuple.Create("Tel,Tel\r\n090-1111-0001,090-1111-0001\r\n", "duplicateheader", "1", "0"),
                Tuple.Create("Tel,Colour\r\n090-1111-0001,red\r\n", "invalidheader", "1", "2"),
                Tuple.Create("Tel,AppleID\r\n090-1111-0001\r\n", "count", "2", "0"),
                Tuple.Create("Tel,AppleID\r\n090-1111-0001,a@example.com\r\n09011110001,b@example.com\r\n", "duplicatekey", "3", "1"),
                Tuple.Create("Tel,AppleID\r\n090-1111-0001,a@example.com\r\n12345,b@example.com\r\n", "invalidformat", "3", "1"),
            };
            // Each failed import leaves the list from the previous import in place.
            foreach (var c in cases)
            {
                var response = Import(c.Item1);
                Assert.Equal("application/x-inspector-import-error-" + c.Item2, response.ContentType);
                Assert.Equal(c.Item3, response.Header("ErrorRow"));
                Assert.Equal(c.Item4, response.Header("ErrorColumn"));
            }
        }

        [Fact]
        public void ListShowsCheckedAndDuplicateKeys()
        {
            Devices();
            string list = server.Get("/htmlf/CollationList").Text;
            Assert.Contains("<tr><th>突合済み</th><th>重複</th><th>Tel</th><th class=\"t_top\">AppleID</th><th class=\"t_top\">IMEI</th></tr>", list);
            // The link stops at SelectedDevice=d, so the check holds whether d1 or d3 is listed
            // first.
            Assert.Contains("<td data-checked=\"1\"><img src=\"images/check.gif\" width=\"15\" height=\"15\"/></td><td id=\"dupe0\"><a href=\"/export/?controller=ExportAll&amp;action=ExportDupeList&amp;SelectedKey=09011110001\">重複</a></td>\n<td><a href=\"/html/collation_detail?SelectedDevice=d", list);
            Assert.Contains("&amp;SelectedKey=09011110001\">09011110001</a></td>", list);
            Assert.Contains("<td data-checked=\"1\"><img src=\"images/check.gif\" width=\"15\" height=\"15\"/></td><td></td>\n<td><a href=\"/html/collation_detail?SelectedDevice=d2&amp;SelectedKey=09011110002\">090-1111-0002</a></td>", list);
            // A key that no device matched has data-checked 0, no duplicate link and its key as
            // plain text.
            Assert.Contains("<td data-checked=\"0\"></td><td></td>\n<td>09099990000</td>", list);
        }

        [Fact]
        public void DetailShowsEachItemMatchedOrNot()
        {
            Devices();
            server.Get("/htmlf/CollationList");
            string detail = server.Get("/htmlf/CollationDetail?SelectedDevice=d2&SelectedKey=09011110002").Text;
            // The device's raw value is shown, and green is used because both sides normalize to
            // 09011110002.
            Assert.Contains("<tr><td>Tel</td><td>090-1111-0002</td><td><img src=\"/images/ball_green.png\" width=\"15\" height=\"15\"/></td><td>09011110002</td></tr>", detail);
            Assert.Contains("<tr><td>AppleID</td><td>u2@example.com</td><td><img src=\"/images/ball_red.png\" width=\"15\" height=\"15\"/></td><td>wrong@example.com</td></tr>", detail);
            // "#" in the list shows green whatever IMEI the device holds.
            Assert.Contains("<tr><td>IMEI</td><td>351234567890123</td><td><img src=\"/images/ball_green.png\" width=\"15\" height=\"15\"/></td><td>#</td></tr>", detail);
            Assert.Contains("<input type=\"hidden\" name=\"SelectedDevice\" value=\"d2\"/>\n<input type=\"hidden\" name=\"SelectedKey\" value=\"09011110002\"/>", detail);
            // A key that is not in the list marks the key item red with a message and leaves the
            // other items gray with no expected value.
            string missing = server.Get("/htmlf/CollationDetail?SelectedDevice=d2&SelectedKey=000").Text;
            Assert.Contains("<td>Tel</td><td>090-1111-0002</td><td><img src=\"/images/ball_red.png\" width=\"15\" height=\"15\"/></td><td>このプライマリーキーはリストに存在しません。</td>", missing);
            Assert.Contains("<td>AppleID</td><td>u2@example.com</td><td><img src=\"/images/ball_gray.gif\" width=\"15\" height=\"15\"/></td><td></td>", missing);
        }

        [Fact]
        public void ExportsTheListOneDeviceAndTheDuplicates()
        {
            Devices();
            string name;
            string nl = Environment.NewLine;
            // The export is UTF-8 with a BOM, which is trimmed before matching.
            string list = Encoding.UTF8.GetString(server.Export("action=ExportCollationList", out name)).TrimStart('\uFEFF');
            Assert.StartsWith("リスト突合の設定_", name);
            // The counts follow CollationList: 3 rows, 2 keys with devices (the d1/d3 key and
            // d2's), and 1 key with more than one device. Header lines end in \n, data rows in
            // Environment.NewLine.
            Assert.Contains("リスト名,devices\n件数,3\n突合済み,2\n重複,1\n突合済み,重複突合,Tel（主要キー）,AppleID,IMEI," + nl, list);
            // Values are written as ="..." formulas inside quotes, which keeps leading zeros when
            // the file is opened in a spreadsheet.
            Assert.Contains("○,×,\"=\"\"09011110001\"\"\",\"=\"\"u1@example.com\"\"\",\"=\"\"351234567890123\"\"\"," + nl, list);

            string one = Encoding.UTF8.GetString(server.Export("action=ExportCollationOne&SelectedDevice=d2&SelectedKey=09011110002", out name)).TrimStart('\uFEFF');
            Assert.StartsWith("iPhone2_", name);
            Assert.Contains("端末名,iPhone2\n", one);
            // Only AppleID differs for d2: Tel matches and IMEI is "#".
            Assert.Contains("不一致,1\n", one);
            Assert.Contains("AppleID,\"=\"\"u2@example.com\"\"\",×,\"=\"\"wrong@example.com\"\"\"", one);

            string dupe = Encoding.UTF8.GetString(server.Export("action=ExportDupeList&SelectedKey=09011110001", out name)).TrimStart('\uFEFF');
            Assert.StartsWith("リスト突合の重複_", name);
            Assert.Contains("主要キー,Tel\n値,09011110001\n端末数,2\n", dupe);
            // Both devices sharing the key are listed, with iPhone3's row before iPhone1's.
            Assert.Contains("iPhone3,SN1,+81 90 1111 0001,351234567890123,u3@example.com,2026-12-03 10:00:00" + nl + "iPhone1,SN1,090-1111-0001", dupe);
        }

        [Fact]
        public void NormalizationAndValidationDecideAMatch()
        {
            // Normalization alone: spaces and hyphens drop from phone numbers, +81 turns into 0,
            // IMEI loses its spaces, AppleID is upper-cased, and other items are only trimmed.
            Assert.Equal("09012345678", ValueNomalization.Do("Tel", "+81 90-1234-5678"));
            Assert.Equal("09012345678", ValueNomalization.Do("Tel", " 090 1234 5678 "));
            Assert.Equal("351234567890123", ValueNomalization.Do("IMEI", "35 123456 789012 3"));
            Assert.Equal("A@EXAMPLE.COM", ValueNomalization.Do("AppleID", "a@Example.com"));
            Assert.Equal("Manual", ValueNomalization.Do("HTTPproxy", " Manual "));
            Assert.Equal("", ValueNomalization.Do("Tel", null));

            using (new InProcess())
            {
                Func<string, string, bool> valid = (item, value) =>
                {
                    // A one-row list keyed by Serial, with the tested item as its second column;
                    // the value is quoted so that spaces survive.
                    File.WriteAllText("list.csv", "Serial," + item + "\r\nSN1,\"" + value + "\"\r\n", Encoding.GetEncoding("Shift_JIS"));
                    // Load can return false here only through a cell rejected by CsvValidation,
                    // since both headers are known items.
                    return new CollationManager().Load("list.csv", "rule");
                };
                Assert.True(valid("Tel", "+81 80-1234-5678"));
                Assert.True(valid("Tel", "07012345678"));
                Assert.False(valid("Tel", "0612345678"));
                Assert.True(valid("AppleID", "a@example.com"));
                Assert.False(valid("EmailAddress", "a@"));
                Assert.True(valid("NetworkConfigMethod", "BOOTP"));
                Assert.False(valid("HTTPproxy", "On"));
                Assert.True(valid("IP", "192.168.0.10"));
                Assert.False(valid("DNS", "dns.example"));
                // "#" passes validation even for IP.
                Assert.True(valid("IP", "#"));
                // A blank Name is rejected, while any other text passes.
                Assert.False(valid("Name", " "));
                Assert.True(valid("Name", "any"));
            }
        }
    }
}
