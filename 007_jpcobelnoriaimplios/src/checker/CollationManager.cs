/*
 * Imports a CSV into a CollationList and keeps it both in one static field shared by all instances
 * and in a binary file under conf. The import checks the header, then each row, and stops at the
 * first problem; Row and Column then give its 1-based place, with 0 for a whole line or none, and
 * ImportError gives its kind. A failed import leaves the current list and the file as they were.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.device;
using Util;

namespace jp.co.belnoria.impl.ios.checker
{
    /// <summary>
    /// Imports the collation list from a Shift_JIS CSV, keeps it in conf\collation.dat and checks
    /// the devices of the Default device manager against it.
    /// </summary>
    public class CollationManager : ICheckerManager
    {
        private const string listFile = @".\conf\collation.dat";
        private static CollationList _current;
        private int _row;
        private int _column;
        private ImportError _error;

        public int Row { get { return _row; } }
        public int Column { get { return _column; } }
        public ImportError ImportError { get { return _error; } }

        public IChecker Current
        {
            // Read lazily from the file on first use; stays null while no list has been imported.
            get { return _current ?? (_current = Read()); }
        }

        private static CollationList Read()
        {
            return File.Exists(listFile) ? Serializer<CollationList>.DeserializeBin(listFile) : null;
        }

        public void Load()
        {
            _current = Read();
            if (_current != null)
            {
                // Rechecking every device and saving again stores the fresh per-device records
                // together with the list.
                DeviceManagerFactory.newFactory().newManager().CheckAll(_current);
                Serializer<CollationList>.SerializeBin(_current, listFile);
            }
        }

        public bool Load(string path, string name)
        {
            _row = 0;
            _column = 0;
            if (!File.Exists(path))
            {
                return Fail(ImportError.NotFound);
            }
            var contents = new Dictionary<string, Dictionary<string, string>>();
            string[] headers;
            using (var parser = new TextFieldParser(path, Encoding.GetEncoding("Shift_JIS")))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.SetDelimiters(",");
                if (parser.EndOfData)
                {
                    return Fail(ImportError.NoHeader);
                }
                headers = parser.ReadFields().Select(n => n.Trim()).ToArray();
                _row++;
                // Headers are compared exactly after trimming; "Tel,Tel" fails here with Row 1 and
                // Column 0.
                if (headers.Length != headers.Distinct().Count())
                {
                    return Fail(ImportError.DuplicateHeader);
                }
                for (_column = 1; _column <= headers.Length; _column++)
                {
                    if (XPathNamer.GetXPath(headers[_column - 1]) == null)
                    {
                        return Fail(ImportError.InvalidHeader);
                    }
                }
                // Reset because a passing header loop leaves _column one past the last header.
                _column = 0;
                while (!parser.EndOfData)
                {
                    string[] cells = parser.ReadFields();
                    _row++;
                    // A short or long row fails with Column 0, as in row 2 of a "Tel,AppleID" list
                    // that has a single cell.
                    if (cells.Length != headers.Length)
                    {
                        return Fail(ImportError.Count);
                    }
                    for (_column = 1; _column <= cells.Length; _column++)
                    {
                        if (!CsvValidation.Do(headers[_column - 1], cells[_column - 1]))
                        {
                            return Fail(ImportError.InvalidFormat);
                        }
                    }
                    // Column 1 marks the key cell for a duplicate-key failure.
                    _column = 1;
                    // Keys count as duplicates after normalization: "090-1111-0001" and
                    // "09011110001" collide.
                    if (contents.Keys.Any(n => ValueNomalization.Do(headers[0], n) == ValueNomalization.Do(headers[0], cells[0])))
                    {
                        return Fail(ImportError.DuplicateKey);
                    }
                    // The first cell is the key and is stored raw; columns 1 to Length-1 become
                    // the expected items, so a one-column list has empty rows.
                    contents.Add(cells[0], Enumerable.Range(1, cells.Length - 1).ToDictionary(n => headers[n], n => cells[n]));
                }
            }
            // The first header names the key item that Result normalizes and looks up with.
            _current = new CollationList(path, name, headers[0], contents);
            Serializer<CollationList>.SerializeBin(_current, listFile);
            return true;
        }

        private bool Fail(ImportError error)
        {
            _error = error;
            return false;
        }
    }
}
