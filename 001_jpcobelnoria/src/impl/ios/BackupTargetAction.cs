/*
 * Builds the XML status reply under a Devices root: one Device element per .xml file in the
 * connected folder, an optional Passcode flag and an optional one-shot Reboot flag. Each device
 * file is read field by field through XPath. status.xml decides Passcode. A reboot.txt marker is
 * consumed by whichever call finds it first. The finished document is written to the response body
 * as application/xml.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml.Linq;
using System.Text;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using Util;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "BackupTarget")]
    public class BackupTargetAction : HttpAction
    {
        /// <summary>
        /// 処理を行います
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="user">ユーザー基本情報</param>
        /// <param name="response">レスポンス</param>
        void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
        {
            XDocument doc = new XDocument();
            XElement root = new XElement("Devices");
            foreach (var info in FileUtil.GetFiles(@".\connected", "*.xml", false))
            {
                // Any file that fails to read or parse is skipped silently, so one bad file never
                // stops the others from being listed.
                try
                {
                    // The string() XPath form yields an empty string for a missing node, so a file
                    // lacking, say, PhoneNumber still gives a Device with an empty PhoneNumber
                    // element.
                    string devicename = XML.XPathEvalute(info.FullName, "string(/Root/DeviceName)").ToString();
                    string deviceid = XML.XPathEvalute(info.FullName, "string(/Root/DeviceIdentifier)").ToString();
                    string phonenumber = XML.XPathEvalute(info.FullName, "string(/Root/PhoneNumber)").ToString();
                    string appleid = XML.XPathEvalute(info.FullName, "string(/Root/AppleID)").ToString();
                    string activation = XML.XPathEvalute(info.FullName, "string(/Root/ActivationState)").ToString();
                    string serial = XML.XPathEvalute(info.FullName, "string(/Root/SerialNumber)").ToString();

                    XElement element = new XElement("Device",
                        new XElement("DeviceName",devicename), 
                        new XElement("DeviceIdentifier",deviceid), 
                        new XElement("PhoneNumber", phonenumber),
                        new XElement("AppleID",appleid),
                        new XElement("SerialNumber", serial),
                        new XElement("ActivationState",activation));

                    root.Add(element);
                }
                catch
                {
                }
            }

            // Passcode appears only when status.xml exists. It is true if any DEVICE element has a
            // STATUS child equal to 2, and false if that evaluation throws.
            if (File.Exists(@".\status.xml"))
            {
                try
                {
                    bool passcode = (bool)XML.XPathEvalute(@".\status.xml", "boolean(/DEVICESTATUS/DEVICE[STATUS = 2])");
                    root.Add(new XElement("Passcode", passcode));
                }
                catch
                {
                    root.Add(new XElement("Passcode", false));
                }
            }

            // The marker is deleted whether or not a flag is emitted, so a reboot request is
            // reported at most once. Reboot is added only while at least one process named
            // iOSInspector is running, and the break keeps it to one element.
            if (File.Exists(@".\reboot.txt"))
            {
                File.Delete(@".\reboot.txt");
                var ps = Process.GetProcessesByName("iOSInspector");
                foreach (var p in ps)
                {
                    root.Add(new XElement("Reboot", true));
                    break;
                }
            }

            doc.Add(root);
            response.ContentType = "application/xml";
            using (MemoryStream ms = new MemoryStream())
            {
                // XDocument.ToString omits the XML declaration, and GetBytes adds no byte order
                // mark.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(doc.ToString());
                ms.Write(data, 0, data.Length);
                ms.Position = 0;
                ms.CopyTo(response.OutputStream);
                ms.Close();
            }


        }
    }
}
