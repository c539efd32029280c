/*
 * Logger contract that writes entries by source type, level, code and tag, either as a message
 * string or as params objects, plus repair logging per tag and user, and verification of one or
 * several tags.
 */
using System;

namespace jp.co.belnoria.ws.logging
{
  public interface Logger
  {
    void Write(Type type, LogLevel level, String code,
        String tag, String message);
    void Write( Type type, LogLevel level, String code, String tag, params object[] o );
    bool WriteRepairLog( String tag, string user );
    bool Verify(String tag);
    bool Verify(string[] tags);
  }
}
