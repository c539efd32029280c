using System;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.app;
using jp.co.belnoria.impl.ios.device;

namespace jp.co.belnoria.ios.device
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.XPath;

	/// <summary>
	/// RestorePoint配下のディレクトリのラッパー
	/// </summary>
	[Serializable()]
	public class RestorePointDeviceInfo : IDeviceInfo
	{
		private readonly string restorePath;
		private const string devicedata = "devicedata";
		private const string appdir = "app";
		private const string backupdir = "backup";
		
		private string _mgruuid;
		private string _uuid;
		private bool _match;
		private string _name;
		private DateTime _registered;
		private int _unmatch;
		private string _hash;
		private string _master;
		private string _tag;
		private bool? _supervised;
		private Dictionary<string, object> _values;
		
		/// <summary>
		/// デバイス情報を取得する
		/// </summary>
		/// <param name="uuid">端末のUUID</param>
		///　<param name="mgr">バックアップデータのUUID</param>
		public RestorePointDeviceInfo(string uuid, string mgr) : this(uuid, mgr, "RestorePoint")
		{
		}
		/// <summary>
		/// デバイス情報を取得する
		/// </summary>
		/// <param name="uuid">端末のUUID</param>
		///　<param name="mgr">バックアップデータのUUID</param>
		/// <param name="folder">バックアップデータの種類のフォルダ</param>
		protected RestorePointDeviceInfo(string uuid, string mgr, string folder)
		{
			restorePath = folder;
			_uuid = uuid;
			_match = false;
			_values = new Dictionary<string, object>();
			_mgruuid = mgr;
			
			// With an empty backup UUID nothing is read, so name, tag and hash stay null and Value
			// returns null for every key.
			if (!string.IsNullOrEmpty(_mgruuid)) {
				GetInfo();
			}
		}
		/// <summary>
		/// RestorePoint配下の端末情報からプロパティへデータをロードする
		/// </summary>
		private void GetInfo()
		{
			// OpenStream is called through the interface because it is implemented explicitly.
			// FileName is virtual, so a subclass passing another folder reads its own file.
			using (Stream stream = ((IDeviceInfo)this).OpenStream()) {
				XPathDocument xpath = new XPathDocument(stream);
				XPathNavigator navi = xpath.CreateNavigator();
				
				//Nameの取得
				navi.MoveToRoot();
				// Each lookup starts again from the root because MoveToChild moves the navigator.
				// A missing element gives an empty string instead of an exception.
				navi.MoveToChild("Root", "");
				_name = navi.MoveToChild("DeviceName", "") ? navi.Value : "";
				//Registeredの取得
				navi.MoveToRoot();
				navi.MoveToChild("Root", "");
				string d = navi.MoveToChild("Date", "") ? navi.Value : "";
				// An empty or unparsable date leaves _registered at DateTime.MinValue, which puts
				// that device last in the newest-first lists.
				DateTime.TryParse(d, out _registered);
				//Tagを取得
				navi.MoveToRoot();
				navi.MoveToChild("Root", "");
				_tag = navi.MoveToChild("Tag", "") ? navi.Value : "";
				//AppleIDを取得
				navi.MoveToRoot();
				navi.MoveToChild("Root", "");
				_values.Add("AppleID", navi.MoveToChild("AppleID", "") ? navi.Value : "");
				//Telを取得
				navi.MoveToRoot();
				navi.MoveToChild("Root", "");
				// The Tel key is filled from the PhoneNumber element.
				_values.Add("Tel", navi.MoveToChild("PhoneNumber", "") ? navi.Value : "");
				//IMEIを取得
				navi.MoveToRoot();
				navi.MoveToChild("Root", "");
				_values.Add("IMEI", navi.MoveToChild("IMEI", "") ? navi.Value : "");
			}
			//Hashを取得
			_hash = DeviceIO.FileHash(FileName());
		}
		
		string IDeviceInfo.UUID {
			get { return _uuid; }
		}
		string IDeviceInfo.Tag {
			get { return _tag;}
		}
		
		bool IDeviceInfo.IsMatched {
			get { return _match; }
		}
		string IDeviceInfo.Name {
			get { return _name;}
		}
		DateTime IDeviceInfo.Registered {
			get { return _registered; }
		}
		// ファイル名を取得
		protected virtual string FileName()
		{
			string currentDir = DeviceRestore.GetDocumentDirectory();
			// Example: document dir D:\docs, backup abc and device 123 give
			// D:\docs\RestorePoint\abc\devicedata\123.xml.
			string filedir = Path.Combine(currentDir, restorePath, _mgruuid, devicedata);
			string filename = Path.Combine(filedir, _uuid + ".xml");
			return EnsureUnderRestorePoint(currentDir, filename);
		}
		// RestorePoint配下のパスであることを確認する
		private string EnsureUnderRestorePoint(string currentDir, string path)
		{
			// The root gets exactly one trailing separator so that a sibling such as
			// D:\docs\RestorePoint2\ fails the prefix test. A UUID containing ..\ that resolves
			// outside D:\docs\RestorePoint\ is also rejected.
			string root = Path.GetFullPath(Path.Combine(currentDir, restorePath))
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
				throw new ArgumentException("The path is outside the restore point directory.");
			}
			// Only the full form is checked; the path is returned as it was built.
			return path;
		}
		Stream IDeviceInfo.OpenStream()
		{
			return DeviceIO.ReadFile(FileName());
		}

		void IDeviceInfo.CheckUnique()
		{
			throw new System.NotSupportedException();
		}
		void IDeviceInfo.Check()
		{
			throw new System.NotSupportedException();
		}
		bool IDeviceInfo.IsChecked {
			// Always reports true, while Check and CheckUnique throw NotSupportedException.
			get {
				return true;
			}
		}
		int IDeviceInfo.UnMatchCount {
			get {
				return _unmatch;
			}
		}
		string IDeviceInfo.Hash {
			get {
				return _hash;
			}
		}
		string IDeviceInfo.MasterHash {
			get { return _master; }
		}
		object IDeviceInfo.Value(string name)
		{
			// Only the AppleID, Tel and IMEI keys filled by GetInfo exist; any other name returns
			// null.
			if (_values.ContainsKey(name)) {
				return _values[name];
			}
			return null;
		}
		bool IDeviceInfo.Supervised {
			get {
				// XMLを読み込む
				using (Stream stream = ((IDeviceInfo)this).OpenStream()) {
					XPathDocument xpath = new XPathDocument(stream);
					XPathNavigator navi = xpath.CreateNavigator();
					navi.MoveToRoot();
					// ノード
					if (navi.MoveToChild("Root", "") && navi.MoveToChild("IsSupervised", "")) {
						string ret = navi.Value;
						int value;
						// Only an integer value of exactly 1 counts as supervised. A missing,
						// empty, non-numeric or other value gives false.
						if (!string.IsNullOrEmpty(ret) && int.TryParse(ret, out value)) {
							return value == 1;
						}
					}
				}
				return false;
			}
		}
		IEnumerable<IAppInfo> IDeviceInfo.Apps {
			get {
				// アプリのディレクトリを取得
				string currentDir = DeviceRestore.GetDocumentDirectory();
				// アプリのリストを開く
				string appdir = Path.Combine(currentDir, restorePath, _mgruuid,  "app", _uuid);
				string filename = EnsureUnderRestorePoint(currentDir, Path.Combine(appdir, "Applications.xml"));
				// Because this getter is an iterator, neither the path check nor the file read
				// runs until the result is enumerated. A missing file yields an empty sequence.
				if (File.Exists(filename)) {
					XPathDocument xpath = new XPathDocument(filename);
					XPathNavigator navi = xpath.CreateNavigator();
					// Takes the element right after each key in the top-level plist dict. Inside
					// it, each CFBundle key's next sibling gives the value, and string() turns a
					// missing key into an empty string.
					foreach (XPathNavigator target in (XPathNodeIterator)navi.Evaluate("/plist/dict/key/following-sibling::*[1]")) {
						String bundleId = target.Evaluate("string(key[text()='CFBundleIdentifier']/following-sibling::*[1])").ToString();
						String bundleDisplayName = target.Evaluate("string(key[text()='CFBundleDisplayName']/following-sibling::*[1])").ToString();
						String bundleExecutable = target.Evaluate("string(key[text()='CFBundleExecutable']/following-sibling::*[1])").ToString();
						String bundleVersion = target.Evaluate("string(key[text()='CFBundleVersion']/following-sibling::*[1])").ToString();
						String bundleShortVersionString = target.Evaluate("string(key[text()='CFBundleShortVersionString']/following-sibling::*[1])").ToString();
						IAppInfo info = new DefaultAppInfo(bundleId, bundleDisplayName, bundleExecutable, bundleVersion, bundleShortVersionString);
						yield return info;
					}
				}
			}
		}
	}
}
