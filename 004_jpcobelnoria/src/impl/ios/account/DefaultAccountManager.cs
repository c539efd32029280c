/*
 * Checks logins against the user list in conf\Users.xml, which is deserialized afresh on each
 * call, and compares the encoded password with the stored hash.
 */
namespace jp.co.belnoria.impl.ios.account
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Security.Principal;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.account;
  using Util;

  /// <summary>The accounts of conf\Users.xml, whose passwords PasswordEncoder hashed.</summary>
  [Module(Name = "Default")]
  public class DefaultAccountManager : AccountManager
  {
    private const string UsersFile = @".\conf\Users.xml";

    public override bool Check(string name, string password)
    {
      IUserInfo user = GetUserList().FirstOrDefault(n => n.Name == name);
      // An unknown name gives false without encoding the password.
      return user != null && user.HashedPassword == PasswordEncoder.Encode(password);
    }

    public override IEnumerable<IUserInfo> GetUserList()
    {
      Users users = Serializer<Users>.Deserialize(UsersFile);
      // A file with no User entries yields an empty list rather than null.
      return (users.User ?? new UsersUser[0]).Select(n => (IUserInfo)new DefaultUserInfo(n)).ToList();
    }

    public override IUserInfo GetCurrentUser(IPrincipal user)
    {
      return GetUserList().FirstOrDefault(n => n.Name == user.Identity.Name);
    }
  }
}
