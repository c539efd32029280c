/*
 * Loads an Apple ID CSV encoded in Shift_JIS, checks its header and each cell, and keeps the rows
 * as dictionaries keyed by trimmed header name. After a successful Load the data can be rendered
 * as an HTML table, written back as CSV through Save, or used to test whether a backed-up or
 * connected device appears in the list. Load reports failure through the public _err, _errRow and
 * _errColumn fields instead of exceptions. The other methods read the fields Load fills.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Net.Mail;
using System.Collections.Generic;

using Microsoft.VisualBasic.FileIO;

using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.restore
{
    public class AppleIDManager
    {
        /// <summary>
        /// Holds one dictionary per data row, and every non-blank header is a key in every row.
        /// </summary>
        private List<Dictionary<string, string>> _contents;
        /// <summary>
        /// Trimmed header names in file order. Blank names are removed once loading finishes.
        /// </summary>
        private List<string> _header;
        private string _source;

        public CSVERROR _err = CSVERROR.SUCCESS;
        /// <summary>
        /// The 1-based row and column of the cell that failed Validate, or -1 for errors not tied
        /// to a cell.
        /// </summary>
        public int _errRow;
        public int _errColumn;

        /// <summary>
        /// CSVを読み込んで内部構造を作成する
        /// </summary>
        /// <param name="filename">CSVのファイル名</param>
        /// <returns>true読み込み成功</returns>
        public bool Load(string filename)
        {
            _contents = new List<Dictionary<string, string>>();
            _header = new List<string>();

            _source = filename;

            _err = CSVERROR.SUCCESS;
            _errRow = -1;
            _errColumn = -1;

            if (!File.Exists(_source))
            {
                _err = CSVERROR.NO_FILE;
                return false;
            }

            // Quoted fields are handled by TextFieldParser. Whitespace is kept at parse time:
            // header names are trimmed explicitly below, and cell values are validated untrimmed
            // and trimmed only when stored.
            using (TextFieldParser parser = new TextFieldParser(_source, Encoding.GetEncoding("Shift_JIS")))
            {
                // フィールド解析の方法の指定。
                parser.TextFieldType = FieldType.Delimited;

                // フィールドを前後で囲む空白をトリムするかどうか。
                parser.TrimWhiteSpace = false;

                // セパレータとして"、"を使用する。
                parser.SetDelimiters(new string[] { "," });

                //ヘッダーの読み込み
                if (!parser.EndOfData)
                {
                    //１行目はヘッダー
                    string[] fields = parser.ReadFields();
                    if(fields.Length < 1)
                    {
                        _err = CSVERROR.NO_HEADER;
                        return false;
                    }

                    //重複チェック
                    if(fields.Length != fields.Select(n => n.Trim()).Distinct().Count())
                    {
                        // Names are compared after trimming, so "AppleID" and " AppleID" count as
                        // duplicates, and so do two blank names.
                        _err = CSVERROR.DUPLICATE_HEADER;
                        return false;
                    }

                    foreach (var v in fields)
                    {
                        _header.Add(v.Trim());
                    }

                    // Both required columns are matched by exact, case-sensitive name after
                    // trimming.
                    if (!_header.Contains("AppleID"))
                    {
                        _err = CSVERROR.NO_APPLEID_COLUMN;
                        return false;
                    }

                    if (!_header.Contains("Password"))
                    {
                        _err = CSVERROR.NO_PASSWORD_COLUMN;
                        return false;
                    }

                    int row = 1;
                    //内容の読み込み
                    while (!parser.EndOfData)
                    {
                        // The header is row 1, so the first data row reported is 2.
                        row++;
                        string[] values = parser.ReadFields();
                        // Every data row needs exactly as many fields as the header, blank header
                        // fields included. This error carries no row or column.
                        if(values.Length != _header.Count)
                        {
                            _err = CSVERROR.NOT_EQUAL_COLUMNNUM;
                            return false;
                        }

                        Dictionary<string, string> content = new Dictionary<string, string>();
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Csv ends every line with a comma, so a file written by Save reads
                            // back with one extra blank header field. Such columns are skipped
                            // here and removed from _header after the loop, which lets saved files
                            // load again.
                            if (string.IsNullOrWhiteSpace(_header[i]))
                            {
                                continue;
                            }

                            // Only the AppleID and Password columns have rules; any other column
                            // accepts any value.
                            CSVERROR rc = Validate(_header[i], values[i]);
                            if (rc == CSVERROR.SUCCESS)
                            {
                                content.Add(_header[i], values[i].Trim());
                            }
                            else 
                            {
                                _err = rc;
                                _errRow = row;
                                // The column counts blank header columns too. For example, a bad
                                // AppleID in the second field of the third file line gives row 3,
                                // column 2.
                                _errColumn = i + 1;
                                return false;
                            }
                        }

                        _contents.Add(content);
                    }

                    _header.RemoveAll(n => string.IsNullOrWhiteSpace(n));
                }
            }

            // Also reached, with no header and no rows, when the file has no lines.
            return true;        // Success
        }

        /// <summary>
        /// Returns SUCCESS for unknown column names. An AppleID must be non-blank and accepted by
        /// the MailAddress constructor, which throws on a malformed address. A Password only has to
        /// be non-blank.
        /// </summary>
        public static CSVERROR Validate(string name, string value)
        {
            CSVERROR result = CSVERROR.SUCCESS;
            switch (name)
            {
                case "AppleID" :
                    if(string.IsNullOrWhiteSpace(value)){
                        result = CSVERROR.EMPTY_APPLEID;
                        break;
                    }
                    try
                    {
                        MailAddress m = new MailAddress(value);
                    }
                    catch(Exception){
                        result = CSVERROR.INVALID_APPLEID;
                    }
                    break;

                case "Password" :
                    if(string.IsNullOrWhiteSpace(value)){
                        result = CSVERROR.EMPTY_PASSWORD;
                    }
                    break;
            }

            return result;

        }

        /// <summary>
        /// テーブルを返す
        /// </summary>
        public string Table()
        {
            // Returns an empty string when there are no data rows, even if a header was read.
            if(_contents.Count == 0)
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table>");

            //ヘッダ行の表示
            sb.AppendLine("<tr>");
            foreach (var h in _header)
            {
                sb.AppendFormat("<th class=\"t_top\">{0}</th>", h);
            }
            sb.AppendLine("</tr>");

            //レコードの表示
            foreach (var c in _contents)
            {
                sb.AppendLine("<tr>");
                foreach (var h in _header)
                {
                    string v = "";
                    if (c.ContainsKey(h))
                    {
                        v = c[h];
                    }
                    sb.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", v);
                }
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// CSV文字列を返す
        /// </summary>
        public string Csv()
        {
            if(_contents.Count == 0)
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder();

            //ヘッダ行の表示
            foreach (var h in _header)
            {
                // Every field is followed by a comma, so a header AppleID,Password becomes
                // "AppleID,Password," and each row gets the same trailing comma. The empty string
                // returned for no rows is what makes Save fail.
                sb.AppendFormat("{0},", CsvField(h));
            }
            sb.AppendLine();

            //レコードの表示
            foreach (var c in _contents)
            {
                foreach (var h in _header)
                {
                    if (c.ContainsKey(h))
                    {
                        sb.AppendFormat("{0},", CsvField(c[h]));
                    }
                    else
                    {
                        sb.AppendFormat(",");
                    }
                    
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// カンマ、引用符、改行を含む値は引用符で囲む
        /// </summary>
        private static string CsvField(string value)
        {
            // Quotes a value only when needed and doubles inner quotes. For example, a,b becomes
            // "a,b" and say "hi" becomes "say ""hi""".
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// CSVとして保存
        /// </summary>
        /// <param name="path">path</param>
        /// <returns>bool true保存成功</returns>
        public bool Save(string path)
        {
            string s = Csv();
            // Returns false without writing when there are no data rows. The output is Shift_JIS,
            // matching what Load reads.
            if (string.IsNullOrEmpty(s)) 
            {
                return false;
            }

            File.WriteAllText(path, s, Encoding.GetEncoding("Shift_JIS"));
            return true;
        }

        public bool CheckBackupDevice(string RestorePointID, string uuid)
        {
            // Fails when Load produced no rows or no header.
            if (_contents.Count == 0)
            {
                return false;
            }
            if (_header.Count == 0)
            {
                return false;
            }

            //ヘッダーの最初をキーにしてチェック
            string csvkey = _header[0];

            string key = "";

            // The first remaining header column decides the match. AppleID lets every device pass.
            // Serial, Name, Tel and IMEI map to the device elements SerialNumber, DeviceName,
            // PhoneNumber and IMEI. Any other first column makes the check fail.
            switch (csvkey)
            {
                case "AppleID":
                    return true;
                case "Serial":
                    key = "SerialNumber";
                    break;
                case "Name":
                    key = "DeviceName";
                    break;
                case "Tel":
                    key = "PhoneNumber";
                    break;
                case "IMEI":
                    key = "IMEI";
                    break;
            }

            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            //修復ポイントのデバイスの取得
            var factory = DeviceManagerFactory.newFactory("RestorePoint");
            // Loads the device list of the given restore point and takes the device with this
            // uuid. Its stream holds XML whose root has the mapped element as a direct child.
            var manager = factory.newManager();
            manager.Set(RestorePointID, false);
            manager.UpdateAll(true);
            var device = manager.Get(uuid);

            StreamReader reader = new StreamReader(device.OpenStream());
            string text = reader.ReadToEnd();
            reader.Close();
            var element = System.Xml.Linq.XElement.Parse(text);
            // The value is compared as an exact, case-sensitive string with the trimmed CSV cell.
            // For example, a Serial cell of X1 matches only <SerialNumber>X1</SerialNumber>.
            string keyval = element.Element(key).Value;

            //CSVにこのキーと値の組み合わせがあるかどうかチェック
            if (_contents.Exists(n => n[csvkey] == keyval))
            {
                return true;
            }

            return false;
        }

        public bool CheckConnectedDevice(string uuid)
        {
            // Reads the same per-device file under .\connected that the backup status action
            // lists; its root element has SerialNumber, DeviceName and PhoneNumber children. A
            // missing file fails the check before any other test.
            string infopath = @".\connected\" + uuid + ".xml";
            if (!File.Exists(infopath))
            {
                return false;
            }

            if (_contents.Count == 0)
            {
                return false;
            }
            if (_header.Count == 0)
            {
                return false;
            }

            //ヘッダーの最初をキーにしてチェック
            string csvkey = _header[0];

            string key = "";

            switch (csvkey)
            {
                case "AppleID":
                    return true;
                case "Serial":
                    key = "SerialNumber";
                    break;
                case "Name":
                    key = "DeviceName";
                    break;
                case "Tel":
                    key = "PhoneNumber";
                    break;
                case "IMEI":
                    key = "IMEI";
                    break;
            }

            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            //接続デバイス情報の取得
            StreamReader reader = new StreamReader(infopath);
            string text = reader.ReadToEnd();
            reader.Close();
            var element = System.Xml.Linq.XElement.Parse(text);
            string keyval = element.Element(key).Value;

            //CSVにこのキーと値の組み合わせがあるかどうかチェック
            if (_contents.Exists(n => n[csvkey] == keyval))
            {
                return true;
            }

            return false;
        }
    }
}
