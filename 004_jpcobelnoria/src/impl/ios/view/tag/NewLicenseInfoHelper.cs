/*
 * Describes the pending license file in the newLicense template: {0} gets LicenseReader.PrevFile,
 * {1} its expiry date and {2} its device count. An expiry year of 9999 and a device count of 0 are
 * each shown as fixed text instead of the value.
 */
using System.Security.Principal;
using System.IO;

using jp.co.belnoria.ws;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.account;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "NewLicenseInfo")]
    public class NewLicenseInfoHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            string templete=File.ReadAllText(@".\htdocs\helper\newLicense.html");

            License lic=LicenseReader.Read(LicenseReader.PrevFile);

            return string.Format(templete,
                                 LicenseReader.PrevFile,
                                 lic.Expiration.Year == 9999 ?
                                        "無期限" :
                                        lic.Expiration.Date.ToString("D"),
                                 lic.NumberOfDevices == 0 ?
                                        "無制限" :
                                        lic.NumberOfDevices.ToString());
        }
    }
}
