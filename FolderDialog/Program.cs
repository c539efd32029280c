using System;
using System.IO;
using System.Windows.Forms;

namespace FolderDialog
{
    /// <summary>
    /// Shows a folder chooser and writes the chosen folder to "selected" beside this program;
    /// a stale "selected" is removed first, so nothing is there when the user cancels.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string selected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selected");
            if (File.Exists(selected))
            {
                File.Delete(selected);
            }
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(selected, dialog.SelectedPath);
                }
            }
        }
    }
}
