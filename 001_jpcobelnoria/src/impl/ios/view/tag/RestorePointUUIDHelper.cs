/*
 * Echoes the RestorePointID request parameter back as a hidden form input. The value is
 * HTML-encoded so that quotes in it stay inside the value attribute. The argument must be a
 * RequestParser.
 */
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios.view.tag
{
  [jp.co.belnoria.ws.ModuleAttribute(Name="RestorePointUUID")]
  public class RestorePointUUIDHelper : ITagHelper
  {
    #region ITagHelper__纯

    object ITagHelper.Process(object obj) {

      var req = (RequestParser)obj;

      var str1 = req.GetParameter ("RestorePointID");

      // add RestorePointID form 
      var buff = string.Format(  
@"<input type=""hidden"" id=""RestorePointID"" name=""RestorePointID"" value=""{0}""/>",
WebUtility.HtmlEncode(str1));
      return buff;
    }

    #endregion
  }
}
