/*
 * Handles the BackupDataAdd request by reading the name, comment and class parameters, finding the
 * backup-data manager factory registered under the class value, and adding a new entry with that
 * name and comment. If the name is missing or empty, the method returns without adding anything or
 * touching the response.
 */
using System.Linq;
using jp.co.belnoria.impl.ios.restore;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.Validation;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using Util;

namespace jp.co.belnoria.impl.ios
{
  /// <summary>
  ///   新しいデバイスの登録・セットを行うアクションです。
  /// </summary>
  [jp.co.belnoria.ws.ModuleAttribute(Name = "BackupDataAdd")]
  public class BackupDataAddAction : HttpAction
  {
    void HttpAction.Proceed (RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      string name = "";
      string comment = "";
      string cls = "";

      var parms = request.Parameter;
      var nameparam = parms.FirstOrDefault (n => n.Key == "name");
      name = nameparam.Value;
      if (string.IsNullOrEmpty (name))
        return;

      var commeparam = parms.FirstOrDefault (n => n.Key == "comment");
      comment = commeparam.Value;
      cls = parms.FirstOrDefault (n => n.Key == "class").Value;

      var filer = BackupDataManagerFactory.newFactory (cls);
      var man = filer.newManager ();
      man.Add (name, comment);
    }
  }
}
