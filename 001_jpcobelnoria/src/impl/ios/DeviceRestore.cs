/*
 * Finds the folder where restore data is kept. It reads docPath from the Config section of the ini
 * file and falls back to the program directory when that value is empty or missing.
 */
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios
{
	using jp.co.belnoria.impl.ios.restore;
	/// <summary>
	/// このアプリ特有の共通通過モジュール
	/// </summary>
	class DeviceRestore
	{
		public static string GetDocumentDirectory()
		{
			// This is a relative path, so it resolves against the process working directory rather
			// than the program directory.
			string path = ".\\conf\\config.ini";
			string section = "Config";
			string key = "docPath";
				
			string documentDirectory = Util.Ini.Read(section, key, path);
			// ドキュメントディレクトリが空白の場合は、アプリケーションディレクトリと同じ場所に保存する
			if (string.IsNullOrEmpty(documentDirectory)) {
				// パスの取得
				return Util.Application.GetProgramDirectory();
			}
			else {
				return documentDirectory;
			}
		}

	}
}
