/*
 * Flags enum with one bit per level, so levels combine; for example, Info|Error gives 2+8 = 10.
 */
using System;

namespace jp.co.belnoria.ws.logging
{
  [Flags]
  public enum LogLevel
  {
    Debug = 1,
    Info = 2,
    Warning = 4,
    Error = 8,
  }
}
