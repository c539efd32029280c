/*
 * Exports a CSV of every device whose primary key value matches the selected key. Registered
 * devices are scanned newest first. Each device's key value is read by XPath, normalized, and
 * compared with the normalized SelectedKey; each match is turned into CSV lines by an XSLT
 * transform. UUIDs the collation list records for the key but the device manager no longer holds
 * are then added from the list's stored XML. The rows and their count fill a template, the file is
 * saved to the temp directory, and its name is returned as the body.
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
    [Module(Name = "ExportDupeList")]
    public class ExportDupeListAction : HttpAction, IExportAction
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

            StringBuilder dupenode = new StringBuilder();
            string template = File.ReadAllText(@".\csv\listCollationDupe.csv");
            string transform = @".\xslt\duplicateDeviceCSV.xslt";
            string selectedKey = request.GetParameter("SelectedKey");
            // Stays empty when no list is loaded, so an empty file is still written and its name
            // returned.
            string csvFile = "";

            if (checker.Current != null)
            {
                //Collation
                CollationList collation = (CollationList)checker.Current;
                string xpath = XPathNamer.GetXPath(collation.Keyname);
                // Both sides go through the same normalization for the key column, so values that
                // differ only in what normalization removes still match.
                string keyvalue = ValueNomalization.Do(collation.Keyname, selectedKey);

                int DupeCount = 0;
                foreach (var device in deviceManager.List().OrderByDescending(n => n.Registered))
                {
                    //重複チェック
                    var value = XML.XPathEvalute(device.OpenStream(), xpath).ToString();
                    var nkeyvalue = ValueNomalization.Do(collation.Keyname, value);
                    if (nkeyvalue == keyvalue)
                    {
                        dupenode.AppendLine(XML.XslTransformToString(device.OpenStream(), transform));
                        DupeCount++;
                    }
                }

                // KeyDevs is given the raw SelectedKey, not the normalized one. A null result
                // means only registered devices are listed.
                IEnumerable<string> items = collation.KeyDevs(selectedKey);
                if (items != null)
                {
                    foreach (var uuid in items)
                    {
                        // Registered devices were already handled by the scan above, so only UUIDs
                        // missing from the device manager are rendered, from the list's stored
                        // copy.
                        if (deviceManager.List().Any(n => n.UUID == uuid) == false)
                        {
                            DevInfo di = collation.Device(uuid);
                            dupenode.AppendLine(XML.XslTransformToString(di.XML, transform));
                            DupeCount++;
                        }
                    }
                }
                // The template slots are the date, the key column name, the selected key, the
                // match count and the transformed rows.
                csvFile = string.Format(template, date.ToString("F"), collation.Keyname, selectedKey, DupeCount, dupenode.ToString());
            }

            string csvFilePath = tempdir + @"\リスト突合の重複" + today + ".csv";
            File.WriteAllText(csvFilePath, csvFile, System.Text.Encoding.UTF8);
            _path = csvFilePath;

            response.ContentEncoding = System.Text.Encoding.UTF8;
            var encodeFileName = @"リスト突合の重複" + today + ".csv";
            MemoryStream ms = new MemoryStream();
            byte[] filename = System.Text.Encoding.UTF8.GetBytes(encodeFileName);
            ms.Write(filename, 0, filename.Length);
            ms.Position = 0;
            ms.CopyTo(response.OutputStream);
            ms.Close();
        }
    }
}
