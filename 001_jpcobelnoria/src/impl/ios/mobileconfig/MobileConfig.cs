/*
 * Loads a configuration profile file as an XPath document and exposes a few top-level payload
 * strings plus file-system details. The constructor parses the file and leaves the navigator on
 * the root dict, which every later lookup evaluates from.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace jp.co.belnoria.impl.ios.mobileconfig
{
    /// <summary>
    /// 構成プロファイル(.mobileconfig: XMLのプロパティリスト)。読めないファイルは例外になる。
    /// </summary>
    public class MobileConfig : IMobileConfig
    {
        private readonly XPathNavigator navi;
        private readonly FileInfo file;

        public MobileConfig(string path)
        {
            file = new FileInfo(path);
            // The DOCTYPE of a property list is ignored and no resolver is set, so no external DTD
            // is loaded.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(path, settings))
            {
                navi = new XPathDocument(reader).CreateNavigator();
            }
            if (!navi.MoveToChild("plist", "") || !navi.MoveToChild("dict", ""))
            {
                throw new FormatException("not a property list: " + path);
            }
        }

        // 最上位の dict のキーの値
        private string Payload(string key)
        {
            // Takes the first element after the matching key: for
            // <key>PayloadIdentifier</key><string>a.b</string> this gives "a.b", and a missing key
            // gives an empty string.
            return navi.Evaluate(string.Format("string(key[. = '{0}']/following-sibling::*[1])", key)).ToString();
        }

        public string DisplayName { get { return Payload("PayloadDisplayName"); } }
        public string Description { get { return Payload("PayloadDescription"); } }
        public string Organization { get { return Payload("PayloadOrganization"); } }
        public string Identifier { get { return Payload("PayloadIdentifier"); } }
        public string FileName { get { return file.Name; } }
        public DateTime Modified { get { return file.LastWriteTime; } }
        public DateTime Created { get { return file.CreationTime; } }
    }
}
