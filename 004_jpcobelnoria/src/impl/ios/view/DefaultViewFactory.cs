/*
 * Creates views by module name. For "html" it first runs the Expiration check and then the
 * NumberOfDevices check, and if either fails it returns the NoLicense view with its ErrorPage set.
 */
namespace jp.co.belnoria.impl.ios.view
{
  using System;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.view;
  using jp.co.belnoria.ws.license;
  
  
  [ModuleAttribute(Name="Default")]
  public class DefaultViewFactory : ViewFactory
  {
    public override HttpView CreateView(string name)
    {
      int errorpage = 0;
      String vname = name;
      if((vname == "html")) {
        // ライセンス期限のチェック
        var licFactory = LicenseCheckerFactory.newFactory("Default");
        var checker = licFactory.CreateChecker("Expiration");
        checker.Initialize();

        // The device count is checked only when expiry passes, so an expired license always
        // reports errorpage 1.
        bool check = checker.Check(null);

        if (check == false)
        {
          vname = "NoLicense";
          errorpage = 1;
        }
        else
        {
          // ライセンスの接続台数
          checker = licFactory.CreateChecker("NumberOfDevices");
          checker.Initialize();

          check = checker.Check(null);
          if (check == false)
          {
            vname = "NoLicense";
            errorpage = 2;
          }
        }
      } // endif

      // errorpage 1 means the expiry check failed and 2 means the device check failed. The plugin
      // is cast to NoLicenseView to set which message page it shows.
      HttpView v = PluginManager<HttpView>.GetInstance(vname);

      // エラーページの設定
      if(errorpage == 1){
        (v as NoLicenseView).ErrorPage = "license-msg1";
      }else if(errorpage == 2){
        (v as NoLicenseView).ErrorPage = "license-msg2";
      }

      return v;
    }
  }
}
