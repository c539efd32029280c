/*
 * Copies chosen devices' data out of one restore point into new Deploy backup sets. The request
 * gives a RestorePointID and device UUIDs in "check*" parameters. Once the ID is checked to stay
 * under the RestorePoint folder, the code builds RestorePoint and Deploy managers, selects the
 * restore point and refreshes its device list. For each listed device it adds a uniquely named
 * Deploy set and copies in the device's XML file and its app, backup and book folders. The outcome
 * is reported only through the response content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.IO;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.account;
using Util;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "RestorePointConvert")]
    public class RestorePointConvert : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
			string restorepointid = request.GetParameter("RestorePointID");
            // An empty ID ends the request before any work, and no content type is set.
            if (string.IsNullOrEmpty(restorepointid)) return;
            var uuids = new HashSet<string>();

            foreach (var par in request.Parameter.Where((n) => { return n.Key.StartsWith("check"); }))
            {
                if (!string.IsNullOrEmpty(par.Value))
                    uuids.Add(par.Value);
            }
            if (uuids.Count > 0)
            {
                try
                {
                    var restorepointroot = Path.Combine(DeviceRestore.GetDocumentDirectory(), "RestorePoint");
                    // Rejects IDs such as "..\Deploy" that resolve outside the RestorePoint
                    // folder. The exception is caught below and reported as a convert error.
                    if (!IsUnderDirectory(restorepointroot, Path.Combine(restorepointroot, restorepointid)))
                    {
                        throw new ArgumentException("RestorePointID");
                    }

                    var imanagerfac = BackupDataManagerFactory.newFactory("RestorePoint");
                    var imanager = imanagerfac.newManager();
                    var managerfac = DeviceManagerFactory.newFactory("RestorePoint");
                    var manager = managerfac.newManager();

                    var diplomfac = BackupDataManagerFactory.newFactory("Deploy");
                    var dipim = diplomfac.newManager();

                    var dipomfac = DeviceManagerFactory.newFactory("Deploy");
                    var dipom = dipomfac.newManager();

                    //復元ポイントを選択する
                    imanager.Select(restorepointid);

                    //復元ポイントのリストの選択をすべてはずす
                    manager.Set(imanager.Current.UUID, false);
                    manager.UpdateAll();
                    // One timestamp is shared by every set name and comment made in this request.
                    string date = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                    //Userを取得
                    string user_name = "";
                    // Without a principal, the comment carries only the timestamp.
                    if (user != null)
                    {
                        var acmanager = AccountManager.newManager();
                        var appuser = acmanager.GetCurrentUser(user);
                        user_name = appuser.Name;
                    }

                    foreach (var uuid in uuids)
                    {
                        // The list is read again for each UUID. Identifiers missing from the
                        // restore point's list are skipped without error.
                        var device = manager.List().FirstOrDefault((n) => { return n.UUID == uuid; });
                        if (device != null)
                        {
                            var name = "";
                            int count = 0;
                            // Tries names until none matches an existing Deploy set. The first try
                            // is "{restore point}({device}){date}", then "{restore
                            // point}({device})(1){date}", then "(2)", and so on.
                            do
                            {
                                name = string.Format("{0}({1}){2}{3}", imanager.Current.Name, device.Name, count > 0 ? "(" + count + ")" : "", date);
                                count++;
                            } while (dipim.BackupDataList().Any((n) => { return n.Name == name; }));

                            string comment;
                            if (string.IsNullOrEmpty(user_name))
                            {
                                comment = string.Format("復元ポイントから登録[{0}]", date);
                            }
                            else
                            {
                                comment = string.Format("復元ポイントから登録[{0},{1}]", date, user_name);
                            }

                            // Add returns the new set's identifier, which also names its folder
                            // under Deploy.
                            var resid = dipim.Add(name, comment);
                            // The set is marked with true while its files are copied. It is set
                            // back to false just before UpdateAll.
                            dipom.Set(resid, true);
                            var document = DeviceRestore.GetDocumentDirectory();
                            var saveplace = Path.Combine(document, "Deploy", resid);
                            var loadplace = Path.Combine(document, "RestorePoint", restorepointid);
                            if (!IsUnderDirectory(Path.Combine(document, "RestorePoint"), loadplace))
                            {
                                throw new ArgumentException("RestorePointID");
                            }

							var saveddir = Path.Combine(saveplace, "devicedata");
                            if (!Directory.Exists(saveddir))
                            {
                                Directory.CreateDirectory(saveddir);
                            }
                            // The two-argument File.Copy does not overwrite, so an existing target
                            // file throws and ends in the catch below.
                            File.Copy(Path.Combine(loadplace, "devicedata", uuid + ".xml"), Path.Combine(saveddir, uuid + ".xml"));
                            FileUtil.CopyDirectory(Path.Combine(loadplace, "app", uuid), Path.Combine(saveplace, "app", uuid));
                            FileUtil.CopyDirectory(Path.Combine(loadplace, "backup", uuid), Path.Combine(saveplace, "backup", uuid));
                            FileUtil.CopyDirectory(Path.Combine(loadplace, "book", uuid), Path.Combine(saveplace, "book", uuid));
                            System.Threading.Thread.Sleep(100);
                            dipom.Set(resid, false);
                            dipom.UpdateAll();
                        }
                    }
                    response.ContentType = "application/x-convert-success";
                }
                catch
                {
                    // Any exception lands here, including a failed path check. Sets and files
                    // already made for earlier devices are left in place.
                    response.ContentType = "application/x-convert-error";
                }
            }
        }

        /// <summary>
        /// Tells whether path, once made absolute, lies strictly inside baseDir, ignoring case. The
        /// root gets exactly one trailing separator. So "…\RestorePoint2\x" does not match the root
        /// "…\RestorePoint\", and the root itself, written without a separator, fails too.
        /// </summary>
        private static bool IsUnderDirectory(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
