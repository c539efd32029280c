/*
 * Reads one value from an INI file by scanning its lines in order; section and key names compare
 * case-insensitively, and the first matching key in a matching section wins.
 */
using System;
using System.IO;

namespace Util
{
    public static class Ini
    {
        /// <summary>The value of key in [section] of the ini file; "" when the file, section or key is missing.</summary>
        public static string Read(string section, string key, string path)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            bool inSection = false;
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Each header line sets or clears inSection, so a later section with another
                    // name ends the search there.
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    // Splits at the first '=', so a value may itself contain '=': "Url=a=b" gives
                    // "a=b".
                    int eq = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
