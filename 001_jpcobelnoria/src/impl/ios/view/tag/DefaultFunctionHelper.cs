/*
 * Renders the default-function choice fragment from htdocs\helper\DefaultFunction.html, but only
 * when both the Deploy and Restore license options are held. If either is missing, it returns an
 * empty string.
 */
using System.IO;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws.license;
using jp.co.belnoria.impl.ios.license;

namespace jp.co.belnoria.impl.ios.view.tag
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="DefaultFunction")]
  public class DefaultFunctionHelper : ITagHelper
  {
    #region ITagHelper__纯

    object ITagHelper.Process(object obj) {
      var res = "";

      var lcsf = LicenseCheckerFactory.newFactory ("Default");
      var lcs = lcsf.CreateChecker ("Option");
      lcs.Initialize ();

      var purchaseDeploy = lcs.CheckOption ("Deploy");
      var purchaseRestore = lcs.CheckOption ("Restore");

      //復元はライセンス購入でしかできないので
      if (!purchaseRestore || !purchaseDeploy) {
        //どちらかライセンスがなければ何も出力しない
        return res; 
      }

      //htmlファイルを取得

      var filepath = @".\htdocs\helper\DefaultFunction.html";
      var filestr = File.ReadAllText(filepath);

      // Config/Default in conf\config.ini picks the pre-checked choice, compared ignoring case.
      // "restore" fills {0} with checked and {1} with an empty string, "Deploy" does the reverse,
      // and any other or missing value checks neither.
      var DefaultType = Util.Ini.Read ("Config", "Default", @".\conf\config.ini");
      res = string.Format (filestr
                           , string.Compare (DefaultType, "Restore", true) == 0 ? "checked" : ""
                           , string.Compare (DefaultType, "Deploy", true) == 0 ? "checked" : "");

      return res;
    }

    #endregion
  }
}
