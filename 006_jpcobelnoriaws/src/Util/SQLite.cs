using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Util
{
    /// <summary>One connection to a SQLite file; exist tells whether the file was there before it was opened.</summary>
    public class SQLite
    {
        private readonly SQLiteConnection connection;

        public bool exist { get; private set; }

        public SQLite(string path)
        {
            exist = File.Exists(path);
            connection = new SQLiteConnection("Data Source=" + path);
            connection.Open();
        }

        /// <summary>The rows, read in full, so that a reader left open holds no lock on the file.</summary>
        public DbDataReader Select(string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table.CreateDataReader();
            }
        }

        public void Execute(string sql, out int rows)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                rows = command.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            connection.Close();
        }
    }
}
