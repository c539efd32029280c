/*
 * Keeps an in-memory list of configuration profiles from one numbered subfolder of the document
 * directory, plus created and modified times stored in that folder's info.xml. All state is
 * static, so every instance sees the same folder, list and times. Set switches folders and
 * reloads. List, Import, Add and Delete then work on the loaded list, and Import and Delete also
 * change files in the current folder. Create parses a profile from any path without touching the
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Util;
using jp.co.belnoria.impl.ios.mobileconfig;

namespace jp.co.belnoria.impl.ios.mobileconfig
{
    /// <summary>
    /// WebHelper向け構成プロファイル情報
    /// </summary>
    public class MobileConfigInfo
    {
        public DateTime _created;
        public DateTime _modified;
    }

    /// <summary>
    /// mobileconfigのマネージャー
    /// </summary>
    public class DefaultMobileConfigManager : IMobileConfigManager
    {
        /// <summary>
        /// Set reloads only when the id differs from this value. A first Set("0") therefore loads
        /// nothing and leaves list null.
        /// </summary>
        private static string current = "0";

        private const string xmlFile = "info.xml";

        private const string mcdir = "mobileconfig";

        /// <summary>
        /// Null until a reload has run. Set also nulls it before reloading.
        /// </summary>
        private static List<IMobileConfig> list = null;

        private static MobileConfigInfo info = new MobileConfigInfo();

        public DefaultMobileConfigManager()
        {
        }

        /// <summary>
        /// リストを作成する
        /// </summary>
        private void ReloadData()
        {
            list = new List<IMobileConfig>();

            string dir = DeviceRestore.GetDocumentDirectory();
            string _mcdir = Path.Combine(dir, mcdir, current);

            // A missing folder is created and leaves the list empty. Otherwise each .mobileconfig
            // file that parses is added and the rest are skipped.
            if (!Directory.Exists(_mcdir))
            {
                Directory.CreateDirectory(_mcdir);
            }
            else
            {
                foreach (var f in FileUtil.GetFiles(_mcdir, "*.mobileconfig", false))
                {
                    try
                    {
                        MobileConfig mc = new MobileConfig(f.FullName);
                        list.Add(mc);
                    }
                    catch
                    {
                    }
                }
            }

            string path = Path.Combine(_mcdir, xmlFile);

            // The first load of a folder writes info.xml with both times set to now. Later loads
            // replace the shared info object with the stored values.
            if (!File.Exists(path))
            {
                info._created = DateTime.Now;
                info._modified = DateTime.Now;
                Serializer<MobileConfigInfo>.Serialize(info, path);
            }
            else
            {
                info = Serializer<MobileConfigInfo>.Deserialize(path);
            }
        }

        /// <summary>
        /// 作成日
        /// </summary>
        DateTime IMobileConfigManager.Created
        {
            get
            {
                return info._created;
            }
        }

        /// <summary>
        /// 更新日
        /// </summary>
        DateTime IMobileConfigManager.Modified
        {
            get
            {
                return info._modified;
            }
        }

        /// <summary>
        /// カレントの設定
        /// </summary>
        /// <param name="id">カレントのID</param>
        void IMobileConfigManager.Set(string id)
        {
            if (current != id)
            {
                current = id;
                if (list != null)
                {
                    list.Clear();
                    list = null;
                }
                ReloadData();
            }
        }

        /// <summary>
        /// 構成プロファイルのリスト
        /// </summary>
        IEnumerable<IMobileConfig> IMobileConfigManager.List()
        {
            return list;
        }

        /// <summary>
        /// 構成プロファイルを作成する
        /// </summary>
        /// <param name="path">mobileconfigファイル</param>
        /// <returns>構成プロファイル</returns>
        IMobileConfig IMobileConfigManager.Create(string path)
        {
            try
            {
                return new MobileConfig(path);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 構成プロファイルをインポートする
        /// </summary>
        /// <param name="_path">mobileconfigのファイル</param>
        /// <returns>true 成功</returns>
        bool IMobileConfigManager.Import(string _path)
        {
            try
            {
                string dir = DeviceRestore.GetDocumentDirectory();
                string _mcdir = Path.Combine(dir, mcdir, current);

                string dst = "";
                bool loop = true;
                // New GUID file names are drawn until one is free, so an import never overwrites
                // an existing profile.
                while (loop)
                {
                    Guid uuid = Guid.NewGuid();

                    dst = Path.Combine(_mcdir, uuid.ToString() + ".mobileconfig");
                    loop = File.Exists(dst);
                }

                File.Copy(_path, dst, true);
                IMobileConfig mc = new MobileConfig(dst);
                // The copy is parsed before it joins the list. A failure in copying or parsing
                // makes Import return false.
                list.Add(mc);

                // Only Import updates the modified time and saves info.xml. Add and Delete leave
                // it unchanged.
                info._modified = DateTime.Now;
                string infopath = Path.Combine(_mcdir, xmlFile);
                Serializer<MobileConfigInfo>.Serialize(info, infopath);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 構成プロファイルを追加する
        /// </summary>
        /// <param name="mc">構成プロファイル</param>
        void IMobileConfigManager.Add(IMobileConfig mc)
        {
            // Adds to the in-memory list only; no file is written.
            list.Add(mc);
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        /// <param name="uuid">構成プロファイルのファイル名</param>
        /// <returns>true 成功</returns>
        bool IMobileConfigManager.Delete(string uuid)
        {
            // The argument is compared with FileName and also used as the file name inside the
            // current folder. The method returns true whenever no exception escapes.
            list.RemoveAll(n => n.FileName == uuid);

            string dir = DeviceRestore.GetDocumentDirectory();
            string _mcdir = Path.Combine(dir, mcdir, current, uuid);
            File.Delete(_mcdir);
            return true;
        }
    }
}
