/*
 * Answers a request for a restore point's master device. It finds the Deploy backup entry whose
 * UUID equals the RestorePointID parameter, points a Deploy device manager at that entry, and
 * writes the first listed device's UUID as the UTF-8 response body. The body is empty when no
 * entry matches or when the entry has no devices.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Data;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Util;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.impl.ios.license;

namespace jp.co.belnoria.impl.ios{
	[Module(Name="MasterDeviceUUID")]
	public class MasterDeviceUUIDAction:HttpAction
	{
		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			string ms = "";
			string uuid = request.GetParameter("RestorePointID");
			
			BackupDataManagerFactory bmgrfact = BackupDataManagerFactory.newFactory("Deploy");
			IBackupDataManager bmgr = bmgrfact.newManager();
			
		    DeviceManagerFactory fact = DeviceManagerFactory.newFactory("Deploy");
		    IDeviceManager devmgr = fact.newManager();
	
			StringBuilder sel = new StringBuilder();
			// Only the first matching entry is used, because both ways out of the loop break;
			// later entries with the same UUID are never read.
			foreach(IBackupDataInfo bi in bmgr.BackupDataList().Where(n => n.UUID == uuid))
			{
				devmgr.Set(bi.UUID, false);
				devmgr.UpdateAll(true);
				IDeviceInfo master = devmgr.List().FirstOrDefault();
				
				if(master == null){
					break;
				}
				
				ms = master.UUID;
				break;
			}
			
			using(MemoryStream stream = new MemoryStream()){
				Byte[] data = Encoding.UTF8.GetBytes(ms.ToString());
				stream.Write(data, 0, data.Length);
				stream.Position = 0;
				stream.CopyTo(response.OutputStream);
				stream.Close();
			}
		}
	}
}
