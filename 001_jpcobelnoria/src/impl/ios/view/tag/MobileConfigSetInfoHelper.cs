/*
 * Fills the MobileConfigSetInfo HTML template with the name, comment, item count and dates of the
 * profile set selected by the request's RestorePointID.
 */
using System;
using System.IO;
using System.Linq;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.view.tag
{
    /// <summary>
    /// 構成プロファイルセットID, 名前, コメントなど
    /// </summary>
    [Module(Name = "MobileConfigSetInfo")]
    public class MobileConfigSetInfoHelper : ITagHelper
    {
        /// <summary>
        /// 構成プロファイルセットID, 名前, コメントなど
        /// </summary>
        /// <param name="obj">真っ新や引数</param>
        /// <returns>名前、コメントとIDのHTML</returns>
        Object ITagHelper.Process(Object obj)
        {
            BackupDataManagerFactory factory = BackupDataManagerFactory.newFactory("MobileConfigSet");
            IBackupDataManager manager = factory.newManager();
            // If obj is not a RequestParser, Select receives null.
            manager.Select((obj as RequestParser)?.GetParameter("RestorePointID"));

            // The template uses placeholders {0} to {4}, and any literal braces in it must be
            // doubled for string.Format.
            string sLine = System.IO.File.ReadAllText(@".\htdocs\helper\MobileConfigSetInfo.html");

            if (manager.Current == null)
            {
                // When no set is current, all five slots get empty strings.
                return string.Format(sLine, "", "", "", "", "");
            }
            else
            {
                // Name and comment are HTML-encoded, and the dates use the current culture's long
                // date format.
                return string.Format(sLine,
                    System.Web.HttpUtility.HtmlEncode(manager.Current.Name),
                    System.Web.HttpUtility.HtmlEncode(manager.Current.Comment),
                    manager.Current.Count,
                    manager.Current.Created.ToLongDateString(),
                    manager.Current.Modified.ToLongDateString());
            }
        }
    }
}
