using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// The variables VariableTransport passes between the Word and Excel add-ins, kept in an SQLite
    /// file beside this library: &lt;dll&gt;\OfficeInterope.csb.config\OfficeInterope.csb. Both
    /// add-ins load this one library from the install folder, so its folder is the place both
    /// processes share (as the add-in's file history beside the add-in is read by the main program).
    /// The file and its table are created when missing.
    /// </summary>
    public class OfficeInteropeRepository
    {
        /// <summary>
        /// Lock for saves within this process.
        /// </summary>
        public static readonly object SyncRoot = new object();

        private static string GetPath()
        {
            // Under shadow copying the assembly runs from a cache folder, so the app base
            // directory is used instead (as the add-in's DllPathHelper does).
            string dir = AppDomain.CurrentDomain.ShadowCopyFiles
                ? AppDomain.CurrentDomain.BaseDirectory
                : Path.GetDirectoryName(typeof(OfficeInteropeRepository).Assembly.Location);
            return Path.Combine(dir, "OfficeInterope.csb.config", "OfficeInterope.csb");
        }

        private static SqliteConnection Open()
        {
            string path = GetPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            try
            {
                conn.Open();
                using (var cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS OfficeInterope (VariableName TEXT NOT NULL PRIMARY KEY, VariableValue TEXT)", conn))
                    cmd.ExecuteNonQuery();
                return conn;
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        public List<OfficeInterope> GetAllOfficeInteropes()
        {
            var list = new List<OfficeInterope>();
            using (var conn = Open())
            using (var cmd = new SqliteCommand("SELECT VariableName, VariableValue FROM OfficeInterope", conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    list.Add(new OfficeInterope
                    {
                        VariableName = reader.GetString(0),
                        VariableValue = reader.IsDBNull(1) ? null : reader.GetString(1),
                    });
            }
            return list;
        }

        /// <summary>
        /// Stores each given variable, replacing the stored value of the same name; other stored
        /// variables stay.
        /// </summary>
        public void SaveAllOfficeInteropes(List<OfficeInterope> interopes)
        {
            using (var conn = Open())
            using (var tran = conn.BeginTransaction())
            {
                foreach (var item in interopes)
                {
                    using (var cmd = new SqliteCommand("INSERT OR REPLACE INTO OfficeInterope (VariableName, VariableValue) VALUES (@name, @value)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@name", item.VariableName);
                        cmd.Parameters.AddWithValue("@value", (object)item.VariableValue ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
        }
    }
}
