/*
 * Validates the .mobileconfig file named by the filepath parameter before staging it for import.
 * Checks stop at the first failure, each reported only through its own response content type: file
 * missing, unloadable, lacking an identifier, or using an identifier already in the current
 * MobileConfigSet. A file passing every check is copied over mobileconfig\new.mobileconfig.tmp and
 * the complete type is set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.impl.ios.mobileconfig;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
  [jp.co.belnoria.ws.ModuleAttribute(Name = "MobileConfigImport")]
  public class MobileConfigImport : HttpAction
  {
    #region HttpAction メンバ

    void HttpAction.Proceed (RequestParser request, IPrincipal user, HttpListenerResponse response)
    {

      var parms = request.Parameter;
      var filepath = parms.First (n => n.Key == "filepath").Value;

      // An empty path returns with no content type set. First throws if the parameter is absent
      // altogether.
      if (string.IsNullOrEmpty (filepath))
        return;


      //ファイルが作成されたか？
      //jscheck-onselectのタイミングでチェックしているが、archiveの場合はファイル読み込み
      //しなければならないのでここでも存在チェック
      if (!File.Exists (filepath)) {
        //ファイルがない場合
        response.ContentType = "application/x-mobileconfig-import-error-notfound";
        return;
      }

      IMobileConfigManager mcm = new DefaultMobileConfigManager();
      // The manager is bound to the UUID of the current MobileConfigSet entry so that the
      // duplicate check below compares only against that set's profiles.
      mcm.Set(jp.co.belnoria.impl.ios.restore.BackupDataManagerFactory.newFactory("MobileConfigSet").newManager().Current.UUID);
      var mc = mcm.Create (filepath);
      if (mc == null) {
        //ファイルの記述に不備があったか、失敗した場合
        response.ContentType = "application/x-mobileconfig-import-error-load";
        return;
      }

      //.mobileconfig 内の identifier と既存の公開リストの中からチェック。重複があったら警告

      if (string.IsNullOrEmpty (mc.Identifier)) {
        //識別子がない場合はエラー
        response.ContentType = "application/x-mobileconfig-import-error-noid";
        return;
      }

      var list = mcm.List ();
      if (list.Any (n => n.Identifier == mc.Identifier)) {
        response.ContentType = "application/x-mobileconfig-import-error-dupeid";
        return;
      }

      File.Copy (filepath, @".\mobileconfig\new.mobileconfig.tmp", true);

      response.ContentType = "application/x-mobileconfig-import-complete";
    }
    #endregion
  }
}
