/*
 * Finds the folder of the file this assembly was loaded from, and reports whether one key exists
 * under HKLM in the 64-bit registry view; any exception while opening it is read as false.
 */
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Util
{
    public static class Application
    {
        public static string GetProgramDirectory()
        {
            return Path.GetDirectoryName(typeof(Application).Assembly.Location);
        }

        /// <summary>True when the 64-bit iTunes is installed (its key in the 64-bit registry view).</summary>
        public static bool iTunesIs64()
        {
            try
            {
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = root.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\iTunes"))
                {
                    // A missing subkey gives null, not an exception.
                    return key != null;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
