/*
 * Checks the devices in the target parameter against the restore point given by RestorePointID,
 * using the Apple ID list loaded from conf\appleid.csv. Each failing device is written as a DEVICE
 * element into restorestatus.xml. The response content type alone reports overall success or
 * failure. If the CSV cannot be loaded, no status file is written and the result is failure.
 */
using System;
using System.IO;
using System.Linq;
using jp.co.belnoria.impl.ios.restore;
using System.Net;
using System.Security.Principal;
using System.Xml.Linq;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios.action
{
  /// <summary>
  ///   指定した Apple ID を使用できるかどうかを判定し、
  ///   適切なレスポンスを返すするアクションです。
  /// </summary>
  [jp.co.belnoria.ws.ModuleAttribute(Name = "AppleIDCheck2")]
  public class AppleIDCheck2 : HttpAction
  {
    void HttpAction.Proceed (RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      var uuid = request.GetParameter ("RestorePointID");
      // First throws when no target parameter exists. The value is split on semicolons, so "a;;b"
      // gives "a", "", "b", and the blank entry is skipped in the loop below, which leaves success
      // untouched.
      var deviceUUIDs = request.Parameter.First(m => m.Key == "target").Value;
      var Uuids = deviceUUIDs.Split (';');
      var success = true;
      var csv = @".\conf\appleid.csv";

      var appleidManager = new AppleIDManager();
      if (appleidManager.Load (csv)) {
        var xdoc = new XDocument ();
        var xele = new XElement ("DEVICESTATUS");

        foreach (var deviceUUID in Uuids) {

          if (!string.IsNullOrWhiteSpace(deviceUUID) && !appleidManager.CheckBackupDevice (uuid, deviceUUID)) {
            success = false;
            xele.Add (new XElement ("DEVICE", new XElement ("UUID", deviceUUID), new XElement ("STATUS", 22), new XElement ("PROGRESS", -1), new XElement ("CONNECT", 0)));
          }
        }
        xdoc.Add (xele);
        var filedata = xdoc.ToString ();
        File.WriteAllText(@".\restorestatus.xml", filedata);
      } else
        success = false;

      if (success)
        response.ContentType = "application/x-appleid-check-success";
      else
        response.ContentType = "application/x-appleid-check-failure";
    }
  }
}
