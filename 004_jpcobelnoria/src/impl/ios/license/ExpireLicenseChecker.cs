/*
 * License checker registered as Expiration. Initialize must load its LicenseReader before Check,
 * which returns CheckExpire's result and ignores the type argument.
 */
namespace jp.co.belnoria.impl.ios.license
{
  using System;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.license;
  
  [ModuleAttribute(Name="Expiration")]
  public class ExpireLicenseChecker : LicenseChecker
  {
    LicenseReader _lic = new LicenseReader();
    
    void LicenseChecker.Initialize()
    {
      _lic.Initialize();
    }
    
    bool LicenseChecker.Check(System.Type t)
    {
      // ライセンスファイルを読む
      bool result = _lic.CheckExpire();
      // Both branches give back the CheckExpire value unchanged.
      if((result == true)) {
        return result;
      }else{
        result = false;
      }

      return result;
    }
    
    bool LicenseChecker.CheckOption(string t)
    {
      throw new System.NotSupportedException();
    }
  }
}
