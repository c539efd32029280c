/*
 * Enables or disables every USB device whose hardware ID matches USB\VID_05AC* by running devcon
 * from the program directory. The request waits until the tool exits.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
	[ModuleAttribute(Name="EnableDevice")]
	public class EnableDevice : HttpAction
	{
		//　デバイス（USB）の制御
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			//　有効
			Boolean enable = true;
			// 無効
			String disable = request.GetParameter("disable");
			// Any non-empty disable value, including "false" or "0", switches to disabling.
			if (!String.IsNullOrEmpty(disable)) {
				enable= false;
			}

			// ディレクトリの取得
			string dir = Util.Application.GetProgramDirectory();
			if (!String.IsNullOrEmpty(dir)) {
				string path = @"x86\devcon.exe";
				// The operating system's bitness, not the process's, picks the build, so a 32-bit
				// process on 64-bit Windows still runs x64\devcon.exe.
				if (Environment.Is64BitOperatingSystem) {
					path = @"x64\devcon.exe";
				}
				// 実行ファイルのパス
				string exe = System.IO.Path.Combine(dir, path);
				// プロセス情報
				ProcessStartInfo processInfo = new ProcessStartInfo();
				if (enable) {
					// 有効
					processInfo.Arguments = "enable =USB USB\\VID_05AC*";
				}
				else {
					// 無効
					processInfo.Arguments = "disable =USB USB\\VID_05AC*";
				}
				processInfo.FileName = exe;
				processInfo.WorkingDirectory = dir;
				processInfo.UseShellExecute = false;
				//コンソール・ウィンドウを開かない
				processInfo.CreateNoWindow = true;
				//標準入力をリダイレクトする
				processInfo.RedirectStandardInput = true;
				//プロセス（実行ファイル）を実行
				Process p = Process.Start(processInfo);
				// The request thread blocks until devcon exits. Its exit code is not read.
				p.WaitForExit();
				p.Close();
			}
		}
	}
}
