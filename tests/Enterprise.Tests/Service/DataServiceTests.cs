using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GarteLix;
using Ionic.Zip;
using Xunit;

namespace Enterprise.Tests.Service
{
    /// <summary>
    /// GarteLix.DataService through the ServiceStack stand-in against the stand-in service on
    /// 127.0.0.1. DataService remembers the last good URL in a static, so each test resets it.
    /// </summary>
    public class DataServiceTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        [Fact]
        public void BugReport_ArrivesWithAttachmentAndLogsInTheZip()
        {
            using (var service = new StandInService())
            {
                // The zip as ReportBug.SendBugReport builds it: attachments under one folder,
                // each log file under "<log subfolder>\Logs".
                byte[] zipBytes;
                using (var zip = new ZipFile())
                using (var ms = new MemoryStream())
                {
                    // Entry names with non-ASCII characters are written in UTF-8 only where
                    // needed, so 附件 reads back under the same name.
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AddEntry("附件/screenshot.txt", Encoding.UTF8.GetBytes("what the user saw"));
                    zip.AddEntry("Nordalio/Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log", Encoding.UTF8.GetBytes("today's log"));
                    zip.Save(ms);
                    zipBytes = ms.ToArray();
                }

                // Reset so the call starts at the first address, whatever an earlier test left in
                // the static.
                DataService.LastSucceedUrlIndex = 0;
                // Starting non-null means the Assert.Null below only passes if the callback ran
                // and reported success.
                Exception error = new Exception("no callback");
                var done = new ManualResetEventSlim();
                new DataService(new[] { service.Address }).ReportBug("user1", "描述 of the bug", zipBytes, ex =>
                {
                    error = ex;
                    done.Set();
                });

                // Bounded wait, so a callback that never arrives fails the test instead of hanging
                // it.
                Assert.True(done.Wait(Wait));
                Assert.Null(error);
                string stored = Directory.GetFiles(service.Server.BugReportFolder, "*.zip").Single();
                using (var zip = ZipFile.Read(stored))
                {
                    Assert.Equal("what the user saw", ReadEntry(zip, "附件/screenshot.txt"));
                    Assert.Equal("today's log", ReadEntry(zip, "Nordalio/Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                }
                // The service stores the user and description in a .txt of the same name beside
                // the zip.
                string note = File.ReadAllText(Path.ChangeExtension(stored, ".txt"));
                Assert.Contains("user1", note);
                Assert.Contains("描述 of the bug", note);
            }
        }

        /// <summary>
        /// Entries were written as UTF-8 bytes, so they are decoded the same way.
        /// </summary>
        static string ReadEntry(ZipFile zip, string name)
        {
            using (var ms = new MemoryStream())
            {
                zip[name].Extract(ms);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
