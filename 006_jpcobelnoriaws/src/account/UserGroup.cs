/*
 * Two user groups, numbered Administrator 0 and User 1.
 */
using System.Security.Principal;

namespace jp.co.belnoria.ws.account
{
  public enum UserGroup
  {
    Administrator = 0,
    User = 1,
  }
}
