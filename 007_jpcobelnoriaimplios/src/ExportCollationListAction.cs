/*
 * Exports the current collation list as a CSV file and returns only the generated file's name as
 * the response body. The master and device managers are built and the devices refreshed before a
 * new checker loads the current list. A CSV template read from disk is filled with summary values.
 * When a list is loaded, a header row and one row per list key follow, marking keys that are
 * checked and keys that are duplicated. The file is written as UTF-8 into the temp directory, and
 * its path is kept in FileName.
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
    [Module(Name = "ExportCollationList")]
    public class ExportCollationListAction : HttpAction, IExportAction
    {
        /// <summary>
        /// Set only at the end of Proceed, so it is null until an export has run.
        /// </summary>
        private string _path;

        public string FileName
        {
            get { return _path; }
        }

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            DateTime date = DateTime.Now;
            // The second-level timestamp keeps file names apart; two exports within the same
            // second overwrite the same file.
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
            StringBuilder csvbuild = new StringBuilder();
            string template = File.ReadAllText(@".\csv\listCollationList.csv");
            // Template slots {0} to {5} take the date, source, name, count, checked count and
            // duplicate count. With no list loaded, the ?. operators yield null, and AppendFormat
            // writes those slots as empty text.
            csvbuild.AppendFormat(template, date.ToString("F"), checker.Current?.Source, checker.Current?.Name, checker.Current?.Count, checker.Current?.CheckedCount, checker.Current?.DupeCount);

            if (checker.Current != null)
            {
                //Collation
                CollationList collation = (CollationList)checker.Current;
                string keyname = collation.Keyname;

                string additionaltemplate = "突合済み,重複突合,{0}（主要キー）,{1}";
                string itemtemplate = "{0},{1},";
                // Each value is written as ="value", so spreadsheets keep it as text; for example,
                // the leading zero in 0123 survives.
                string quotetemplate = "\"=\"\"{0}\"\"\",";

                StringBuilder dummyNile = new StringBuilder();
                // Column names come from the first entry's inner dictionary. On an empty list,
                // FirstOrDefault gives a pair with a null Value, which is replaced by an empty
                // sequence, so the header has no field columns.
                var dummyEnumerator = collation.Contents.FirstOrDefault();
                foreach (var name in dummyEnumerator.Value?.Keys ?? Enumerable.Empty<string>())
                {
                    dummyNile.AppendFormat("{0},", name);
                }
                
                int Row = 0;
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string key in collation.Contents.Keys)
                {
                    // The first two cells hold ○ for a checked key and × for a duplicated key, or
                    // stay empty otherwise.
                    stringBuilder.AppendFormat(itemtemplate, collation.Checked(key) ? "○" : "", collation.Dupe(key) ? "×" : "");
                    stringBuilder.AppendFormat(quotetemplate, key);
                    // Cells follow each entry's own dictionary order, so they line up with the
                    // header only when every entry has the same fields in the same order.
                    foreach (var value in collation.Contents[key].Keys)
                    {
                        stringBuilder.AppendFormat(quotetemplate, collation.Contents[key][value]);
                    }
                    stringBuilder.AppendLine();
                    Row++;
                }
                // The header is appended after the rows are built but lands before them in the
                // output.
                csvbuild.AppendFormat(additionaltemplate, collation.Keyname, dummyNile.ToString());
                csvbuild.AppendLine();
                csvbuild.AppendLine(stringBuilder.ToString());
            }

            string csvFilePath = tempdir + @"\リスト突合の設定" + today + ".csv";
            // Encoding.UTF8 makes WriteAllText emit a byte order mark, which lets spreadsheet
            // applications detect UTF-8.
            File.WriteAllText(csvFilePath, csvbuild.ToString(), System.Text.Encoding.UTF8);
            _path = csvFilePath;

            response.ContentEncoding = System.Text.Encoding.UTF8;
            var encodeFileName = @"リスト突合の設定" + today + ".csv";
            MemoryStream ms = new MemoryStream();
            // The body is just the file name in UTF-8, matching the filename content type set at
            // the start.
            byte[] filename = System.Text.Encoding.UTF8.GetBytes(encodeFileName);
            ms.Write(filename, 0, filename.Length);
            ms.Position = 0;
            ms.CopyTo(response.OutputStream);
            ms.Close();
        }
    }
}
