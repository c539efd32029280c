/*
 * Deletes the backup sets named in the request, using a backup manager chosen by the "class"
 * parameter. Identifiers come from every parameter whose key starts with "check".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "BackupDataManagerDelete")]
    public class BackupDataManagerDelete : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            //引数取得
            var uuids = new HashSet<string>();
            // Collecting into a HashSet skips empty values and drops duplicate identifiers, so
            // each set is deleted at most once.
            foreach (var par in request.Parameter.Where((n) => { return n.Key.StartsWith("check"); }))
            {
                if (!string.IsNullOrEmpty(par.Value))
                    uuids.Add(par.Value);
            }
            string param_class = request.Parameter.FirstOrDefault((n) => { return n.Key == "class"; }).Value;

            // With no checked identifiers, no factory is created and nothing is written to the
            // response.
            if (uuids.Count > 0)
            {
                var factory = BackupDataManagerFactory.newFactory(param_class);
                var manager = factory.newManager();

                foreach (var uuid in uuids)
                {
                    manager.Delete(uuid);
                }
            }
        }
    }
}
