/*
 * Renders the HTML detail view comparing one device with the list entry for a selected key. It
 * reads SelectedDevice and SelectedKey, refreshes devices, and takes the checker's current list
 * without calling Load. For a found key, each field gets a table row with the device value, a
 * green or red ball image from the checker's result, and the expected value. For an unknown key, a
 * red row marks it missing and each field gets a gray-ball row. The rows and the HTML-encoded
 * device and key fill the page template.
 */
using System;
using System.IO;
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using System.Text;
using jp.co.belnoria.impl.ios.checker;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.device;
using System.Collections.Generic;
using Util;
using System.Linq;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "CollationDetail")]
    public class CollationDetail : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            RequestParser request = (RequestParser)obj;
            var device = request.GetParameter("SelectedDevice");
            string keyvalue = request.GetParameter("SelectedKey");

            var deviceManagerFactory = DeviceManagerFactory.newFactory();
            var deviceManager = deviceManagerFactory.newManager();
            deviceManager.UpdateAll(false);

            IDeviceInfo di = deviceManager.Get(device);

            var managerFactory = CheckerManagerFactory.newFactory();
            var checkerManager = managerFactory.newChecker(); 

            CollationList collation = (CollationList)checkerManager.Current;
            Dictionary<string, object> item = checkerManager.Current.Result(di);

            StringBuilder rowtemplate = new StringBuilder();
            string trformat = File.ReadAllText(@".\htdocs\helper\trCollationDetail.html");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            // List keys are normalized before comparison, but SelectedKey is used as received, so
            // it must already be normalized.
            string key = collation.Contents.Keys.FirstOrDefault(n => ValueNomalization.Do(collation.Keyname, n) == keyvalue);
            if (string.IsNullOrEmpty(key) == false) {
                dic = collation.Contents[key];
                if (item != null)
                {
                    var xml = new XML(di.OpenStream());
                    string xpath;
                    xpath = XPathNamer.GetXPath(collation.Keyname);
                    var version = xml.XPathEvalute(xpath).ToString();
                    // The primary key row is always green, because this branch means the key
                    // matched.
                    rowtemplate.AppendFormat(trformat, collation.Keyname, version, ball(true), WebUtility.HtmlEncode(keyvalue));

                    foreach (var check in dic)
                    {
                        if (item.TryGetValue(check.Key, out var value) == false)
                        {
                            // A field missing from the result is shown with the red ball.
                            value = false;
                        }
                        xpath = XPathNamer.GetXPath(check.Key);
                        // The field XPath's {0} receives the expected list value.
                        xpath = string.Format(xpath, check.Value);
                        version = xml.XPathEvalute(xpath).ToString();
                        rowtemplate.AppendFormat(trformat, check.Key, version, ball((Boolean)value), check.Value);
                    }
                }
            }
            else
            {
                // First() requires the list to hold at least one entry; that entry only supplies
                // the field names.
                var AppendEmpty = collation.Contents.First();
                dic = AppendEmpty.Value;
                var xml = new XML(di.OpenStream());
                string xpath;
                xpath = XPathNamer.GetXPath(collation.Keyname);
                var version = xml.XPathEvalute(xpath).ToString();
                rowtemplate.AppendFormat(trformat, collation.Keyname, version, @"images/ball_red.png", "このプライマリーキーはリストに存在しません。");

                foreach (var check in dic)
                {
                    xpath = XPathNamer.GetXPath(check.Key);
                    version = xml.XPathEvalute(xpath).ToString();
                    rowtemplate.AppendFormat(trformat, check.Key, version, @"images/ball_gray.gif", "");
                }
            }
            string template = File.ReadAllText(@".\htdocs\helper\CollationDetail.html");
            // The template slots are the rows, the device and the key.
            return string.Format(template, rowtemplate.ToString(), WebUtility.HtmlEncode(device), WebUtility.HtmlEncode(keyvalue));
        }


        private String ball(string a, string b)
        {
            return ball(a == b);
        }

        private String ball(bool equal)
        {
            // Returns image paths: green for a match, red otherwise.
            return (equal) ? @"images/ball_green.png" : @"images/ball_red.png";
        }
    }
}
