/*
 * File-system helpers: a file listing that tolerates a missing folder, a tmp path under the
 * program folder, and a recursive folder copy that overwrites existing files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Util
{
    public static class FileUtil
    {
        /// <summary>The files of dir that match pattern; none when dir does not exist.</summary>
        public static IEnumerable<FileInfo> GetFiles(string dir, string pattern, bool recursive = false)
        {
            var info = new DirectoryInfo(dir);
            if (!info.Exists)
            {
                // Callers can enumerate without checking first; a missing dir yields no files
                // instead of a DirectoryNotFoundException.
                return Enumerable.Empty<FileInfo>();
            }
            return info.GetFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public static string GetTempPath()
        {
            // Only builds the path; the folder is not created here.
            return Path.Combine(Application.GetProgramDirectory(), "tmp");
        }

        /// <summary>Copies src with its subfolders into dst; a missing src copies nothing.</summary>
        public static void CopyDirectory(string src, string dst)
        {
            if (!Directory.Exists(src))
            {
                return;
            }
            Directory.CreateDirectory(dst);
            foreach (var file in Directory.GetFiles(src))
            {
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(src))
            {
                // Recursion mirrors the tree: src\a\b.txt lands at dst\a\b.txt, with each level
                // created by the CreateDirectory call above.
                CopyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)));
            }
        }
    }
}
