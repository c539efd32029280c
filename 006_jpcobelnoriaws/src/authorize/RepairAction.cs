using System.Net;
using System.Security.Principal;
using jp.co.belnoria.ios.Validation;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.ws.authorize
{
    /// <summary>Writes a repair entry, in the signed-in user's name, for every device whose log does not verify.</summary>
    [Module(Name = "Repair")]
    public class RepairAction : HttpAction
    {
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            Validator.RepairAll(AccountManager.newManager().GetCurrentUser(user));
        }
    }
}
