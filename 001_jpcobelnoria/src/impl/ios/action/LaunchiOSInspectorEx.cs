/*
 * Starts or stops one external inspector process, keeping its handle in static state shared by
 * every instance of this action. A non-empty stop parameter asks the running process to end
 * through its standard input, and force-kills it after ten seconds. Any other request kills
 * existing copies and starts a fresh one with the optional args parameter. Both paths hold the
 * same write lock, so a start and a stop never interleave.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
    /// <summary>
    /// 外部プロセスを起動する action です
    /// </summary>
    [Module(Name = "LaunchiOSInspectorEx")]
    public class LaunchiOSInspectorEx : HttpAction
    {
        /// <summary>
        /// This field belongs to each instance and switches to the 32-bit name when iTunes is not
        /// 64-bit. Kill targets whatever name it holds at call time.
        /// </summary>
        private string exeName = "iOSInspector64.exe";
        private static Process _p;
        private static ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        void HttpAction.Proceed(RequestParser request, IPrincipal user, System.Net.HttpListenerResponse response)
        {
            String stop = request.GetParameter("stop");
            if (!string.IsNullOrEmpty(stop))
            {
                try
                {
                    locker.EnterWriteLock();

                    if (_p != null && !_p.HasExited)
                    {
                        // Writing to the child's standard input works only because the start path
                        // set RedirectStandardInput. If the process has not exited within 10000
                        // ms, Kill runs.
                        _p.StandardInput.Write("aaa");
                        _p.StandardInput.Close();
                        if (!_p.WaitForExit(10000))
                        {
                            Kill();
                        }
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
            else
            {
                String par = request.GetParameter("args");

                string dir = Util.Application.GetProgramDirectory();

                //iTunes32bit版が存在する場合、起動するexeを変更する
                if (!Util.Application.iTunesIs64())
                {
                    exeName = "iOSInspector.exe";
                }

                try
                {
                    locker.EnterWriteLock();

                    // Kill ends copies by image name, including ones this action did not launch.
                    Kill();

                    ProcessStartInfo info = new ProcessStartInfo();
                    if (!string.IsNullOrEmpty(par))
                    {
                        info.Arguments = par;
                    }
                    info.FileName = exeName;
                    info.WorkingDirectory = dir;
                    info.UseShellExecute = false;
                    info.CreateNoWindow = true;
                    info.RedirectStandardInput = true;
                    _p = Process.Start(info);
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        public void Kill()
        {
            ProcessStartInfo info = new ProcessStartInfo();

            info.FileName = "taskkill.exe";
            info.CreateNoWindow = true;
            info.UseShellExecute = false;

            // /T also ends child processes and /F forces termination. Only this first taskkill is
            // waited on, for up to 10 seconds, and Close releases the handles without stopping
            // anything.
            info.Arguments = string.Format("/IM {0} /T /F", exeName);
            Process taskkill = Process.Start(info);

            info.Arguments = "/IM AppleMobileBackup.exe /T /F";
            Process AppleMobileBackup = Process.Start(info);

            taskkill.WaitForExit(10000);
            taskkill.Close();
            AppleMobileBackup.Close();
        }
    }
}
