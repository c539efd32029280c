/*
 * Deletes every XML file in the connected folder and then the restore status file. Both paths are
 * relative to the process working directory.
 */
using System.Net;
using System.Security.Principal;
using System.IO;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using Util;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "ClearTarget")]
    public class ClearTargetAction : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            foreach (var fileinfo in FileUtil.GetFiles(@".\connected", "*.xml"))
            {
                fileinfo.Delete();
            }
            if (File.Exists(@".\restorestatus.xml"))
            {
                File.Delete(@".\restorestatus.xml");
            }
        }
    }
}
