/*
 * Stores restore point definitions for mobileconfig sets under the document directory's
 * mobileconfig folder. Each point is a MobileConfigSetInfo written with the binary serializer to
 * <UUID>.xml, plus a directory with the same UUID name. settings.dat records the default point,
 * and the selected point is held in memory. Both settings and selection are static, so all
 * instances share them and settings load only once per process.
 */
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
	public class MobileConfigSetManager : IBackupDataManager{
		//復元点設定用ファイル種類
		const string restorePath = "mobileconfig";
		const string settingFile = "settings.dat";
		
		//復元点
		static IBackupDataInfo _restore;
		//復元点設定
		static MobileConfigSettings _settings;
		
		/// <summary>
		/// Creates the mobileconfig folder if needed. When settings.dat is absent, a fresh settings
		/// object is written whose _default is null, so Default reads null until a point is chosen.
		/// </summary>
		public MobileConfigSetManager(){
			//復元点の設定情報を読み込む。デシリアライズも行う
			if(_settings == null){
				string doc =                 DeviceRestore.GetDocumentDirectory();
				string setpath =                 Path.Combine(doc, restorePath, settingFile);
				
				if(!Directory.Exists(Path.GetDirectoryName(setpath))){
					Directory.CreateDirectory(Path.GetDirectoryName(setpath));
				}
				
				if(File.Exists(setpath)){
					_settings = Serializer<MobileConfigSettings>.Deserialize(setpath);
				}else{
					_settings = new MobileConfigSettings();
					Serializer<MobileConfigSettings>.Serialize(_settings, setpath);
				}
			}
		}
		
		IBackupDataInfo IBackupDataManager.Current{
			get{
				return _restore;
			}
		}

		string IBackupDataManager.Default{
			get{
				return _settings._default;
			}
			// A value with no matching <value>.xml leaves the default unchanged, yet settings.dat
			// is rewritten either way.
			set{
				string doc =                 DeviceRestore.GetDocumentDirectory();
				string destfile =                 value + ".xml";
				string destpath =                 Path.Combine(doc, restorePath, destfile);
				
				//ファイル実在確認、存在するならデフォルトセット
				if(File.Exists(destpath)){
					_settings._default = value;
				}

				string setpath =                 Path.Combine(doc, restorePath, settingFile);
				
				Serializer<MobileConfigSettings>.Serialize(_settings, setpath);
			}
		}

		void IBackupDataManager.Select(string uuid){
			string doc =                 DeviceRestore.GetDocumentDirectory();
			string destfile =                 uuid + ".xml";
			string destpath =                 Path.Combine(doc, restorePath, destfile);
			
			// When <uuid>.xml is absent, the previous selection is kept rather than cleared.
			if(File.Exists(destpath)){
				_restore = Serializer<MobileConfigSetInfo>.DeserializeBin(destpath);
			}
		}

		bool IBackupDataManager.Delete(string uuid){
			string doc =                 DeviceRestore.GetDocumentDirectory();

			string destdir =                 Path.Combine(doc, restorePath, uuid);
			string destpath =                 Path.Combine(doc, restorePath, uuid + ".xml");
			
			// The .xml file is deleted first. If Directory.Delete then throws, for instance
			// because the directory is missing, false is returned with the file already gone and
			// the default and selection untouched.
			try{
				//復元点設定ファイルを削除
				File.Delete(destpath);
				//格納されているディレクトリごと削除する
				Directory.Delete(destdir,true);
			}
			catch{
				return false;
			}
			
			//デフォルトのものを削ったらデフォルトは空にする
			if(uuid == _settings._default){
				_settings._default = "";
				string setpath =                 Path.Combine(doc, restorePath, settingFile);
				
				Serializer<MobileConfigSettings>.Serialize(_settings, setpath);
				_restore = null;
			}
			//選択中のものを削ったら選択も外す
			if(_restore != null && _restore.UUID == uuid){
				_restore = null;
			}
			return true;
		}

		IEnumerable<IBackupDataInfo> IBackupDataManager.BackupDataList(){
			string doc =                 DeviceRestore.GetDocumentDirectory();
			string docdir =                 Path.Combine(doc, restorePath);
			
			// This is a lazy iterator: each file is deserialized only as the caller advances, so
			// an unreadable file throws partway through the enumeration.
			foreach(FileInfo file in FileUtil.GetFiles(docdir, "*.xml", false)){
				IBackupDataInfo info =                Serializer<MobileConfigSetInfo>.DeserializeBin(file.FullName);
				yield return info;
			}
		}
		

		string IBackupDataManager.Add(string name, string comment){
			//復元点コード(xmlファイル、ディレクトリ共通)を発行します
			string doc =                 DeviceRestore.GetDocumentDirectory();
			string docdir =                 Path.Combine(doc, restorePath);
			
			IBackupDataInfo restore =                new MobileConfigSetInfo(name, comment);
			string xmlpath =                 Path.Combine(docdir, restore.UUID + ".xml");
			// The entry file is written before the UUID directory is created and Initialize runs;
			// the same UUID names both.
			Serializer<MobileConfigSetInfo>.SerializeBin((MobileConfigSetInfo)restore, xmlpath);

			//復元点のファイル名はGUIDだけになる。その格納ディレクトリも作る
			Directory.CreateDirectory(Path.Combine(docdir, restore.UUID));
			restore.Initialize();
			
			return restore.UUID;
		}
		
		void IBackupDataManager.Reload(){
			throw new NotSupportedException();
		}
	}
}
