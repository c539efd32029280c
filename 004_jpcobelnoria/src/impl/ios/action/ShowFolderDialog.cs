/*
 * Runs FolderDialog.exe from the program directory, brings its main window to the front, and
 * blocks the request until the process exits. The choice comes back through a file named selected
 * in that directory, and its text is copied to the response as UTF-8. If the file is absent, the
 * body stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Text;
using System.Diagnostics;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

using Util;


namespace jp.co.belnoria.impl.ios.action
{
    [Module(Name = "ShowFolderDialog")]
    public class ShowFolderDialog : HttpAction
    {

        void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, HttpListenerResponse response)
        {
            string current = Application.GetProgramDirectory();
            string target = "FolderDialog.exe";

            ProcessStartInfo info = new ProcessStartInfo()
            {
                FileName = target ,
                WorkingDirectory = current
            };
            Process process=Process.Start(info);
            // Waiting for input idle gives the process time to create its main window, so
            // MainWindowHandle is set before SetTop uses it.
            process.WaitForInputIdle();

            Util.Win32.SetTop(process.MainWindowHandle);
            process.WaitForExit();
            process.Close();

            string selectedFile = Path.Combine(current, "selected");
            if (File.Exists(selectedFile))
            {
                string selected = File.ReadAllText(selectedFile);

                MemoryStream buffer = new MemoryStream();
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(selected);
                buffer.Write(bytes, 0, bytes.Length);
                buffer.Position = 0;
                buffer.CopyTo(response.OutputStream);
                buffer.Close();
            }
        }
    }
}
