/*
 * Keeps one XML file per device, named by its uuid, in a "devicedata" folder next to the entry
 * assembly, and removes per-uuid temp folders under "tmp". Writes and saves parse the input as XML
 * before saving it, so content that does not parse is never stored. Reads hand back an open
 * stream, or null when the file is missing. The SHA-1 helpers give dashed uppercase hex for file
 * and stream contents and undashed lowercase hex for names.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;

namespace jp.co.belnoria.impl.ios.device {
    public class DeviceIO {
        private static readonly String Location;
        private static readonly String DeviceData;
        /// <summary>
        /// Both base paths are resolved once here, and every path this class builds derives from
        /// them.
        /// </summary>
        static DeviceIO() {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            var path = Path.GetDirectoryName(assembly.Location);
            Location = path;
            DeviceData = Path.Combine(path, "devicedata");
        }
        public static string DeviceDataFolder {
            get {
                return DeviceData;
            }
        }
        private static String GetFilePath(String uuid) {
            // For example, uuid "abc" maps to <assembly dir>/devicedata/abc.xml.
            return Path.Combine(DeviceData, uuid + ".xml");
        }
        private static String GetTmpPath(String uuid) {
            return Path.Combine(Location, "tmp", uuid);
        }

        public static void Write(String uuid, Stream content) {
            var xml = new XmlDocument();
            // A parse failure throws to the caller here, unlike Save, which returns false.
            xml.Load(content);
            Write(uuid, xml);
        }
        public static void Write(String uuid, XmlDocument xml) {
            var filename = GetFilePath(uuid);
            xml.Save(filename);
        }
        public static Stream Read(String uuid) {
            var filename = GetFilePath(uuid);
            return ReadFile(filename);
        }
        public static Stream ReadFile(String filename) {
            if (File.Exists(filename)) {
                // The caller owns the returned stream and must dispose it; FileShare.Read still
                // lets other readers open the file.
                var destStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                return destStream;
            }
            return null;
        }
        public static bool Save(String src, String uuid) {
            try {
                var filename = GetFilePath(uuid);
                var xml = new XmlDocument();
                xml.Load(src);
                xml.Save(filename);
                return true;
            } catch {
                return false;
            }
        }
        public static void SaveTo(String src, String filename) {
            var xml = new XmlDocument();
            xml.Load(src);
            xml.Save(filename);
        }
        public static string Hash(String uuid) {
            var filename = GetFilePath(uuid);
            return FileHash(filename);
        }
        public static string FileHash(String filename) {
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                return StreamHash(fs);
            }
        }
        public static string StreamHash(Stream s) {
            byte[] hash = SHA1.Create().ComputeHash(s);
            // BitConverter yields uppercase pairs joined by dashes, such as "0A-1B-…", 59
            // characters for SHA-1.
            return BitConverter.ToString(hash);
        }
        public static void Delete(String uuid) {
            var filename = GetFilePath(uuid);
            if (File.Exists(filename)) {
                File.Delete(filename);
            }
        }
        public static void DeleteTmp(String uuid) {
            var filename = GetTmpPath(uuid);
            if (Directory.Exists(filename)) {
                // Recursive, so the whole temp tree for the uuid goes.
                Directory.Delete(filename, true);
            }
        }
        /// <summary>
        /// webappのfileId取得
        /// </summary>
        /// <returns>fileId</returns>
        /// <param name="id">path</param>
        public static string GetWebClip(string id) {
            // For example, "com.apple.webapp-xyz" becomes
            // "HomeDomain-Library/WebClips/xyz.webclip/Info.plist" before hashing.
            var relativePath = string.Format ("HomeDomain-Library/WebClips/{0}.webclip/Info.plist", id.Replace("com.apple.webapp-", ""));
            byte[] b = Encoding.GetEncoding("sjis").GetBytes(relativePath);
            var hash = SHA1.Create().ComputeHash (b);
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
        public static String GetFilename(string name) {
            byte[] b = Encoding.GetEncoding("sjis").GetBytes(name);
            var hash = SHA1.Create().ComputeHash(b);
            // Dashes are removed and letters lowercased, giving 40 hex characters.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
