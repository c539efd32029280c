/*
 * License checker registered as NumberOfDevices. After Initialize loads its own LicenseReader,
 * Check returns CheckNumberOfDevices and ignores the type argument, and CheckOption is not
 * supported.
 */
namespace jp.co.belnoria.impl.ios.license
{
  using System;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.license;
  
  [ModuleAttribute(Name="NumberOfDevices")]
  public class NumberOfDevicesLicenseChecker : LicenseChecker
  {
    LicenseReader _lic = new LicenseReader();
    
    void LicenseChecker.Initialize()
    {
      _lic.Initialize();
    }
    
    bool LicenseChecker.Check(System.Type t)
    {
      bool result = _lic.CheckNumberOfDevices();
      return result;
    }
    
    bool LicenseChecker.CheckOption(string t)
    {
      throw new System.NotSupportedException();
    }
  }
}
