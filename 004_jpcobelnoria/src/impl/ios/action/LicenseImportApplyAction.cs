/*
 * Applies a pending license by copying LicenseReader.PrevFile over .\conf\license.lic, then
 * deleting the pending file and initialising a new LicenseReader. The result is reported only
 * through the response content type: the complete type after a successful copy, the error type if
 * the copy threw.
 */
using System.Security.Principal;
using System.IO;
using System.Net;
using System.Xml.Serialization;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.impl.ios.license;

namespace jp.co.belnoria.impl.ios.action
{
    [Module(Name = "LicenseImportApply")]
    public class LicenseImportApplyAction : HttpAction
    {
        void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, HttpListenerResponse response)
        {
            bool isSuccess=false;
            try
            {
                System.IO.File.Copy(LicenseReader.PrevFile, @".\conf\license.lic", true);
                isSuccess = true;
            }
            catch { }

            if (isSuccess)
            {
                try
                {
                    // A failed delete is ignored and still counts as success, because the copy has
                    // already happened.
                    System.IO.File.Delete(LicenseReader.PrevFile);
                }
                catch { }
                LicenseReader reader = new LicenseReader();
                reader.Initialize();
                response.ContentType = "application/x-license-import-complete";                
            }
            else
            {
                response.ContentType = "application/x-inspector-import-error";
            }
        }
    }
}
