using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using GarteLix;
using GarteLix.MSG;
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
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AddEntry("附件/screenshot.txt", Encoding.UTF8.GetBytes("what the user saw"));
                    zip.AddEntry("Nordalio/Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log", Encoding.UTF8.GetBytes("today's log"));
                    zip.Save(ms);
                    zipBytes = ms.ToArray();
                }

                DataService.LastSucceedUrlIndex = 0;
                Exception error = new Exception("no callback");
                var done = new ManualResetEventSlim();
                new DataService(new[] { service.Address }).ReportBug("user1", "描述 of the bug", zipBytes, ex =>
                {
                    error = ex;
                    done.Set();
                });

                Assert.True(done.Wait(Wait));
                Assert.Null(error);
                string stored = Directory.GetFiles(service.Server.BugReportFolder, "*.zip").Single();
                using (var zip = ZipFile.Read(stored))
                {
                    Assert.Equal("what the user saw", ReadEntry(zip, "附件/screenshot.txt"));
                    Assert.Equal("today's log", ReadEntry(zip, "Nordalio/Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                }
                string note = File.ReadAllText(Path.ChangeExtension(stored, ".txt"));
                Assert.Contains("user1", note);
                Assert.Contains("描述 of the bug", note);
            }
        }

        [Fact]
        public void RefusedConnection_MovesToTheNextServerUrl_AndFailsWhenAllRefuse()
        {
            using (var service = new StandInService())
            {
                DataService.LastSucceedUrlIndex = 0;
                UserServiceInfo info = null;
                Exception error = new Exception("no callback");
                var done = new ManualResetEventSlim();
                new DataService(new[] { StandInService.RefusingAddress(), service.Address }).GetUserServices("user1", (i, ex) =>
                {
                    info = i;
                    error = ex;
                    done.Set();
                });
                Assert.True(done.Wait(Wait));
                Assert.Null(error);
                Assert.Equal(1, DataService.LastSucceedUrlIndex);
                // The stand-in grants no paid service.
                Assert.Equal(VipType.Free, info.VipType);
                Assert.Null(info.ExpireDate);
            }

            DataService.LastSucceedUrlIndex = 0;
            Exception allRefused = null;
            var failed = new ManualResetEventSlim();
            new DataService(new[] { StandInService.RefusingAddress(), StandInService.RefusingAddress() }).GetUserServices("user1", (i, ex) =>
            {
                allRefused = ex;
                failed.Set();
            });
            Assert.True(failed.Wait(Wait));
            Assert.IsAssignableFrom<WebException>(allRefused.InnerException);
            Assert.Equal(0, DataService.LastSucceedUrlIndex);
        }

        [Fact]
        public void SignIn_RefusedByTheService_ComesBackAsItsErrorMessage()
        {
            using (var service = new StandInService())
            {
                DataService.LastSucceedUrlIndex = 0;
                UserInfo user = new UserInfo();
                Guid token = Guid.NewGuid();
                Exception error = null;
                var done = new ManualResetEventSlim();
                new DataService(new[] { service.Address }).UserLogin("User1", "secret", (u, t, ex) =>
                {
                    user = u;
                    token = t;
                    error = ex;
                    done.Set();
                });
                Assert.True(done.Wait(Wait));
                Assert.Null(user);
                Assert.Equal(Guid.Empty, token);
                Assert.Equal("The stand-in service offers no sign-in.", error.Message);
            }
        }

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
