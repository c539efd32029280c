/*
 * Answers license checks from a LicenseReader, which Initialize must load first. Type checks
 * always fail, and an option check passes when the license lists the option name, ignoring case.
 */
using System;
using System.Linq;
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;

namespace jp.co.belnoria.impl.ios.license
{
    [Module(Name = "Option")]
    public class OptionLicenseChecker : LicenseChecker
    {
        LicenseReader _lic = new LicenseReader();

        void LicenseChecker.Initialize()
        {
            _lic.Initialize();
        }

        bool LicenseChecker.Check(Type t)
        {
            return false;
        }

        bool LicenseChecker.CheckOption(string t)
        {
            if (_lic.Options == null)
                return false;
            string tmp = _lic.Options.FirstOrDefault(
                                            (n) => 
                                                {
                                                    return (string.Compare(n, t,true) == 0);
                                                }
                                            );
            // An option stored as an empty string counts as not found, because the match is tested
            // with IsNullOrEmpty; a license with no options fails too.
            if (string.IsNullOrEmpty(tmp))
                return false;
            return true;
        }
    }
}
