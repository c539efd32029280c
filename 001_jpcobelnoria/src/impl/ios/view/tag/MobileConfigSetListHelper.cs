/*
 * Defines three tag helpers that return HTML or text for page templates. MobileConfigSetList
 * formats one line template per profile set and wraps the lines in a table template. TitleString
 * returns the contents of conf\setup.ini. DeployMasterOne fills one detail template for a single
 * deploy backup and the first device recorded in it.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.view.tag
{
    /// <summary>
    /// 構成プロファイル一覧テーブル
    /// </summary>
    [Module(Name = "MobileConfigSetList")]
    public class MobileConfigSetListHelper: ITagHelper
    {
        /// <summary>
        /// バックアップリストの作成
        /// </summary>
        /// <param name="obj">真っ新や引数</param>
        /// <returns>バックアップリストのHTML</returns>
        Object ITagHelper.Process(Object obj)
        {
            BackupDataManagerFactory factory = BackupDataManagerFactory.newFactory("MobileConfigSet");
            IBackupDataManager manager = factory.newManager();

            string table = System.IO.File.ReadAllText(@".\htdocs\helper\MobileConfigSetListTable.html");

            string sLine = System.IO.File.ReadAllText(@".\htdocs\helper\MobileConfigSetListLine.html");
            int count = 0;

            StringBuilder lines = new StringBuilder();

            // Sets are listed with the oldest modified first, and count gives each line its
            // zero-based position.
            foreach (var n in manager.BackupDataList().OrderBy(n => n.Modified))
            {
                DateTime dt = n.Modified;
                // Line slots: 0 name and 1 comment, both HTML-encoded; 2 count; 3 and 4 the
                // created and modified long dates, with 4 blank when the modified date is
                // DateTime.MinValue; 5 UUID; 6 position; 7 "checked" for the default set; 8 and 9
                // the full created and modified date-times.
                lines.AppendFormat((string)sLine,
                    n.Name == null ? "" : System.Web.HttpUtility.HtmlEncode(n.Name),
                    n.Comment == null ? "" : System.Web.HttpUtility.HtmlEncode(n.Comment),
                    n.Count,
                    n.Created.ToLongDateString(),
                    dt == DateTime.MinValue ? "" : dt.ToLongDateString(),
                    n.UUID,
                    count,
                    n.UUID == manager.Default ? "checked" : "",
                    n.Created.ToString(),
                    dt.ToString());
                count++;
            }

            // The table template takes the joined lines as {0}, which is an empty string when
            // there are no sets.
            return string.Format(table, lines.ToString());
        }
    }

    /// <summary>
    /// タイトル文字列
    /// </summary>
    [Module(Name = "TitleString")]
    public class TitleStringHelper : ITagHelper
    {
        /// <summary>
        /// タイトル文字列
        /// </summary>
        /// <param name="obj">真っ新や引数</param>
        /// <returns>タイトル文字列</returns>
        Object ITagHelper.Process(Object obj)
        {
            string settings = @".\conf\setup.ini";
            string result = "";
            // Returns the raw file text, or an empty string when the file is missing.
            if (System.IO.File.Exists(settings))
            {
                result = System.IO.File.ReadAllText(settings);
            }
            return result;
        }
    }

    /// <summary>
    /// 携帯アーカイブ洗い替え詳細
    /// </summary>
    [Module(Name = "DeployMasterOne")]
    public class DeployMasterOneHelper : ITagHelper
    {
        /// <summary>
        /// 携帯アーカイブ洗い替え詳細
        /// </summary>
        /// <param name="obj">真っ新や引数</param>
        /// <returns>詳細のHTML</returns>
        Object ITagHelper.Process(Object obj)
        {
            // This is a direct cast, so an argument that is not a RequestParser throws
            // InvalidCastException.
            RequestParser req = (RequestParser)obj;

            string uuid = req.GetParameter("RestorePointID");

            BackupDataManagerFactory factory = BackupDataManagerFactory.newFactory("Deploy");
            IBackupDataManager manager = factory.newManager();

            DeviceManagerFactory dfactory = DeviceManagerFactory.newFactory("Deploy");
            jp.co.belnoria.ios.device.IDeviceManager dm = dfactory.newManager();

            string table = System.IO.File.ReadAllText(@".\htdocs\helper\DeployMasterOneTable.html");
            StringBuilder lines = new StringBuilder();

            // Uses at most the first set whose UUID equals RestorePointID. With no match, the
            // helper returns an empty string.
            foreach (var n in manager.BackupDataList().Where(n => n.UUID == uuid))
            {
                dm.Set(n.UUID, false);
                dm.UpdateAll(true);
                // Loads that set's devices and takes the first one, which is null when the list is
                // empty.
                var mdevice = dm.List().FirstOrDefault();

                DateTime dt = n.Modified;
                // Slots 0 to 7 match the list line template, with the position fixed at 0. Slots 8
                // to 12 hold the device name, AppleID and Tel (encoded), the registration time,
                // and the device UUID; the time pattern uses year, month, day, hour and minute
                // without zero padding. All of 8 to 12 are blank when there is no device. Slot 13
                // hides an element unless the device is supervised.
                lines.AppendFormat((string)table,
                    n.Name == null ? "" : System.Web.HttpUtility.HtmlEncode(n.Name),
                    n.Comment == null ? "" : System.Web.HttpUtility.HtmlEncode(n.Comment),
                    n.Count,
                    n.Created.ToLongDateString(),
                    dt == DateTime.MinValue ? "" : dt.ToLongDateString(),
                    n.UUID,
                    0,
                    n.UUID == manager.Default ? "checked" : "",
                    mdevice == null ? "" : System.Web.HttpUtility.HtmlEncode(mdevice.Name),
                    mdevice == null ? "" : System.Web.HttpUtility.HtmlEncode(mdevice.Value("AppleID")),
                    mdevice == null ? "" : System.Web.HttpUtility.HtmlEncode(mdevice.Value("Tel")),
                    mdevice == null ? "" : mdevice.Registered.ToString("yyyy年M月d日 H時m分"),
                    mdevice == null ? "" : mdevice.UUID,
                    mdevice == null ? "style=\"display:none\"" : (mdevice.Supervised ? "" : "style=\"display:none\""));
                break;
            }

            return lines.ToString();
        }
    }
}
