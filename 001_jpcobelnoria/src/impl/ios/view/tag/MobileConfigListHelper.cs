/*
 * Renders the profile table for the current MobileConfigSet from the MobileConfigListTable and
 * MobileConfigListLine templates. A non-empty string argument switches to the filtered view,
 * passing the hiding style attribute into the table and every row; null or empty shows everything.
 * With no current set, the table is rendered without rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.restore;
using System.IO;
using jp.co.belnoria.ws.license;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.impl.ios.mobileconfig;

namespace jp.co.belnoria.impl.ios.view.tag
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="MobileConfigList")]
  public class MobileConfigListHelper : ITagHelper
  {
    #region ITagHelper__纯

    object ITagHelper.Process(object obj) {

      var isalllist = true;
      var str1 = obj as string;
      if (!string.IsNullOrEmpty (str1)) {
        isalllist = false;
      }
      const string attr = "style=\"display:none;\"";

      var fac = BackupDataManagerFactory.newFactory("MobileConfigSet");
      var man = fac.newManager();
      if (man.Current == null) {
        return string.Format(File.ReadAllText(@".\htdocs\helper\MobileConfigListTable.html"), "", isalllist ? "" : attr);
      }
      IMobileConfigManager mcm = new DefaultMobileConfigManager();
      mcm.Set(man.Current.UUID);

      var filepath = @".\htdocs\helper\MobileConfigListTable.html";
      var filestr = File.ReadAllText(filepath);

      filepath = @".\htdocs\helper\MobileConfigListLine.html";
      var linestr = File.ReadAllText(filepath);

      var counter = 0;
      var buff = new StringBuilder();
      // Rows run oldest-modified first. The line template gets ten values, {0} to {9}: display
      // name, description, organization, both dates formatted for display, file name, both dates
      // in default form, identifier and the style attribute.
      foreach (var item in mcm.List().OrderBy(n=>n.Modified)) {
        buff.AppendFormat (linestr
                           , item.DisplayName
                           , item.Description
                           , item.Organization
                           , item.Created.ToString ("yyyy年M月d日 H時m分")
                           , item.Modified.ToString ("yyyy年M月d日 H時m分")
                           , item.FileName
                           , item.Created.ToString()
          , item.Modified.ToString()
          , item.Identifier
                           , isalllist ? "" : attr);
        ++counter;
      }


      var buff2 = string.Format(filestr
        , buff.ToString()
        , isalllist ? "" : attr);
      return buff2;
    }

    #endregion
  }
}
