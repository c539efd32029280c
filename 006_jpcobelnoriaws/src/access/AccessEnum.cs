/*
 * Access results: OK is zero, and Empty sits below it at -1.
 */
using System.Security.Cryptography;

namespace jp.co.belnoria.ws.access
{
  /// <summary>アクセス結果</summary>
  public enum AccessEnum
  {
    Empty = -1,
    OK = 0,
  }
}
