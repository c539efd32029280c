using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Util;

namespace jp.co.belnoria.impl.ios.restore{
	//復元点設定のファイル情報
	public class MobileConfigSettings{
		/// <summary>使われる予定の復元点設定</summary>
		public string _default;
	}
	
	//管理クラス
	public class MobileConfigSetManager : BackupDataSetManager<MobileConfigSetInfo>{
		public MobileConfigSetManager() : base("mobileconfig"){
		}
		
		protected override MobileConfigSetInfo Create(string name, string comment){
			return new MobileConfigSetInfo(name, comment);
		}
		
		//構成プロファイルの一覧を作る
		protected override void Created(MobileConfigSetInfo restore){
			((IBackupDataInfo)restore).Initialize();
		}
	}
}
