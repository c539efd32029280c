/*
 * Renders the loaded collation list as an HTML table, or returns an empty string when no list is
 * loaded. The header cells come from the first entry's field names. Each key then gets a row: a
 * status cell chosen by whether the key is duplicated, a key cell that becomes a link when the key
 * is checked, and one cell per field value. Every template is read from the htdocs helper folder
 * on each call.
 */
using System.IO;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using System.Text;
using jp.co.belnoria.impl.ios.checker;
using jp.co.belnoria.ios.check;
using System.Linq;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "CollationList")]
    public class CollationListHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            var managerFactory = CheckerManagerFactory.newFactory();
            var checker = managerFactory.newChecker();
            checker.Load();

            StringBuilder stringBuilder = new StringBuilder();
            if (checker.Current != null)
            {
                //Collation
                CollationList collation = (CollationList)checker.Current;
                var keyname = collation.Keyname;

                string template = File.ReadAllText(@".\htdocs\helper\tableCollationList.html");
                // NaiveTemplate holds the duplicate cell markup and is used for duplicated keys;
                // DupeTemplate holds the OK cell markup and is used for all other keys.
                string DupeTemplate = File.ReadAllText(@".\htdocs\helper\tdOkCollationList.html");
                string NaiveTemplate = File.ReadAllText(@".\htdocs\helper\tdDupeCollationList.html");
                string ItemTemplate = File.ReadAllText(@".\htdocs\helper\tdCollationList.html");
                string KeyTemplate = File.ReadAllText(@".\htdocs\helper\aCollationList.html");

                StringBuilder dummyNile = new StringBuilder();
                // First() requires at least one list entry.
                var dummyEnumerator = collation.Contents.First();
                foreach (var name in dummyEnumerator.Value.Keys)
                {
                    dummyNile.AppendFormat("<th class=\"t_top\">{0}</th>", name);
                }

                int Row = 0;
                StringBuilder stringBuilder2 = new StringBuilder();
                foreach (string key in collation.Contents.Keys)
                {
                    stringBuilder2.Append("<tr>");

                    if (collation.Dupe(key))
                    {
                        // The duplicate cell receives a check image or empty text, the zero-based
                        // row index, the key, and 1 or 0 for the checked state.
                        stringBuilder2.AppendFormat(NaiveTemplate, 
                            collation.Checked(key) ? @"<img src=""images/check.gif"" width=""15"" height=""15""/>" : @""
                            , Row
                            , key
                            , collation.Checked(key) ? "1" : "0"
                            );
                    }
                    else
                    {
                        stringBuilder2.AppendFormat(DupeTemplate, collation.Checked(key) ? @"<img src=""images/check.gif"" width=""15"" height=""15""/>" : @"",
                            collation.Checked(key) ? "1" : "0");
                    }
                    // A checked key is linked through KeyTemplate with the raw key, the
                    // URL-escaped normalized key, and the URL-escaped first UUID from KeyDevs,
                    // which must return at least one UUID. An unchecked key is shown as plain
                    // text.
                    stringBuilder2.AppendFormat(ItemTemplate, collation.Checked(key) ? string.Format(KeyTemplate, key, System.Uri.EscapeDataString(ValueNomalization.Do(collation.Keyname, key)), System.Uri.EscapeDataString(collation.KeyDevs(key).First())) : key);
                    foreach (var value in collation.Contents[key].Keys)
                    { 
                        // Field values are inserted as they are, in the entry's own dictionary
                        // order.
                        stringBuilder2.AppendFormat(ItemTemplate, collation.Contents[key][value]);
                    }
                    stringBuilder2.Append("</tr>");
                    Row++;
                }
                stringBuilder.AppendFormat(template, collation.Keyname, dummyNile.ToString(), stringBuilder2.ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
