/*
 * Applies a staged Apple ID import by copying conf\new_appleid.csv over conf\appleid.csv and
 * writing a UTF-8 copy alongside it.
 */
using System.IO;
using System.Text;
using System.Net;
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.action
{
    /// <summary>
    /// ユーザー情報を適用
    /// </summary>
    [Module(Name = "AppleIDImportApply")]
    public class AppleIDImportApply : HttpAction
    {

        /// <summary>
        /// ユーザー情報を適用
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="user">ユーザー基本情報</param>
        /// <param name="response">レスポンス</param>
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            // Overwrites any existing appleid.csv, and throws when no import has been staged.
            File.Copy(@".\conf\new_appleid.csv", @".\conf\appleid.csv", true);
            // AppleIDManager.Save writes the staged file as Shift_JIS, so it is decoded that way
            // before being re-encoded.
            string sjis = File.ReadAllText(@".\conf\appleid.csv", Encoding.GetEncoding("Shift_JIS"));
            File.WriteAllText(@".\conf\appleid_utf8.csv", sjis, Encoding.UTF8);

            response.ContentType = "application/x-appleid-import-complete";
        }
    }
}
