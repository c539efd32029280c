/*
 * Two page helpers render Deploy restore points into HTML templates from .\\htdocs\\helper, both
 * listing entries by ascending Modified time. DeployMasterSelector builds option elements with the
 * default entry preselected, and hides its block for users whose Group is not 0. DeployMasterList
 * fills one table row per entry, including details of the entry's first device, treated as its
 * master.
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
using System.Text;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Util;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.account;
using jp.co.belnoria.ws.view.tag;

using jp.co.belnoria.impl.ios.restore;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.view.tag
{
	[Module(Name="DeployMasterSelector")]
	public class DeployMasterSelectorSelectorHelper:ITagHelper{
		object ITagHelper.Process(object obj)
		{
			IPrincipal p = obj as IPrincipal;

			// ユーザ所属グループによって制限
			AccountManager amgr = AccountManager.newManager();
			IUserInfo ui = amgr.GetCurrentUser(p);
			
			BackupDataManagerFactory bmgrfact = BackupDataManagerFactory.newFactory("Deploy");
			IBackupDataManager bmgr = bmgrfact.newManager();
			
			string result = File.ReadAllText(".\\htdocs\\helper\\DeployMasterSelector.html");
			
			// {0} is the UUID, {1} the HTML-encoded name, and {2} either selected or empty; the
			// UUID itself is not encoded.
			string selectorhtml =   "<option value=\"{0}\" {2}>{1}</option>";
				
			StringBuilder sel = new StringBuilder();
			foreach(IBackupDataInfo bi in (from n in bmgr.BackupDataList() orderby n.Modified select n))
			{
				sel.AppendFormat(selectorhtml,
				                 bi.UUID,
				                 System.Web.HttpUtility.HtmlEncode(bi.Name),
				                 bmgr.Default==bi.UUID?"selected":""
				);
				
			}
			// The template goes through string.Format, so it must use {0} for the options and {1}
			// for the style. Any literal braces in it must be doubled, or Format throws
			// FormatException.
			return string.Format(result, sel.ToString(), ui.Group==0?"":"style=\"display:none\"");
		}
	}
	
	[Module(Name="DeployMasterList")]
	public class DeployMasterListHelper:ITagHelper{
		object ITagHelper.Process(object obj)
		{
			BackupDataManagerFactory bmgrfact = BackupDataManagerFactory.newFactory("Deploy");
			IBackupDataManager bmgr = bmgrfact.newManager();
			
		    DeviceManagerFactory fact = DeviceManagerFactory.newFactory("Deploy");
		    IDeviceManager devmgr = fact.newManager();
	
			string result = File.ReadAllText(".\\htdocs\\helper\\DeployMasterListTable.html");
			string resultline = File.ReadAllText(".\\htdocs\\helper\\DeployMasterListLine.html");
			
			int i=0;
			StringBuilder sel = new StringBuilder();
			foreach(IBackupDataInfo bi in (from n in bmgr.BackupDataList() orderby n.Modified select n))
			{
				// The same device manager is re-pointed at each entry in turn, so master always
				// belongs to the current entry; it is null when the entry has no devices.
				devmgr.Set(bi.UUID, false);
				devmgr.UpdateAll(true);
				IDeviceInfo master = devmgr.List().FirstOrDefault();
				
				DateTime update = bi.Modified;
				// The line template takes thirteen placeholders, {0} to {12}. {6} is the
				// zero-based row index, {4} is blank when Modified is DateTime.MinValue, and {12}
				// hides the element unless a master exists and is supervised.
				sel.AppendFormat(resultline, 
				                 System.Web.HttpUtility.HtmlEncode(bi.Name),
				                 System.Web.HttpUtility.HtmlEncode(bi.Comment),
				                 bi.Count,
				                 bi.Created.ToLongDateString(),
				                 update==DateTime.MinValue?"":update.ToLongDateString(),
				                 bi.UUID,
				                 i,
				                 bmgr.Default==bi.UUID?"checked":"",
				                 master==null?"":System.Web.HttpUtility.HtmlEncode(master.Name),
				                 master==null?"":System.Web.HttpUtility.HtmlEncode(master.Value("AppleID")),
				                 master==null?"":System.Web.HttpUtility.HtmlEncode(master.Value("Tel")),
				                 master==null?"":master.Registered.ToString("yyyy年M月d日 H時m分"),
				                 master==null?"style=\"display:none\"":master.Supervised?"":"style=\"display:none\""
				                );
				i++;
			}
			return string.Format(result, sel.ToString());
		}
	}
}
