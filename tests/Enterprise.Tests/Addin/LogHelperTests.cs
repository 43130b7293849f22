/*
 * Logs three lines: an error with an exception, an error without one and an info line. Each is
 * tagged with a fresh GUID, so lines left by earlier runs cannot match. The test then reads every
 * file in the sub-folders of the DLL's Logs folder that were last written today. It checks that
 * both errors and the exception text arrived and that the info line did not.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using Xunit;

namespace Enterprise.Tests.Addin
{
    /// <summary>
    /// The add-in's log through Nordalio: lines land where the bug report collects them
    /// (sub-folders of &lt;add-in folder&gt;\Logs written today).
    /// </summary>
    [Collection("Nordalio")]
    public class LogHelperTests
    {
        [Fact]
        public void ErrorReachesTodaysLog_WhereTheBugReportLooks_AndInfoBelowTheLevelDoesNot()
        {
            string marker = Guid.NewGuid().ToString("N");

            // The exception overload writes the formatted message and also the exception's type
            // and message, which the second Contains below checks.
            new InvalidOperationException("boom " + marker).LogErrMsg("导入{0}失败", marker);
            LogHelper.LogErrMsg("映射关系文件不存在{0}", marker + ".rptmap");
            LogHelper.LogInfoMsg("info " + marker);

            string text = ReadTodaysLogs();
            Assert.Contains("导入" + marker + "失败", text);
            Assert.Contains("System.InvalidOperationException: boom " + marker, text);
            Assert.Contains("映射关系文件不存在" + marker + ".rptmap", text);
            // Nordalio's default level is Warning: info lines are not written.
            Assert.DoesNotContain("info " + marker, text);
        }

        /// <summary>The log files as ReportBug.GetLogFiles picks them.</summary>
        static string ReadTodaysLogs()
        {
            string logFolder = Path.Combine(DllPathHelper.GetDllLocation(), "Logs");
            var sb = new StringBuilder();
            foreach (var folder in Directory.GetDirectories(logFolder).Select(d => new DirectoryInfo(d)))
            {
                // Only folders written today are read, the same filter the bug report applies, so
                // older logs are skipped.
                if (folder.LastWriteTime.Date != DateTime.Now.Date)
                    continue;
                foreach (var file in folder.GetFiles())
                {
                    // FileShare.ReadWrite lets the file open while the logger may still hold it
                    // open for writing, which a read-only share would refuse.
                    using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        // Files are read as UTF-8 so that the Chinese text in the messages
                        // compares equal.
                        sb.AppendLine(reader.ReadToEnd());
                    }
                }
            }
            return sb.ToString();
        }
    }
}
