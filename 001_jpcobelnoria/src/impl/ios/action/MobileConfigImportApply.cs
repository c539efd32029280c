/*
 * Applies a staged configuration profile to the mobile-config set that is currently selected, and
 * reports the outcome only through the response content type. The staged file must exist first.
 * The manager is pointed at the selected set's UUID before Import is called. The staged file is
 * deleted only after Import succeeds, so a failed import leaves it in place.
 */
using System.IO;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.impl.ios.mobileconfig;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
  /// <summary>
  /// MobileConfigImport で確認した構成プロファイル(new.mobileconfig.tmp)を選択中のセットに取り込む
  /// </summary>
  [jp.co.belnoria.ws.ModuleAttribute(Name = "MobileConfigImportApply")]
  public class MobileConfigImportApply : HttpAction
  {
    void HttpAction.Proceed (RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      const string staged = @".\mobileconfig\new.mobileconfig.tmp";
      if (!File.Exists (staged)) {
        //確認済みのファイルがない場合
        response.ContentType = "application/x-mobileconfig-apply-error-notfound";
        return;
      }

      IMobileConfigManager mcm = new DefaultMobileConfigManager();
      mcm.Set(jp.co.belnoria.impl.ios.restore.BackupDataManagerFactory.newFactory("MobileConfigSet").newManager().Current.UUID);
      if (!mcm.Import (staged)) {
        response.ContentType = "application/x-mobileconfig-apply-error";
        return;
      }
      File.Delete (staged);

      response.ContentType = "application/x-mobileconfig-apply-complete";
    }
  }
}
