/*
 * Stores and reads iOS device log entries in a SQLite file in the program directory, and also
 * reads the newest rotated copy of that file in the logs folder. Connect opens the current file
 * and creates its tables on first use. Write looks up a format by code through Messages.Get and
 * inserts a row, RegistTag records device details, and Read joins all three tables for display.
 * Verify and Repair decide from a device tag's rows whether that device passes, and Rotate moves
 * the file aside once it holds more than 300 distinct tags. Values are placed into the SQL text,
 * strings through Escape and levels through LevelList.
 */
namespace jp.co.belnoria.impl.isoa.logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using System.Text;
    using System.Threading;

    using System.Data.SQLite;

    using Util;

  public class iOSLoggingAPI {
    public static List<List<string>> Read(string levels) {
      var ret = new List<List<string>>();

      var db = Connect();
      var dblast = ConnectLast();
      if (db != null) {
        // This limit caps the first query and the merged total, so the result never holds more
        // than 50 rows.
        var count = 50;
        var sb = new StringBuilder();
        // The inner joins drop rows whose level is not one of 1, 2, 4 or 8 from LogLevel, and rows
        // whose tag was never stored through RegistTag. Distinct merges the identical rows that a
        // tag registered twice would produce.
        sb.Append("select distinct registered, description, devicename, appleid, phonenumber, message from IOSLog ");
        sb.Append("inner join LogLevel on IOSLog.level = LogLevel.level ");
        sb.Append("inner join deviceTag on IOSLog.tag = deviceTag.tag ");
        sb.AppendFormat("where IOSLog.level in ({0}) order by registered desc limit {1}", LevelList(levels), count);
        var sql = sb.ToString();
        var dr = db.Select(sql);
        while (dr.Read()) {
          var cell = new List<string>();
          var r = dr.GetString(0);
          DateTime dt;
          // Stored times use yyyy/MM/dd HH:mm:ss and are shown in the current culture's full
          // date/time pattern. Text that does not parse is shown unchanged.
          if (DateTime.TryParse(r, out dt)) {
            cell.Add(dt.ToString("F"));
          } else {
            cell.Add(r);
          }
          cell.Add(dr.GetString(1)); // string = description,
          cell.Add(dr.GetString(2)); // string
          cell.Add(dr.GetString(3)); // string
          cell.Add(dr.GetString(4)); // string
          cell.Add(dr.GetString(5)); // string
          ret.Add(cell);
        }
        dr.Close();
        db.Close();
        if (dblast != null) {
          dr = dblast.Select(sql);
          while (dr.Read()) {
            // Rows from the rotated file only fill the remaining room. For example, 30 current
            // rows leave space for at most 20 older ones, and 50 current rows leave none.
            if (ret.Count >= count) {
              break;
            }
            var cell = new List<string>();
            var r = dr.GetString(0);
            DateTime dt;
            if (DateTime.TryParse(r, out dt)) {
              cell.Add(dt.ToString("F"));
            } else {
              cell.Add(r);
            }
            cell.Add(dr.GetString(1)); // string = description,
            cell.Add(dr.GetString(2)); // string
            cell.Add(dr.GetString(3)); // string
            cell.Add(dr.GetString(4)); // string
            cell.Add(dr.GetString(5)); // string

            ret.Add(cell);
          }
          dr.Close();
          dblast.Close();
        }
      }
      return ret;
    }

    /// <summary>
    /// Rotated copies keep this name behind a timestamp prefix, and LatestLog finds them by the
    /// pattern *_ioslog.sqlite.
    /// </summary>
    private static string logfilename = "ioslog.sqlite";  // ファイル名

    // SQL文字列リテラル用のエスケープ
    private static string Escape(string value) {
      // Doubling each single quote keeps the value inside its '...' literal, so O'Neil becomes
      // O''Neil. Null becomes an empty literal.
      return value == null ? "" : value.Replace("'", "''");
    }

    // レベル一覧から数字と区切り以外を除く
    private static string LevelList(string levels) {
      if (levels == null)
        return "";
      // Only digits, commas and spaces are kept, so "2,8)x" becomes "2,8", ready to go inside the
      // IN (...) list.
      return new string(levels.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ').ToArray());
    }

    //db接続
    private static SQLite Connect() {
      var programdirectory = Application.GetProgramDirectory(); 
      var path = Path.Combine(programdirectory, logfilename);
      SQLite sql = null;
      // The named mutex makes the open and the existence check plus table creation in CreateDB run
      // one at a time for every caller that uses this name.
      using (var m = new Mutex(false, "ioslog{0418E899-A94B-430F-B42E-E421A0C52D4C}")) {
        m.WaitOne();
        sql = new SQLite(path);
        CreateDB(sql);
        m.ReleaseMutex();
      }
      return sql;
    }

    private static SQLite ConnectLast() {
      // The rotated file is opened without the mutex or CreateDB. Null means no rotated file was
      // found.
      var logtable = LatestLog();
      if(!string.IsNullOrEmpty(logtable)){
          SQLite db = new SQLite(logtable);
         return db;
      }
      return null;
    }

    private static void CreateDB(SQLite db) {
      // Tables are built only when the file is new, and LogLevel is seeded with levels 1, 2, 4 and
      // 8. The registered index supports the ordering by registered that Read uses.
      if (!db.exist) {
        var sb = new StringBuilder();
        sb.Append("CREATE TABLE \"IOSLog\" (");
        sb.Append(" \"registered\" TEXT,");
        sb.Append(" \"level\" int,");
        sb.Append(" \"source\" TEXT,");  
        sb.Append(" \"message\" TEXT,");  
        sb.Append(" \"tag\" TEXT,");
        sb.Append(" \"repairuser\" TEXT,");  
        sb.Append(" \"repairdate\" TEXT,");  
        sb.Append(" \"id\" INTEGER PRIMARY KEY AUTOINCREMENT DEFAULT (1)");  
        sb.Append(")");
        int ret;
        db.Execute(sb.ToString(), out ret);
        db.Execute("create index registeredindex on IOSLog(registered)", out ret);

        sb.Clear();
        sb.Append("CREATE TABLE \"LogLevel\" (");
        sb.Append(" \"level\" INTEGER PRIMARY KEY NOT NULL UNIQUE,");
        sb.Append(" \"description\" TEXT");
        sb.Append(")");
        db.Execute(sb.ToString(), out ret);
        var sql = "insert into LogLevel(\"level\",\"description\") values (1,\"デバッグ\")";
        db.Execute(sql, out ret);
        sql = "insert into LogLevel(\"level\",\"description\") values (2,\"情報\")";
        db.Execute(sql, out ret);
        sql = "insert into LogLevel(\"level\",\"description\") values (4,\"警告\")";
        db.Execute(sql, out ret);
        sql = "insert into LogLevel(\"level\",\"description\") values (8,\"エラー\")";
        db.Execute(sql, out ret);
        //端末登録時のテーブル
        sb.Clear();
        sb.Append("create table deviceTag(");
        sb.Append(" \"tag\" TEXT,");
        sb.Append(" \"devicename\" TEXT,");
        sb.Append(" \"appleid\" TEXT,");
        sb.Append(" \"phonenumber\" TEXT");
        sb.Append(")");
        db.Execute(sb.ToString(), out ret);
      }
    }

    /// <summary>ローテート</summary>
    /// <remarks>
    /// logファイルを、履歴に回す。
    /// logsフォルダにリネームして移す
    /// </remarks>
    public static void Rotate() {
      // Rotation happens only when more than 300 distinct tags are found. After the move, the next
      // Connect creates a fresh file with empty tables.
      if (DeviceCount() > 300){
        var programdirectory = Application.GetProgramDirectory(); 
        var path = Path.Combine(programdirectory, logfilename);

        // The yyyyMMdd_HHmm_ prefix makes file names sort in time order, which is what LatestLog
        // relies on.
        var destpath = Path.Combine(programdirectory, "logs", DateTime.Now.ToString("yyyyMMdd_HHmm_") + logfilename);
 
        File.Move(path, destpath);
      }
    }

    // device数
    public static int DeviceCount() {
      var count = 0;
      var db = Connect();
      if (db != null) {
        // Grouping returns one row per distinct tag, so counting the rows counts devices.
        string sql = "SELECT tag FROM IOSLog group by tag";
        var dr = db.Select(sql);
        if (dr != null) {
          while (dr.Read()) {
            count++;
          }
          dr.Close();
        }
        db.Close();
      }
      return count;
    }

    private static string LatestLog(){
      var programdirectory = Path.Combine(Application.GetProgramDirectory(), "logs");
      var pat = "*_" + logfilename;
 
          var list = FileUtil.GetFiles(programdirectory, pat, false);
          if(list.Count() > 0){
            // The name starts with the timestamp, so the greatest name belongs to the newest
            // rotated file.
            var fi = list.OrderByDescending(n => n.Name).First();
            if(fi != null)
                return fi.FullName;
            else
                return "";
          }else
             return "";
    }

       public static void RegistTag(string tag, string devicename, string appleid, string phonenumber) {
      var db = Connect();

      if (db != null) {
        int ret;
        // Each call adds a row and existing tags are not checked.
        var sql = string.Format("insert into deviceTag(tag, devicename, appleid, phonenumber) values('{0}', '{1}', '{2}','{3}')"
                                                          , Escape(tag), Escape(devicename), Escape(appleid), Escape(phonenumber));

        db.Execute(sql, out ret);
        db.Close();
      }
    }

    /// <summary>iOSLog記録</summary>
    /// <param name="registered">記録日時</param>
    /// <param name="level">重大度</param>
    /// <param name="source">ソース</param>
    /// <param name="message">記録メッセージ</param>
    /// <param name="tag">デバイス固有文字列</param>
    private static void WriteiOSLog(DateTime registered, int level, string source, string message, string tag) {
      var db = Connect();
      if (db != null) {
        int ret;
        // The fixed yyyy/MM/dd HH:mm:ss text sorts in time order, so ordering by registered as
        // text stays chronological.
        var sql = string.Format("insert into IOSLog(registered, level, source, message, tag) values('{0}', {1}, '{2}','{3}','{4}')"
                               , registered.ToString("yyyy/MM/dd HH:mm:ss"), level, Escape(source.ToString()), Escape(message), Escape(tag));

        db.Execute(sql, out ret);
        db.Close();
      }
    }

    public static void Write(Type type, int level, string code, string tag, string message){
      // The log text is the format stored for the code. An unknown code gives an empty string.
      var msg = Messages.Get(code);
      WriteiOSLog(DateTime.Now, level, type.ToString(), msg, tag);
    }
    public static void Write(Type type, int level, string code, string tag, params object[] o){
      var s = Messages.Get(code);
      // The arguments fill the format's {0}, {1}... placeholders. An unknown code gives an empty
      // format, so the message is empty.
      var msg = string.Format(s, o);
      
      WriteiOSLog(DateTime.Now, level, type.ToString(), msg, tag);
    }
    public static void Write(string type, int level, string code, string tag, string message){
      var msg = Messages.Get(code);

      WriteiOSLog(DateTime.Now, level, type.ToString(), msg, tag);
    }
    public static void Write(string type, int level, string code, string tag, params object[] o){
      var s = Messages.Get(code);
      var msg = string.Format(s, o);
      
      WriteiOSLog(DateTime.Now, level, type.ToString(), msg, tag);
    }

    /// <summary>
    /// 利用可能確認
    /// </summary>
    /// <param name="tag"> 端末UDID </param>
    /// <returns>true:正常 false 異常</returns>
   public static bool Verify(string tag) {
     // ログ取得可
     var connection = Connect();
     // The reader is declared outside try so that finally can close whichever reader is open when
     // a return exits.
     System.Data.Common.DbDataReader dr = null;
     try {
       var backupregst = DateTime.MaxValue;
       var amdeviceend = DateTime.MinValue;
       var backupCount = 0;

       var sb = new StringBuilder();
       sb.Append("SELECT * FROM IOSLog ");
       sb.AppendFormat("where repairuser is not null and tag = '{0}'", Escape(tag));
       var sql = sb.ToString();
       dr = connection.Select(sql);
       // Any row for this tag with a repair user means the device was repaired through Repair, and
       // it passes at once.
       while (dr.Read()) {
         return true;
       }
       dr.Close();

       sb.Clear();
       sb.Append("SELECT registered FROM IOSLog ");
       sb.AppendFormat("where tag = '{0}' ", Escape(tag));
       sb.Append("and source = 'AMDevice.Backup' and level = '2'");
       sql = sb.ToString();
       dr = connection.Select(sql);
       while (dr.Read()) {
         backupCount++;
         string r = dr.GetString(0);
         if (!DateTime.TryParse(r, out backupregst)) {
           return false;
         }
       }

       dr.Close();
       // Exactly one level-2 AMDevice.Backup row is required. None, several, or an unparseable
       // time gives false.
       if (backupCount != 1)
         return false;
       backupCount = 0;

       sb.Clear();
       sb.Append("SELECT registered FROM IOSLog ");
       sb.AppendFormat("where tag = '{0}' ", Escape(tag));
       sb.Append("and source = 'AMDevice.end'");
       sql = sb.ToString();
       dr = connection.Select(sql);
       while (dr.Read()) {
         backupCount++;
         string r = dr.GetString(0);
         if (!DateTime.TryParse(r, out amdeviceend)) {
           return false;
         }
       }

       dr.Close();

       // The same rule applies to AMDevice.end: there must be exactly one row, with a parseable
       // time.
       if (backupCount != 1)
         return false;

       // The check passes only when the backup time is strictly earlier. For example, backup at
       // 10:00:00 and end at 10:05:00 gives true, and equal times give false.
       if (backupregst < amdeviceend)   //バックアップ完了メッセージ後に取得完了メッセージが登録
         return true;
       else
         return false;
     } finally {
       // Every return closes the last reader and the connection.
       if (dr != null)
         dr.Close();
       connection.Close();
     }
   }



    /// <summary>修復情報の登録処理</summary>
    /// <param name="tag">機器管理番号</param>
    /// <param name="username">ユーザー名</param>
    /// <returns>true:正常 false 異常</returns>
    public static bool Repair(string tag, string username) {
      var result = true;
      var connection = Connect();
      int ret = 0;
      var sb = new StringBuilder();
      // Every row with this tag gets the same repair user and date. The number of affected rows is
      // returned in ret.
      sb.Append("update IOSLog set ");
      sb.AppendFormat("repairuser = '{0}', ", Escape(username));
      sb.AppendFormat("repairdate = '{0}' ", DateTime.Now.ToString());
      sb.AppendFormat("where tag = '{0}' ", Escape(tag));
      var sql = sb.ToString();

      connection.Execute(sql, out ret);

      // If no row exists for the tag, a row holding only the tag and repair data is added.
      // Verify's first query then finds it and returns true.
      if (ret == 0) {
        sb.Clear();
        sb.AppendFormat("insert into IOSLog(tag, repairuser, repairdate) values('{0}', '{1}', '{2}')", Escape(tag), Escape(username), DateTime.Now.ToString());
        connection.Execute(sb.ToString(), out ret);
        if (ret == 0)
          result = false;
      }
      connection.Close();
      return result;
    }
  }
}
