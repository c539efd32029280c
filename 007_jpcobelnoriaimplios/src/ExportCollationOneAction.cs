/*
 * Exports a CSV that compares one device's values with the list entry for a selected key. It
 * refreshes devices, loads the checker, and looks up the device named by "SelectedDevice" and the
 * list key matching "SelectedKey". When the key is found and the checker has a result for the
 * device, each field gets a row holding the device value read by XPath, a ○ or × mark from the
 * result, and the expected list value. When the key is not found, a row flags it as missing and
 * the fields are listed without marks. The mismatch count, the rows and the device details fill a
 * template; the file goes to the temp directory and its name is the response body.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Principal;
using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.checker;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "ExportCollationOne")]
    public class ExportCollationOneAction : HttpAction, IExportAction
    {
        private string _path;

        public string FileName
        {
            get { return _path; }
        }

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            DateTime date = DateTime.Now;
            string today = date.ToString("_yyyyMMdd_HHmmss");
            string tempdir = FileUtil.GetTempPath();
            Directory.CreateDirectory(tempdir);

            //Content-Typeに専用のタイプを使用(Not RFC)
            response.ContentType = "application/x-iosinspector-filename";

            var masterManagerFactory = MasterManagerFactory.newFactory();
            var masterManager = masterManagerFactory.newManager();
            var mast = masterManager.Current;

            var deviceManagerFactory = DeviceManagerFactory.newFactory();
            var deviceManager = deviceManagerFactory.newManager();
            deviceManager.UpdateAll(false);

            var managerFactory = CheckerManagerFactory.newFactory();
            var checker = managerFactory.newChecker();
            checker.Load();

            //出力テンプレート取得
            string SelectedDevice = request.GetParameter("SelectedDevice");
            IDeviceInfo di = deviceManager.Get(SelectedDevice);

            string keyvalue = request.GetParameter("SelectedKey");
            CollationList collation = (CollationList)checker.Current;
            // With no current list, the noresult content type is sent and no file is written, so
            // FileName stays null.
            if (collation == null)
            {
                response.ContentType = "application/x-iosinspector-noresult";
                return;
            }
            // When this result is null but the key is found, no rows are written and the mismatch
            // count stays 0.
            Dictionary<string, object> item = checker.Current.Result(di); 

            string template = File.ReadAllText(@".\csv\listCollationDetail.csv");
            int Row = 0;
            StringBuilder cr = new StringBuilder();
            // The four columns are the field name, the device value as ="..." text, the mark, and
            // the expected value as text.
            string itemtemplate = "{0},\"=\"\"{1}\"\"\",{2},\"=\"\"{3}\"\"\"";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Each list key is normalized with the key column's rules, but SelectedKey is compared
            // exactly as received, so it must already be in normalized form.
            string key = collation.Contents.Keys.FirstOrDefault(n => ValueNomalization.Do(collation.Keyname, n) == keyvalue);
            if (string.IsNullOrEmpty(key) == false)
            {
                dic = collation.Contents[key];
                if (item != null)
                {
                    var xml = new XML(di.OpenStream());
                    string xpath = XPathNamer.GetXPath(collation.Keyname);
                    var version = xml.XPathEvalute(xpath).ToString();
                    // The primary key row is always marked ○, because reaching this branch means
                    // the key matched.
                    cr.AppendFormat(itemtemplate, collation.Keyname, version, ball(true), keyvalue);
                    cr.AppendLine();
                    foreach (var check in dic)
                    {
                        if (item.TryGetValue(check.Key, out var value) == false)
                        {
                            // A field missing from the result is treated as a mismatch.
                            value = false;
                        }
                        xpath = XPathNamer.GetXPath(check.Key);
                        // The field's XPath is a format string whose {0} receives the expected
                        // list value.
                        xpath = string.Format(xpath, check.Value);
                        version = xml.XPathEvalute(xpath).ToString();
                        cr.AppendFormat(itemtemplate, check.Key, version, ball((Boolean)value), check.Value);
                        cr.AppendLine();
                        // Row counts mismatches; for example, 2 false results among 5 fields give
                        // 2.
                        Row += (Boolean)value == false ? 1 : 0;
                    }
                }
            }
            else
            {
                var AppendEmpty = collation.Contents.FirstOrDefault();
                // With no matching key, field names come from the first list entry, or the
                // dictionary stays empty when the list has no entries.
                dic = AppendEmpty.Value ?? dic;
                XML xml = new XML(di.OpenStream());
                string xpath = XPathNamer.GetXPath(collation.Keyname);
                var version = xml.XPathEvalute(xpath).ToString();
                cr.AppendFormat(itemtemplate, collation.Keyname, version, "×", "このプライマリーキーはリストに存在しません。");
                cr.AppendLine();
                // The missing primary key counts as the single mismatch.
                Row = 1;

                foreach (var check in dic)
                {
                    xpath = XPathNamer.GetXPath(check.Key);
                    // Unlike the matched branch, no expected value is substituted into the XPath
                    // here.
                    version = xml.XPathEvalute(xpath).ToString();
                    cr.AppendFormat(itemtemplate, check.Key, version, "", "");
                    cr.AppendLine();
                }
            }
            // The template slots are the date, the mismatch count, the rows, the device name, the
            // registration time and the key column name.
            string csvFile = string.Format(template, date.ToString("F"), Row, cr.ToString(), di.Name, di.Registered.ToString("F"), collation.Keyname);

            string csvFilePath = tempdir + @"\" + di.Name + today + ".csv";
            File.WriteAllText(csvFilePath, csvFile, System.Text.Encoding.UTF8);
            _path = csvFilePath;

            response.ContentEncoding = System.Text.Encoding.UTF8;
            var encodeFileName = di.Name + today + ".csv";
            MemoryStream ms = new MemoryStream();
            byte[] filename = System.Text.Encoding.UTF8.GetBytes(encodeFileName);
            ms.Write(filename, 0, filename.Length);
            ms.Position = 0;
            ms.CopyTo(response.OutputStream);
            ms.Close();
        }


        private String ball(string a, string b)
        {
            return ball(a == b);
        }

        /// <summary>
        /// True maps to ○ and false to ×, the same marks used in the list export.
        /// </summary>
        private String ball(bool equal)
        {
            return (equal) ? "○" : "×";
        }
    }
}
