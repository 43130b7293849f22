using System;
using System.IO;
using Enterprise.Tests.Database;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.DBRepositories;
using WordHost;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// A report closed in a visible Word is recorded in the recent-file history once
    /// its document window is destroyed, if it was saved.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class HistoryTests
    {
        [Theory]
        [InlineData(true, 1L)]
        [InlineData(false, 0L)]
        public void ClosedReport_IsInTheHistoryOnlyWhenSaved(bool save, long rows)
        {
            string dir = Path.Combine(Path.GetTempPath(), "g6_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string copy = Path.Combine(dir, "report.docx");
            File.Copy(SampleReportJob.Sample("report.docx"), copy);
            var app = new Application { Visible = true };
            app.Documents.Open(copy);
            var host = new Host(app);
            host.Connect(new GarteLixAddin());
            host.Run("--type", "x");
            if (save)
            {
                host.Run("--save", null);
            }
            // Closes the document (its window is destroyed), then quits: Word's quit waits for the
            // history save.
            host.Shutdown();

            string db = TestDb.PathBeside<FileInfoRepository>("FileInfo");
            Assert.Equal(rows, File.Exists(db) ? TestDb.Scalar(db, "SELECT COUNT(*) FROM FileHistory WHERE FileFullPath = @p0", copy) : 0L);
            Directory.Delete(dir, true);
        }
    }
}
