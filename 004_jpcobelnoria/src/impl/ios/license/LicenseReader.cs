using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Util;

namespace jp.co.belnoria.impl.ios.license
{
    /// <summary>
    /// Reads conf\license.lic (the XML of License) and keeps the devices that were used under it
    /// in conf\devices.dat.
    /// </summary>
    public class LicenseReader
    {
        private const string LicenseFile = @".\conf\license.lic";
        private const string DevicesFile = @".\conf\devices.dat";
        private static License _license;

        /// <summary>license.lic in the program folder: a licence the user placed there to import.</summary>
        public static string PrevFile
        {
            get { return Path.Combine(Application.GetProgramDirectory(), "license.lic"); }
        }

        public void Initialize()
        {
            _license = Read(LicenseFile);
        }

        public static void Clear()
        {
            _license = null;
        }

        /// <summary>The licence in path; null when there is none or it cannot be read.</summary>
        public static License Read(string path)
        {
            try
            {
                return Serializer<License>.Deserialize(path);
            }
            catch
            {
                return null;
            }
        }

        public bool CheckExpire()
        {
            return _license != null && DateTime.Now <= _license.Expiration;
        }

        public bool CheckNumberOfDevices()
        {
            return _license != null && (_license.NumberOfDevices == 0 || _license.NumberOfDevices >= Consumed().Count);
        }

        public IEnumerable<string> Options
        {
            get { return _license == null || _license.Options == null ? null : _license.Options.Select(n => n.Value); }
        }

        /// <summary>Records each device (uuid, IMEI, date) whose uuid is not yet recorded.</summary>
        public void Consume(Tuple<string, string, DateTime>[] devices)
        {
            var consumed = Consumed();
            var added = devices.Where(d => !consumed.Any(n => n.Item1 == d.Item1)).GroupBy(d => d.Item1).Select(g => g.First()).ToList();
            if (added.Count > 0)
            {
                consumed.AddRange(added);
                Serializer<List<Tuple<string, string, DateTime>>>.SerializeBin(consumed, DevicesFile);
            }
        }

        private static List<Tuple<string, string, DateTime>> Consumed()
        {
            return File.Exists(DevicesFile)
                ? Serializer<List<Tuple<string, string, DateTime>>>.DeserializeBin(DevicesFile)
                : new List<Tuple<string, string, DateTime>>();
        }
    }
}
