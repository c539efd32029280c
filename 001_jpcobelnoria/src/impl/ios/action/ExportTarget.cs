/*
 * Builds a Shift_JIS CSV of the devices in one restore point and leaves it in a temp folder. The
 * device list is set to the requested RestorePointID and refreshed. Each device's XML stream
 * supplies the serial, phone, IMEI and Apple ID, and rows go in newest-registered-first order.
 * FileName exposes the written path, while the response body carries only a UTF-8 download name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Linq;
using System.Security.Principal;
using System.IO;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using Util;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.action
{
    [Module(Name = "ExportTarget")]
    public class ExportTarget : HttpAction, IExportAction
    {
        private string _path;

        public string FileName { get { return _path; } }

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
			string restorepointid = request.GetParameter("RestorePointID");
			var managerfac = DeviceManagerFactory.newFactory("RestorePoint");
            var manager = managerfac.newManager();
			// Set and UpdateAll must run before List so that the rows come from this restore
			// point.
			manager.Set(restorepointid, false);
            manager.UpdateAll();
            var sb = new StringBuilder();

            sb.AppendLine("Serial,Name,Tel,IMEI,AppleID,Password");

            foreach (var device in manager.List().OrderByDescending((n) => { return n.Registered; }))
            {
                var stream = new StreamReader(device.OpenStream());
                string text = stream.ReadToEnd();
                stream.Close();
                XElement xl = XElement.Parse(text);
                // Each of the four elements must be present in the device XML, since Value is read
                // directly.
                var seri = xl.Element("SerialNumber").Value;
                var tel = xl.Element("PhoneNumber").Value;
                var imei = xl.Element("IMEI").Value;
                imei = imei.Replace(" ", "");
                // Once spaces are removed, a 15-digit IMEI "123456789012345" becomes "12 345678
                // 901234 5". Each Insert index counts the spaces already added.
                if (imei.Length >= 15)
                {
                    imei = imei.Insert(2, " ").Insert(9, " ").Insert(16, " ");
                }

                var appleid = xl.Element("AppleID").Value;
                // Five values and a trailing comma fill six columns, so the Password column is
                // always empty.
                sb.AppendFormat("{0},{1},{2},{3},{4},", seri,  device.Name, tel, imei, appleid);

                sb.AppendLine();
            }
            var path = FileUtil.GetTempPath();
            Directory.CreateDirectory(path);
            // _path is assigned before the write, so FileName points at this file once Proceed
            // returns.
            _path = Path.Combine(path, "targetlist.csv");

            File.WriteAllText(_path, sb.ToString(), Encoding.GetEncoding("Shift_JIS"));
            response.ContentType = "application/x-iosinspector-filename";
            var now = DateTime.Now;
            var datestr = now.ToString("_yyyyMMdd_HHmmss");
            var filename = "復元対象デバイス一覧" + datestr + ".csv";
            using (var ns = new MemoryStream())
            {
                var data = Encoding.UTF8.GetBytes(filename);
                ns.Write(data, 0, data.Length);
                ns.Position = 0;
                ns.CopyTo(response.OutputStream);
                ns.Close();
            }
        }
    }
}
