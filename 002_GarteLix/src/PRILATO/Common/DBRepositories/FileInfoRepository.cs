using PRILATO.Common.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// The recent-file history, in &lt;dll&gt;\FileInfo.csb.config\FileInfo.csb; the main program
    /// reads it when the add-in tells it a file was saved. Each file is recorded once.
    /// </summary>
    public class FileInfoRepository
    {
        private const string Name = "FileInfo";

        private static readonly ScriptDBUpdater Schema = new ScriptDBUpdater(
            "CREATE TABLE FileHistory (FileFullPath TEXT NOT NULL PRIMARY KEY, LastAccessTime DATETIME NOT NULL, " +
            "ReportCode TEXT, ReportDate DATETIME, SN TEXT, ReportYear INTEGER, WordTemplateName TEXT, SymbolCode TEXT, SymbolName TEXT)");

        /// <summary>
        /// Records the file, replacing its earlier entry.
        /// </summary>
        public void Add(FileHistory history)
        {
            using (var conn = LocalDB.Open(Name, Schema))
                Insert(conn, history);
        }

        /// <summary>
        /// Repairs a damaged history file: the entries SQLite can still read are kept, the damaged
        /// file is moved aside as FileInfo.csb_损坏文件备份_&lt;yyyyMMddHHmmss&gt;.csb, and a new file
        /// receives the kept entries.
        /// </summary>
        public void RepairDB()
        {
            var kept = new List<FileHistory>();
            try
            {
                using (var conn = LocalDB.Open(Name, Schema))
                    kept = conn.Query("SELECT FileFullPath, LastAccessTime, ReportCode, ReportDate, SN, ReportYear, WordTemplateName, SymbolCode, SymbolName FROM FileHistory",
                        r => new FileHistory
                        {
                            FileFullPath = r.GetString(0),
                            LastAccessTime = r.GetDateTime(1),
                            XbrlInfo = new XBRLInfo
                            {
                                ReportCode = r.IsDBNull(2) ? null : r.GetString(2),
                                ReportDate = r.IsDBNull(3) ? default(DateTime) : r.GetDateTime(3),
                                SN = r.IsDBNull(4) ? null : r.GetString(4),
                                ReportYear = r.IsDBNull(5) ? 0 : r.GetInt32(5),
                                WordTemplateName = r.IsDBNull(6) ? null : r.GetString(6),
                                SymbolCode = r.IsDBNull(7) ? null : r.GetString(7),
                                SymbolName = r.IsDBNull(8) ? null : r.GetString(8),
                            }
                        });
            }
            catch (Exception)
            {
                // Nothing readable is left; the new file starts empty.
            }

            string path = LocalDB.GetPath(Name);
            if (File.Exists(path))
                File.Move(path, path + "_损坏文件备份_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csb");

            using (var conn = LocalDB.Open(Name, Schema))
                foreach (var history in kept)
                    Insert(conn, history);
        }

        private static void Insert(DBConnection conn, FileHistory h)
        {
            var x = h.XbrlInfo;
            conn.Execute("INSERT OR REPLACE INTO FileHistory (FileFullPath, LastAccessTime, ReportCode, ReportDate, SN, ReportYear, WordTemplateName, SymbolCode, SymbolName) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                h.FileFullPath, h.LastAccessTime, x.ReportCode, x.ReportDate, x.SN, x.ReportYear, x.WordTemplateName, x.SymbolCode, x.SymbolName);
        }
    }
}
