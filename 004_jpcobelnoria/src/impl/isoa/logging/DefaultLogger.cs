/*
 * Logger registered as Default that forwards writes, repair logging and single-tag verification to
 * iOSLoggingAPI, passing the level as its integer value. Verifying several tags at once is not
 * supported.
 */
namespace jp.co.belnoria.impl.isoa.logging
{
  using System;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.logging;
  
  [ModuleAttribute(Name="Default")]
  public class DefaultLogger : Logger
  {
    void jp.co.belnoria.ws.logging.Logger.Write(Type type, LogLevel level, string code, string tag, string message)
    {
      iOSLoggingAPI.Write(type, (int)(level), code, tag, message);
    }
    
    void jp.co.belnoria.ws.logging.Logger.Write(Type type, LogLevel level, string code, string tag, params object[] o)
    {
      iOSLoggingAPI.Write(type, (int)(level), code, tag, o);
    }
      
    bool Logger.WriteRepairLog(string tag, string user)
    {
      return iOSLoggingAPI.Repair(tag, user);
    }
    
    bool Logger.Verify(string tag)
    {
      return iOSLoggingAPI.Verify(tag);
    }
    
    bool Logger.Verify(string[] tags)
    {
      throw new System.NotSupportedException();
    }
  }
}
