/*
 * Renders the restore-point list from the RestorePointListTable and RestorePointListLine
 * templates, with one row per backup entry ordered by modification time ascending.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view.tag
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="RestorePointList")]
  public class RestorePointListHelper : ITagHelper
  {
    #region ITagHelper__纯

    object ITagHelper.Process(object obj) {

      var fac = BackupDataManagerFactory.newFactory("RestorePoint");
      var man = fac.newManager();

      var filepath = @".\htdocs\helper\RestorePointListTable.html";
      var filestr = File.ReadAllText(filepath);

      filepath = @".\htdocs\helper\RestorePointListLine.html";
      var linestr = File.ReadAllText(filepath);

      var counter = 0;
      var buff = new StringBuilder();
      foreach(var item in man.BackupDataList().OrderBy(n=>n.Modified))
      {
        // 変更時の日付は２回目以降から
        var modiftime = item.Modified; //modified
        // Name and comment are HTML-encoded. A Modified of DateTime.MinValue leaves the long-date
        // cell blank. {6} is the zero-based row index, and {7} is checked only for the entry whose
        // UUID equals the manager's Default.
        buff.AppendFormat(linestr
                          , System.Web.HttpUtility.HtmlEncode(item.Name)
                          , System.Web.HttpUtility.HtmlEncode(item.Comment)
                          , item.Count
                          , item.Created.ToLongDateString()
                          , modiftime == DateTime.MinValue ? "" : modiftime.ToLongDateString()
                          , item.UUID
                          , counter
                          , man.Default == item.UUID ? "checked" : ""
          , item.Created.ToString ()
          , modiftime.ToString ()
          );
        counter ++;
      }

      // All rows go into the table template as {0}; with no entries it receives an empty string.
      var buff2 = string.Format(filestr,buff.ToString());
      return buff2;
    }
    #endregion
  }
}
