/*
 * Handles an upload check for an Apple ID CSV. It reads the filepath parameter and has
 * AppleIDManager parse and validate the file. On success it stages the parsed table as
 * conf\new_appleid.csv for a later apply step. The outcome reaches the client only through the
 * response content type, plus row and column headers for validation failures.
 */
using System.IO;
using System.Net;
using System.Linq;
using System.Security.Principal;
using System.Collections.Generic;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.action
{
    /// <summary>
    /// ユーザー情報を追加
    /// </summary>
    [Module(Name = "AppleIDImport")]
    public class AppleIDImport : HttpAction
    {
        /// <summary>
        /// ユーザー情報を追加
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="user">ユーザー基本情報</param>
        /// <param name="response">レスポンス</param>
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            IEnumerable<KeyValuePair<string, string>> pars = request.Parameter;
            // First throws if the request has no filepath parameter at all. An empty value instead
            // ends the request with no content type set.
            string path = pars.First(n => n.Key == "filepath").Value;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!File.Exists(path))
            {
                response.ContentType = "application/x-appleid-import-error-notfound";
                return;
            }

            AppleIDManager am = new AppleIDManager();
            // Load returns false on any validation failure and records the reason in _err. Save
            // writes nothing when the CSV has only a header, yet the complete type is still sent.
            if (am.Load(path))
            {
                //ここまで来たら一旦、new_appleidで保存
                am.Save(@".\conf\new_appleid.csv");

                //終了を通知して、アクションを終了
                response.ContentType = "application/x-appleid-import-complete";
                return;
            }

            //エラー情報の付加
            response.Headers.Add("ErrorRow", am._errRow.ToString());
            response.Headers.Add("ErrorColumn", am._errColumn.ToString());

            // Each listed CSVERROR maps to its own content type. Any other code falls back to the
            // generic load error type.
            switch (am._err)
            {
                case CSVERROR.NO_FILE:
                    response.ContentType = "application/x-appleid-import-error-notfound";
                    break;

                case CSVERROR.NO_HEADER:
                    response.ContentType = "application/x-appleid-import-error-noheader";
                    break;

                case CSVERROR.DUPLICATE_HEADER:
                    response.ContentType = "application/x-appleid-import-error-duplicateheader";
                    break;

                case CSVERROR.NOT_EQUAL_COLUMNNUM:
                    response.ContentType = "application/x-appleid-import-error-count";
                    break;

                case CSVERROR.NO_APPLEID_COLUMN:
                    response.ContentType = "application/x-appleid-import-error-noappleids";
                    break;
                
                case CSVERROR.NO_PASSWORD_COLUMN:
                    response.ContentType = "application/x-appleid-import-error-nopasswords";
                    break;

                case CSVERROR.EMPTY_APPLEID:
                    response.ContentType = "application/x-appleid-import-error-emptyappleid";
                    break;
                
                case CSVERROR.EMPTY_PASSWORD:
                    response.ContentType = "application/x-appleid-import-error-emptypassword";
                    break;

                case CSVERROR.INVALID_APPLEID:
                    response.ContentType = "application/x-appleid-import-error-invalidappleid";
                    break;

                default:
                    response.ContentType = "application/x-appleid-import-error-load";
                    break;
            }
        }
    }
}
