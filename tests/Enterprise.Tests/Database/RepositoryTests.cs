/*
 * Checks the local repositories that keep data in database files, which TestDb reads back with
 * plain SQL. Key-value settings must survive new repository instances, and a damaged file-history
 * database must be moved aside and renewed. Each test deletes its database folder first, so it
 * starts with no file. The collection attribute keeps these tests from running alongside others
 * that use the same files.
 */
using PRILATO.Common.DBRepositories;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Enterprise.Tests.Database
{
    [Collection("LocalDatabase")]
    public class RepositoryTests
    {
        private static readonly string FileInfoDb = TestDb.PathBeside<FileInfoRepository>("FileInfo");

        /// <summary>
        /// Builds one history entry whose report info carries the report code that the repair test
        /// later reads back from the ReportCode column.
        /// </summary>
        private static FileHistory History(string path, DateTime time)
        {
            return new FileHistory
            {
                FileFullPath = path,
                LastAccessTime = time,
                XbrlInfo = new XBRLInfo { ReportCode = "NDBG", ReportDate = new DateTime(2024, 4, 20), ReportYear = 2023, SymbolCode = "600000" },
            };
        }

        [Fact]
        public void SettingIsReadBackAfterReopening()
        {
            TestDb.Delete(TestDb.PathBeside<KeyValueRepository>("KeyValue"));

            // On a fresh file, a key that was never set reads as null.
            Assert.Null(new KeyValueRepository().GetValue(UserSettingKeys.ShowDocumentMap));
            new KeyValueRepository().SetValue(UserSettingKeys.ShowDocumentMap, "False");
            // A second SetValue on the same key replaces the first value, so only "True" is read
            // back.
            new KeyValueRepository().SetValue(UserSettingKeys.ShowDocumentMap, "True");
            new KeyValueRepository().SetValue("RecoverSectionPromptDisabled", "True");

            // Every call uses a new repository instance, so the values can only come from the
            // file.
            Assert.Equal("True", new KeyValueRepository().GetValue(UserSettingKeys.ShowDocumentMap));
            Assert.Equal("True", new KeyValueRepository().GetValue("RecoverSectionPromptDisabled"));
        }

        [Fact]
        public void CorruptFileHistoryIsMovedAsideAndRenewed()
        {
            TestDb.Delete(FileInfoDb);
            Directory.CreateDirectory(Path.GetDirectoryName(FileInfoDb));
            // 4096 bytes of 'x' are not a valid database file, so the next Add fails.
            File.WriteAllBytes(FileInfoDb, Encoding.ASCII.GetBytes(new string('x', 4096)));

            // DocumentCloseHandler repairs only when the inner message says the file is damaged.
            var ex = Assert.ThrowsAny<Exception>(() => new FileInfoRepository().Add(History("/reports/a.docx", DateTime.Now)));
            Assert.Contains("文件系统错误，数据库已损坏", ex.InnerException.Message);

            // RepairDB keeps the damaged bytes as a backup beside the database, and the following
            // Add then writes to a new database that holds one row.
            new FileInfoRepository().RepairDB();
            new FileInfoRepository().Add(History("/reports/a.docx", DateTime.Now));

            Assert.Equal(1L, TestDb.Scalar(FileInfoDb, "SELECT COUNT(*) FROM FileHistory"));
            var backups = Directory.GetFiles(Path.GetDirectoryName(FileInfoDb), "FileInfo.csb_损坏文件备份_*.csb");
            // Exactly one backup matches the pattern, and it holds the damaged bytes unchanged.
            Assert.Equal(new string('x', 4096), File.ReadAllText(Assert.Single(backups)));
        }

        [Fact]
        public void RepairKeepsTheEntriesStillReadable()
        {
            TestDb.Delete(FileInfoDb);
            new FileInfoRepository().Add(History("/reports/a.docx", new DateTime(2024, 5, 1)));

            // Repairing a readable database keeps its rows: the report code written by Add is
            // still found by its path.
            new FileInfoRepository().RepairDB();

            Assert.Equal("NDBG", TestDb.Scalar(FileInfoDb, "SELECT ReportCode FROM FileHistory WHERE FileFullPath = @p0", "/reports/a.docx"));
        }
    }
}
