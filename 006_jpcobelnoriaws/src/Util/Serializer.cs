/*
 * Generic file persistence for a reference type in three formats; each writer opens with
 * FileMode.Create, replacing any existing file, and each reader opens with shared read access.
 * Only the data-contract reader turns a missing file or folder into null; the XML and binary
 * readers let the FileNotFoundException escape. A file must be read back with the same format and
 * T it was written with.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Util
{
    /// <summary>Saves and loads T as XML (XmlSerializer), as a data contract (…2) or in binary (…Bin).</summary>
    public static class Serializer<T> where T : class
    {
        public static void Serialize(T obj, string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        public static T Deserialize(string path)
        {
            // FileShare.Read lets other readers open the file at the same time.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static void Serialize2(T obj, string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                new DataContractSerializer(typeof(T)).WriteObject(fs, obj);
            }
        }

        /// <summary>null when there is no file.</summary>
        public static T Deserialize2(string path)
        {
            // opened, not looked up with File.Exists, which under Mono does not map a Windows path such as "dir\file"
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(fs);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                // Other failures, such as malformed content, still propagate.
                return null;
            }
        }

        public static void SerializeBin(T obj, string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                // The binary form records the object graph with its private fields, which needs T
                // and its members to be marked [Serializable].
                new BinaryFormatter().Serialize(fs, obj);
            }
        }

        public static T DeserializeBin(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A file written for another type fails at this cast with an InvalidCastException.
                return (T)new BinaryFormatter().Deserialize(fs);
            }
        }
    }
}
