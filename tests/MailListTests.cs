using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

namespace WebServer.Tests
{
    [Collection("server")]
    public class MailListTests
    {
        private readonly ServerFixture server;

        public MailListTests(ServerFixture server)
        {
            this.server = server;
        }

        private void Upload(string csv)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(Encoding.GetEncoding("Shift_JIS").GetBytes(csv)), "file", "list.csv");
            server.Get("/mail/?action=ImportMailList", post: form);
        }

        [Fact]
        public void UploadCheckPreviewApplyAndList()
        {
            Assert.Equal("application/x-pclist-import-none", server.Get("/mail/?action=CheckMailList").ContentType);
            Upload("mail,name\r\na<b@example.com,Name A\r\nc@example.com,C\r\n");
            Assert.True(File.Exists(server.Path("appleid/tmplist.csv")));
            Assert.Equal("application/x-pclist-import-ok", server.Get("/mail/?action=CheckMailList").ContentType);
            Assert.True(File.Exists(server.Path("appleid/tmp2list.csv")));
            string preview = server.Get("/htmlf/NewMailList").Text;
            Assert.True(preview.Contains(">a&lt;b@example.com</td><td class=\"t_line04 no_img\" title=\"Name A\">Name A</td>"), preview);

            Assert.Equal("application/x-pclist-import-complete", server.Get("/mail/?action=ApplyMailList").ContentType);
            Assert.True(File.Exists(server.Path("appleid/list.xml")));
            Assert.True(File.Exists(server.Path("appleid/mail.csv")));
            string current = server.Get("/htmlf/CurrentMailList").Text;
            Assert.Contains("<input type=\"checkbox\" value=\"a&lt;b@example.com\" name=\"mail\" />", current);
            Assert.Contains("<td class=\"t_line01 no_img\">c@example.com</td>", current);
        }

        [Fact]
        public void CheckAnswersTheErrorOfTheFile()
        {
            Upload("mail,mail\r\na@example.com,b\r\n");
            Assert.Equal("application/x-pclist-import-error-duplicateheader", server.Get("/mail/?action=CheckMailList").ContentType);
            Upload("mail,name\r\na@example.com\r\n");
            var count = server.Get("/mail/?action=CheckMailList");
            Assert.Equal("application/x-pclist-import-error-count", count.ContentType);
            Assert.Equal("2", count.Header("ErrorRow"));
            Upload("mail,name\r\na@example.com,A\r\na@example.com,B\r\n");
            var dupe = server.Get("/mail/?action=CheckMailList");
            Assert.Equal("application/x-pclist-import-error-duplicatekey", dupe.ContentType);
            Assert.Equal("3", dupe.Header("ErrorRow"));
            Assert.Equal("0", dupe.Header("ErrorColumn"));
        }

        [Fact]
        public void TargetStatusAndExport()
        {
            server.Write("idstatus.xml", "<old/>");
            server.Get("/htmlf/?action=TargetMailList&target=a@example.com;b@example.com");
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, File.ReadAllLines(server.Path("appleid/target.txt")));
            Assert.False(File.Exists(server.Path("idstatus.xml")));
            Assert.Equal("", server.Get("/htmlf/?action=AppleIDStatus").Text);
            server.Write("idstatus.xml", "<status/>");
            var status = server.Get("/htmlf/?action=AppleIDStatus");
            Assert.Equal("application/xml", status.ContentType);
            Assert.Equal("<status/>", status.Text);

            File.Delete(server.Path("appleid/control.txt"));
            Assert.Equal("application/x-iosinspector-noresult", server.Get("/export/?controller=ExportAll&action=ExportMail").ContentType);
            server.Write("appleid/control.txt", "Dear {Name}\r\nApple ID: {AppleID}  パスワード: {Password}\r\n{Name}\r\n", Encoding.GetEncoding("Shift_JIS"));
            string name;
            Assert.Equal("Name,AppleID,Password,", Encoding.GetEncoding("Shift_JIS").GetString(server.Export("action=ExportMail", out name)));
            Assert.Equal("AppleID.csv", name);
        }

        [Fact]
        public void TheListIsKeptInTheProgramFolderWhateverTheWorkingDirectory()
        {
            using (new InProcess())
            {
                Directory.Delete("appleid", true);
                File.WriteAllText("list.csv", "mail,name\r\na@example.com,A\r\n");
                var list = new jp.co.belnoria.impl.MailList();
                Assert.True(list.Init("list.csv"));
                list.Save();
                Assert.Equal("A", jp.co.belnoria.impl.MailList.Load().Values("a@example.com")["name"]);
                jp.co.belnoria.impl.MailList.Clear();
                Assert.Null(jp.co.belnoria.impl.MailList.Load());
            }
        }
    }
}
