using System.Collections.Generic;

namespace jp.co.belnoria.impl.ios.checker
{
    /// <summary>
    /// Where each list item stands in a device's data file (root Root). A {0} in the XPath takes
    /// the value the list expects, for items a device may hold several of.
    /// </summary>
    public static class XPathNamer
    {
        private static Dictionary<string, string> xpaths;

        public static void Init()
        {
            xpaths = new Dictionary<string, string>
            {
                { "Serial", "string(/Root/SerialNumber)" },
                { "Name", "string(/Root/DeviceName)" },
                { "Tel", "string(/Root/PhoneNumber)" },
                { "IMEI", "string(/Root/IMEI)" },
                { "AppleID", "string(/Root/AppleID)" },
                { "ProductVersion", "string(/Root/ProductVersion)" },
                { "EmailAddress", "string(/Root/EmailAddress[. = '{0}'])" },
                { "NetworkConfigMethod", "string(/Root/NetworkConfigMethod)" },
                { "HTTPproxy", "string(/Root/HTTPproxy)" },
                { "IP", "string(/Root/IP)" },
                { "Subnet", "string(/Root/Subnet)" },
                { "Router", "string(/Root/Router)" },
                { "DNS", "string(/Root/DNS)" },
            };
        }

        /// <summary>The XPath of the item; null for an item that is not known.</summary>
        public static string GetXPath(string name)
        {
            if (xpaths == null)
            {
                Init();
            }
            string xpath;
            return name != null && xpaths.TryGetValue(name, out xpath) ? xpath : null;
        }
    }
}
