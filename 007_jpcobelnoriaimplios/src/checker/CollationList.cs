/*
 * Holds an imported collation list and the outcome of checking devices against it. Result reads a
 * device's data once into bytes, finds the row whose normalized key equals the device's normalized
 * key value, records the device under that key with a byte snapshot, and reports each other column
 * as matched or not. KeyDevs, Checked, Dupe and Device then read those records, so they see only
 * devices that have already passed through Result. The whole object, records included, is stored
 * in binary form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.device;
using Util;

namespace jp.co.belnoria.impl.ios.checker
{
    /// <summary>A device recorded under a key of the list: its data file as it was when it was checked.</summary>
    [Serializable]
    public class DevInfo
    {
        private readonly byte[] _xml;

        public DevInfo(byte[] xml)
        {
            _xml = xml;
        }

        public Stream XML
        {
            // A fresh stream per call, positioned at the start, so each reader can consume and
            // dispose its own.
            get { return new MemoryStream(_xml); }
        }
    }

    /// <summary>
    /// The list devices are collated with: the first column is the key, the other columns are the
    /// items a device with that key must match. Each device checked is recorded under its key.
    /// </summary>
    [Serializable]
    public class CollationList : IChecker
    {
        private readonly string _source;
        private readonly string _name;
        private readonly string _keyname;
        /// <summary>
        /// Raw list key to its row: item name to the value expected.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _contents;
        /// <summary>
        /// Normalized key to device UUIDs, with each UUID listed once per key.
        /// </summary>
        private readonly Dictionary<string, List<string>> _keydevs = new Dictionary<string, List<string>>();
        /// <summary>
        /// UUID to the data snapshot from the latest check of that device.
        /// </summary>
        private readonly Dictionary<string, DevInfo> _devices = new Dictionary<string, DevInfo>();

        public CollationList(string source, string name, string keyname, Dictionary<string, Dictionary<string, string>> contents)
        {
            _source = source;
            _name = name;
            _keyname = keyname;
            _contents = contents;
        }

        public string Source { get { return _source; } }
        public string Name { get { return _name; } }
        public string Keyname { get { return _keyname; } }
        public Dictionary<string, Dictionary<string, string>> Contents { get { return _contents; } }
        public int Count { get { return _contents.Count; } }
        public int CheckedCount { get { return _contents.Keys.Count(Checked); } }
        public int DupeCount { get { return _contents.Keys.Count(Dupe); } }

        /// <summary>The uuids of the devices recorded under the key; null when there is none.</summary>
        public IEnumerable<string> KeyDevs(string key)
        {
            List<string> devs;
            // The key is normalized first, so "090-1111-0001" and "09011110001" find the same
            // record.
            return _keydevs.TryGetValue(ValueNomalization.Do(_keyname, key), out devs) ? devs : null;
        }

        public bool Checked(string key)
        {
            return KeyDevs(key) != null;
        }

        public bool Dupe(string key)
        {
            var devs = KeyDevs(key);
            return devs != null && devs.Count() > 1;
        }

        public DevInfo Device(string uuid)
        {
            DevInfo dev;
            return _devices.TryGetValue(uuid, out dev) ? dev : null;
        }

        Dictionary<string, object> IChecker.Result(IDeviceInfo device)
        {
            byte[] data;
            // Copied into memory because the data is parsed here and also kept in DevInfo.
            using (var stream = device.OpenStream())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            var xml = new XML(new MemoryStream(data));
            string key = ValueNomalization.Do(_keyname, xml.XPathEvalute(XPathNamer.GetXPath(_keyname)).ToString());
            // Both sides are compared after normalizing; a device with no matching row gets null
            // and is not recorded.
            var row = _contents.FirstOrDefault(n => ValueNomalization.Do(_keyname, n.Key) == key);
            if (row.Value == null)
            {
                return null;
            }
            if (!_keydevs.ContainsKey(key))
            {
                _keydevs.Add(key, new List<string>());
            }
            if (!_keydevs[key].Contains(device.UUID))
            {
                _keydevs[key].Add(device.UUID);
            }
            _devices[device.UUID] = new DevInfo(data);

            var result = new Dictionary<string, object>();
            foreach (var item in row.Value)
            {
                // The expected value fills any {0} in the XPath, so for EmailAddress the element
                // equal to the expected address is picked among several; XPaths without {0} come
                // out unchanged.
                string value = xml.XPathEvalute(string.Format(XPathNamer.GetXPath(item.Key), item.Value)).ToString();
                // "#" in the list accepts any value
                result.Add(item.Key, item.Value == "#" || ValueNomalization.Do(item.Key, value) == ValueNomalization.Do(item.Key, item.Value));
            }
            return result;
        }
    }
}
