/*
 * Keeps backup sets of one kind in a folder under the document directory, each stored as a
 * binary-serialized <UUID>.xml next to a <UUID> directory. Subclasses supply the folder name and
 * Create, while the base adds, lists, selects and deletes sets and persists a default set id in
 * settings.dat. The selected set and the settings are static, and because the class is generic
 * they are shared by every manager of the same T, not across kinds.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Util;

namespace jp.co.belnoria.impl.ios.restore{
	/// <summary>
	/// バックアップデータ(復元点、展開セット、構成プロファイルセット)の管理クラス。
	/// セットごとに &lt;フォルダ&gt;\&lt;UUID&gt;.xml(バイナリ)と格納ディレクトリ &lt;UUID&gt; を持つ。
	/// </summary>
	public abstract class BackupDataSetManager<T> : IBackupDataManager where T : class, IBackupDataInfo{
		const string settingFile = "settings.dat";
		
		//選択中のセット
		static IBackupDataInfo _restore;
		//デフォルトの設定
		static MobileConfigSettings _settings;
		
		readonly string restorePath;
		
		/// <summary>
		/// Loads settings.dat only while no settings are held for this T, creating the folder and
		/// writing a fresh settings file when none exists; later managers of the same T reuse the
		/// loaded settings.
		/// </summary>
		protected BackupDataSetManager(string folder){
			restorePath = folder;
			if(_settings == null){
				string setpath = Path.Combine(DeviceRestore.GetDocumentDirectory(), restorePath, settingFile);
				Directory.CreateDirectory(Path.GetDirectoryName(setpath));
				if(File.Exists(setpath)){
					_settings = Serializer<MobileConfigSettings>.Deserialize(setpath);
				}else{
					_settings = new MobileConfigSettings();
					Serializer<MobileConfigSettings>.Serialize(_settings, setpath);
				}
			}
		}
		
		//新しいセット
		protected abstract T Create(string name, string comment);
		
		IBackupDataInfo IBackupDataManager.Current{
			get{
				return _restore;
			}
		}

		string IBackupDataManager.Default{
			get{
				return _settings._default;
			}
			// Accepts the value only when <value>.xml exists in the folder, otherwise the previous
			// default stays; the settings are saved in both cases.
			set{
				string doc = DeviceRestore.GetDocumentDirectory();
				//ファイル実在確認、存在するならデフォルトセット
				if(File.Exists(Path.Combine(doc, restorePath, value + ".xml"))){
					_settings._default = value;
				}
				Serializer<MobileConfigSettings>.Serialize(_settings, Path.Combine(doc, restorePath, settingFile));
			}
		}

		/// <summary>
		/// An unknown uuid leaves the current selection unchanged.
		/// </summary>
		void IBackupDataManager.Select(string uuid){
			string destpath = Path.Combine(DeviceRestore.GetDocumentDirectory(), restorePath, uuid + ".xml");
			if(File.Exists(destpath)){
				_restore = Serializer<T>.DeserializeBin(destpath);
			}
		}

		bool IBackupDataManager.Delete(string uuid){
			string doc = DeviceRestore.GetDocumentDirectory();
			// Any exception from either delete returns false before the default or the selection
			// is touched.
			try{
				//設定ファイルと格納されているディレクトリごと削除する
				File.Delete(Path.Combine(doc, restorePath, uuid + ".xml"));
				Directory.Delete(Path.Combine(doc, restorePath, uuid), true);
			}
			catch{
				return false;
			}
			//デフォルトのものを削ったらデフォルトは空にする
			if(uuid == _settings._default){
				// Deleting the default set empties the default, saves it and also clears the
				// selection.
				_settings._default = "";
				Serializer<MobileConfigSettings>.Serialize(_settings, Path.Combine(doc, restorePath, settingFile));
				_restore = null;
			}
			//選択中のものを削ったら選択も外す
			if(_restore != null && _restore.UUID == uuid){
				_restore = null;
			}
			return true;
		}

		IEnumerable<IBackupDataInfo> IBackupDataManager.BackupDataList(){
			foreach(FileInfo file in FileUtil.GetFiles(Path.Combine(DeviceRestore.GetDocumentDirectory(), restorePath), "*.xml", false)){
				yield return Serializer<T>.DeserializeBin(file.FullName);
			}
		}

		/// <summary>
		/// The UUID comes from the created info and names both the binary file and the set's
		/// directory, so the returned value is what Select and Delete take.
		/// </summary>
		string IBackupDataManager.Add(string name, string comment){
			//セットのファイル名(xmlファイル、ディレクトリ共通)はGUIDだけになる
			string docdir = Path.Combine(DeviceRestore.GetDocumentDirectory(), restorePath);
			T restore = Create(name, comment);
			Serializer<T>.SerializeBin(restore, Path.Combine(docdir, restore.UUID + ".xml"));
			Directory.CreateDirectory(Path.Combine(docdir, restore.UUID));
			return restore.UUID;
		}
		
		void IBackupDataManager.Reload(){
			throw new NotSupportedException();
		}
	}

	/// <summary>復元点(RestorePoint)の管理クラス</summary>
	public class RestorePointManager : BackupDataSetManager<RestorePointInfo>{
		public RestorePointManager() : base("RestorePoint"){
		}
		protected override RestorePointInfo Create(string name, string comment){
			return new RestorePointInfo(name, comment);
		}
	}

	/// <summary>展開セット(Deploy)の管理クラス</summary>
	public class DeployMasterManager : BackupDataSetManager<DeployMasterInfo>{
		public DeployMasterManager() : base("Deploy"){
		}
		protected override DeployMasterInfo Create(string name, string comment){
			return new DeployMasterInfo(name, comment);
		}
	}

	[jp.co.belnoria.ws.ModuleAttribute(Name="RestorePoint")]
	public class RestorePointManagerFactory : BackupDataManagerFactory{
		public override IBackupDataManager newManager(){
			return new RestorePointManager();
		}
	}
}
