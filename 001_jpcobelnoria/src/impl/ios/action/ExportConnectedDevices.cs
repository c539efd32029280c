/*
 * Builds a CSV from every device description in connected\*.xml and writes it as Shift_JIS to
 * connectedlist.csv in a temp folder. The response body holds only a display file name for the
 * download. Proceed must run before FileName is read, because the path is stored in _path during
 * that call.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using Util;

namespace jp.co.belnoria.impl.ios.action
{
  [jp.co.belnoria.ws.ModuleAttribute(Name = "ExportConnectedDevices")]
  public class ExportConnectedDevices : HttpAction, IExportAction
  {
    void HttpAction.Proceed (RequestParser request, IPrincipal user, HttpListenerResponse response)
    {
      var buff = new StringBuilder ();
      buff.AppendLine ("Serial,Name,Tel,IMEI,AppleID,Password");

      foreach (var file in FileUtil.GetFiles(@".\connected", "*.xml", false)) { 
        
        StreamReader reader = new StreamReader (file.FullName);
        var text = reader.ReadToEnd();
        reader.Close();
        var xml = System.Xml.Linq.XElement.Parse(text);
           
        var name = xml.Element("DeviceName").Value;
        var serial = xml.Element("SerialNumber").Value;
        var tel = xml.Element("PhoneNumber").Value;
        var imei = xml.Element("IMEI").Value;
        // Spaces are stripped first. IMEIs of 15 or more characters are then regrouped 2-6-6-1, so
        // "123456789012345" becomes "12 345678 901234 5". Shorter values stay unspaced.
        imei = imei.Replace(" ", "");
        if(imei.Length >= 15)
        {
          imei = imei.Insert(2, " ").Insert(9, " ").Insert(16, " ");
        }
        var appleid = xml.Element("AppleID").Value;

        // The header names six columns but only five values are written, so the trailing comma
        // leaves Password empty.
        buff.AppendFormat("{0},{1},{2},{3},{4},", serial, name, tel, imei, appleid);
        buff.AppendLine();
      }

      //一時ファイルにして返す
      var path = FileUtil.GetTempPath();
      Directory.CreateDirectory(path);
      _path = System.IO.Path.Combine(path, "connectedlist.csv");

      File.WriteAllText(_path, buff.ToString(), Encoding.GetEncoding("Shift_JIS"));
      response.ContentType = "application/x-iosinspector-filename";

      //ファイル名をつける
      var now = DateTime.Now;
      var nowstring = now.ToString("_yyyyMMdd_HHmmss");
      var filename = "接続デバイス一覧" + nowstring + ".csv";

      MemoryStream output = new MemoryStream();
      // The body is the UTF-8 bytes of the name plus _yyyyMMdd_HHmmss.csv, and the content type
      // marks it as a file name.
      byte[] buffer = Encoding.UTF8.GetBytes(filename);
      output.Write(buffer, 0, buffer.Length);
      output.Position = 0;
      output.CopyTo(response.OutputStream);
      output.Close();
   }

    #region IExportAction メンバ

    private string _path;

    public string FileName { 
      get {
        return _path;
      }
    }

    #endregion
  }
}
