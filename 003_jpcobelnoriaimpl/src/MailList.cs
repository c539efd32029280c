/*
 * Parses a Shift_JIS comma-delimited file into a table keyed by its first column, and stores that
 * table as XML in the appleid folder under the program directory. Init fills the table and, when
 * it fails, records which check failed and at which row and column. Save writes the table to disk,
 * the static Load reads it back, and the static Clear deletes the stored file. Table renders the
 * rows as HTML, and Keys exposes the first-column values. Only Init sets the error, row and column
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using Microsoft.VisualBasic.FileIO;

using jp.co.belnoria.ws;

using Util;

namespace jp.co.belnoria.impl
{
	/// <summary>
	/// Reasons Init reports through ImportError when it returns false.
	/// </summary>
	public enum PCImportError
	{
		NotFound, NoHeader, DuplicateHeader, Count, DuplicateKey, InvalidFormat, InvalidEnum
	}

	[DataContract(Namespace = "")]
	public class MailList
	{
		const string xmlFile = "appleid\\list.xml";

		/// <summary>
		/// Maps each first-column value to a dictionary from each other non-empty header name to
		/// that row's cell. Only this field and _keyname are serialized, so an instance from Load
		/// has default error, row and column values.
		/// </summary>
		[DataMember]
		Dictionary<string, Dictionary<string, string>> _contents;
		[DataMember]
		string _keyname;
		
		/// <summary>
		/// Defaults to NotFound, the enum's zero value, so it reads NotFound even before any
		/// failure.
		/// </summary>
		PCImportError _csvr;
		
		/// <summary>
		/// Counts records read so far, header included, so after a failure it is the 1-based number
		/// of the failing record.
		/// </summary>
		int _row;
		/// <summary>
		/// 1-based index of the last cell stored for the current row. It is reset to 0 for each
		/// row, so a Count or DuplicateKey failure reports 0.
		/// </summary>
		int _column;
		
		Dictionary<string, string> _itemname;
		
		public string Keyname
		{
			get
			{
				return _keyname;
			}
		}
		
		public Dictionary<string, string> Values(string keyvalue)
		{
			if (_contents.ContainsKey(keyvalue))
			{
				return _contents[keyvalue];
			}
			else
			{
				return null;
			}
		}
		
		public PCImportError ImportError
		{
			get
			{
				return _csvr;
			}
		}
		
		public int Row
		{
			get
			{
				return _row;
			}
		}
		
		public int Column
		{
			get
			{
				return _column;
			}
		}
		
		public MailList()
		{
			_contents = new Dictionary<string, Dictionary<string, string>>();
		}


		/// <summary>
		/// Reads "key;name" pairs from the items file. Only lines containing a semicolon count,
		/// fields after the second are ignored, and a repeated key makes Add throw.
		/// </summary>
		private void ReadItemFile()
		{
			_itemname = new Dictionary<string, string>();
			string csv = Path.Combine(Util.Application.GetProgramDirectory(), "appleid", "items");
			string[] rows = File.ReadAllLines(csv);
			foreach (string r in rows)
			{
				if (!string.IsNullOrEmpty(r))
				{
					if (r.Contains(";"))
					{
						string[] temps = r.Split(new char[] { ';' });
						_itemname.Add(temps[0], temps[1]);
					}
				}
			}
		}


		/// <summary>
		/// Stops at the first failed check, leaving the rows already accepted in _contents.
		/// _contents is not reset here, so a second call on the same instance fails with
		/// DuplicateKey. A file with no records returns true with an empty table and a null
		/// Keyname.
		/// </summary>
		public bool Init(string csvfile)
		{
			_row = 0;
			_column = 0;
			
			if (!File.Exists(csvfile))
			{
				_csvr = PCImportError.NotFound;
				return false;
			}
						
			using (var tfp = new TextFieldParser(csvfile, Encoding.GetEncoding("Shift_JIS")))
			{
				tfp.TextFieldType = FieldType.Delimited;
				tfp.SetDelimiters(",");

				// ヘッダ
				if (!tfp.EndOfData)
				{
					string[] headers = tfp.ReadFields();
					_row++;
				
					if (headers.Length < 1)
					{
						_csvr = PCImportError.NoHeader;
						return false;
					}
					// Distinct compares the strings exactly, so headers "a,b,a" give 3 against 2
					// and fail. Two empty headers also count as duplicates.
					if (headers.Length != headers.Distinct().Count())
					{
						_csvr = PCImportError.DuplicateHeader;
						return false;
					}
					
					_keyname = headers[0];

					// データ
					while (!tfp.EndOfData)
					{
						string[] cells = tfp.ReadFields();
						_row++;
						_column = 0;
					
						// 列数チェック
						if (cells.Length != headers.Length)
						{
							// Every record needs exactly the header's field count. For example, a
							// 2-cell row under 3 headers fails here with Column still 0.
							_csvr = PCImportError.Count;
							return false;
						}
					
						// 重複チェック
						string ikey = cells[0];
						// The default string comparer is ordinal and case-sensitive, so "A" and
						// "a" are distinct keys.
						if (_contents.ContainsKey(ikey))
						{
							_csvr = PCImportError.DuplicateKey;
							return false;
						}
					
						Dictionary<string, string> values = new Dictionary<string, string>();
						// The loop starts at 1 because column 0 is the key. Columns with an empty
						// header are dropped, so their cells never reach Values or Table.
						for (int j = 1; j < cells.Length; j++)
						{
							if (!string.IsNullOrEmpty(headers[j]))
							{
								_column = j + 1;
								values.Add(headers[j], cells[j]);
							}
						}
					
						// A row is added only after all of its checks pass.
						_contents.Add(ikey, values);
					}
				}
			}

			return true;
		}
		
		/// <summary>
		/// Creates the folder first so serialization has somewhere to write. It returns true
		/// whenever no exception is thrown.
		/// </summary>
		public bool Save()
		{
			string tpl = Util.Application.GetProgramDirectory();
			string xmlDir = Path.Combine(tpl, "appleid");
			if (!Directory.Exists(xmlDir))
			{
				Directory.CreateDirectory(xmlDir);
			}
			Serializer<MailList>.Serialize2(this, Path.Combine(tpl, xmlFile));
			
			return true;
		}

		public static MailList Load()
		{
			return Serializer<MailList>.Deserialize2(Path.Combine(Util.Application.GetProgramDirectory(), xmlFile));
		}

		public static void Clear()
		{
			string path = Path.Combine(Util.Application.GetProgramDirectory(), xmlFile);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		
		/// <summary>
		/// Header names come from the first row's value names. Init adds the same names in header
		/// order to every row, so the cells line up with them.
		/// </summary>
		public string Table()
		{
			if (_contents.Count == 0)
			{
				return string.Empty;
			}
			
			List<string> headers = new List<string>();
			headers.Add(Keyname);
			Dictionary<string, string> values = _contents.Values.First();
			foreach (string k in values.Keys)
			{
				headers.Add(k);
			}
			
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<table class=\"t_ellipsis\">");
			sb.AppendLine("<tr>");
			foreach (string h in headers)
			{
				// One encoded value fills both the title attribute and the cell text.
				sb.AppendFormat("<th class=\"t_top\" title=\"{0}\" width=\"150\">{0}</th>", System.Net.WebUtility.HtmlEncode(h));
			}
			sb.AppendLine("</tr>");
			foreach (var v in _contents)
			{
				sb.AppendLine("<tr>");
				sb.AppendFormat("<td class=\"t_line01 no_img\" title=\"{0}\">{0}</td>", System.Net.WebUtility.HtmlEncode(v.Key));
				foreach (var v2 in v.Value)
				{
					sb.AppendFormat("<td class=\"t_line04 no_img\" title=\"{0}\">{0}</td>", System.Net.WebUtility.HtmlEncode(v2.Value));
				}
				sb.AppendLine("</tr>");
			}
			
			sb.AppendLine("</table>");
			
			return sb.ToString();
		}

		public IEnumerable<string> Keys
		{
			get
			{
				return _contents.Keys;
			}
		}
	}
}
