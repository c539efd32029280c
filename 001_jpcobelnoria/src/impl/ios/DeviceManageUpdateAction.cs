/*
 * Applies a restore point choice to the device list picked by the "class" parameter. It calls Set
 * with the given RestorePointID and false, then calls UpdateAll.
 */
using System.Linq;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "DeviceManageUpdate")]
    public class DeviceManageUpdateAction : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            string param_class = request.Parameter.FirstOrDefault((n) => { return n.Key == "class"; }).Value;
            var restorepointid = request.GetParameter("RestorePointID");
            // Without a RestorePointID, no manager is built and nothing is updated.
            if (!string.IsNullOrEmpty(restorepointid))
            {
                var managerfac = DeviceManagerFactory.newFactory(param_class);
                var manager = managerfac.newManager();
                // Set comes before UpdateAll, the same order the other actions here use before
                // they read a device list.
                manager.Set(restorepointid,false);
                manager.UpdateAll();
                
            }
        }
    }
}
