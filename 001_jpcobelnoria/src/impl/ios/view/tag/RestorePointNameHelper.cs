/*
 * Returns the HTML-encoded name of the restore point whose ID is in the RestorePointID request
 * parameter. The argument must be a RequestParser or the cast throws, and Select must run before
 * Current is read.
 */
using System.Linq;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.view.tag
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="RestorePointName")]
  public class RestorePointNameHelper : ITagHelper
  {
    #region ITagHelper__纯

    object ITagHelper.Process(object obj) {

      var req = (RequestParser)obj;

      var str1 = req.GetParameter ("RestorePointID");

      var fac = BackupDataManagerFactory.newFactory("RestorePoint");
      var man = fac.newManager();
      man.Select (str1);
      return System.Web.HttpUtility.HtmlEncode(man.Current.Name);
    }

    #endregion
  }
}
