/*
 * Reads the profile at mobileconfig\new.mobileconfig.tmp and returns the NewMobileConfig HTML
 * template filled with its display name, description, organization and identifier.
 */
using System;
using System.IO;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

using jp.co.belnoria.impl.ios.mobileconfig;

namespace jp.co.belnoria.impl.ios.view.tag
{
    /// <summary>
    /// new.mobileconfigを読み込んで、一時ファイルに書き込み
    /// </summary>
    [Module(Name = "NewMobileConfig")]
    public class NewMobileConfig : ITagHelper
    {
        /// <summary>
        /// new.mobileconfigを読み込んで、一時ファイルに書き込み
        /// </summary>
        /// <param name="obj">真っ新や引数</param>
        /// <returns>構成プロファイル作成ページのHTML</returns>
        Object ITagHelper.Process(Object obj)
        {
            // The path is relative to the working directory, not the document folder that the
            // manager's Set uses. Create needs no prior Set call.
            string path = @".\mobileconfig\new.mobileconfig.tmp";
            IMobileConfigManager manager = new DefaultMobileConfigManager();
            IMobileConfig mobileconfig = manager.Create(path);
            if (mobileconfig != null)
            {
                string sLine = System.IO.File.ReadAllText(@".\htdocs\helper\NewMobileConfig.html");
                string value = string.Format(sLine,
                    mobileconfig.DisplayName,
                    mobileconfig.Description,
                    mobileconfig.Organization,
                    mobileconfig.Identifier);

                return value;
            }
            // Reached when Create returns null, which happens when constructing the profile from
            // the file throws.
            return "";
        }
    }
}
