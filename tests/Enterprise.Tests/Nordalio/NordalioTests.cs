/*
 * Three test classes cover the Nordalio logging library. The first checks that NordalioConfig
 * falls back to defaults when its file is missing or unreadable, and that Save round-trips changed
 * values. The second checks how NordalioFileLogger names its files and folders, and how it rotates
 * to zip archives on size or day change. The third checks RARHelper's compress and extract round
 * trip. The config and logger classes share the "Nordalio" collection, so xUnit runs them one at a
 * time; every NordalioConfig they build reads the same file beside the assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Nordalio;
using Nordalio.Config;
using Xunit;

namespace Enterprise.Tests.Nordalio
{
    [Collection("Nordalio")]
    public class NordalioConfigTests
    {
        [Fact]
        public void MissingFileGivesDefaultsAndSaveWritesThemBack()
        {
            // The config file is expected to be named "Warning", beside the Nordalio assembly; it
            // is deleted first so the constructor sees no file.
            string path = Path.Combine(Path.GetDirectoryName(typeof(NordalioConfig).Assembly.Location), "Warning");
            File.Delete(path);

            NordalioConfig config = new NordalioConfig();
            Assert.Equal(path, config.ConfigPath);
            Assert.Equal("Warning", config.LogLevel.Level);
            Assert.Equal("Weekly", config.FolderMode.Mode);
            Assert.Equal(4, config.ConsoleColor.Colors.Count);
            // Constructing a config only reads; defaults are not written to disk until Save.
            Assert.False(File.Exists(path));

            config.FolderMode.Mode = "Daily";
            config.MaxFileSize.MaxSize = "2MB";
            config.Save();

            // A second instance reads the file that Save wrote, which proves the round trip rather
            // than the in-memory values.
            NordalioConfig loaded = new NordalioConfig();
            Assert.Equal("Daily", loaded.FolderMode.Mode);
            Assert.Equal("2MB", loaded.MaxFileSize.MaxSize);
            Assert.Equal(config.LogPath.Path, loaded.LogPath.Path);
            // The four console-colour entries come back in their saved order, so index 3 is Error.
            Assert.Equal(new[] { "Debug", "Information", "Warning", "Error" }, loaded.ConsoleColor.Colors.Select(c => c.Level));
            Assert.Equal("Red", loaded.ConsoleColor.Colors[3].ForegroundColor);
            // Removed so later tests start from defaults again.
            File.Delete(path);
        }

        [Fact]
        public void BrokenFileFallsBackToDefaults()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(NordalioConfig).Assembly.Location), "Warning");
            // Truncated XML: the constructor must fall back to defaults rather than throw.
            File.WriteAllText(path, "<logcb><FolderMode Mode=");
            try
            {
                Assert.Equal("Weekly", new NordalioConfig().FolderMode.Mode);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    [Collection("Nordalio")]
    public class NordalioFileLoggerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test logs into its own temp folder,
        /// which Dispose removes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "nordalio-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Starts from whatever the shared config file gives, or the defaults, then points the
        /// logger at this test's folder with the given mode and size limit.
        /// </summary>
        private NordalioConfig Config(string mode, string maxSize)
        {
            NordalioConfig config = new NordalioConfig();
            config.LogPath.Path = folder;
            config.FolderMode.Mode = mode;
            config.MaxFileSize.MaxSize = maxSize;
            return config;
        }

        [Fact]
        public void WritesLinesWithCallerPrefixToTheModuleFile()
        {
            NordalioFileLogger logger = new NordalioFileLogger(Config("Daily", "1MB"), "Export");
            logger.Open();
            string line = new NordalioCaller("Export", "ExportReport.cs", 42).ToString() + " PDF written" + Environment.NewLine;
            logger.Write(line, true);
            logger.Close();

            // Daily mode puts the files in a folder named yyyyMMdd, and the first file of a module
            // gets index 0.
            string file = Directory.GetFiles(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd"))).Single();
            Assert.EndsWith("_Export_0.log", file);
            string text = File.ReadAllText(file, Encoding.UTF8);
            // The caller prefix renders as "[timestamp] module - file, line" before the message
            // text.
            Assert.Matches(@"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\] Export - ExportReport\.cs, 42 PDF written", text);
        }

        [Fact]
        public void FullFileIsZippedAndANewOneStarted()
        {
            NordalioFileLogger logger = new NordalioFileLogger(Config("Monthly", "1KB"), "Import");
            logger.Open();
            // 1100 one-byte characters exceed a 1KB limit whether it means 1000 or 1024 bytes, so
            // a switch is due.
            logger.Write(new string('x', 1100), true);
            Assert.True(logger.IsNeedSwitch());
            logger.Switch();
            logger.Write("after the switch", true);
            logger.Close();

            // In Monthly mode the files go into a folder named by the day of the month, without a
            // leading zero.
            string day = Path.Combine(folder, DateTime.Now.Day.ToString());
            string[] names = Directory.GetFiles(day).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(2, names.Length);
            Assert.EndsWith("_Import_0.zip", names[0]);
            Assert.EndsWith("_Import_1.log", names[1]);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(day, names[0])))
            {
                // The archive holds the rotated log as its only entry, under the original _0.log
                // name.
                Assert.EndsWith("_Import_0.log", zip.Entries.Single().Name);
            }
            // A restarted logger goes on in the last file; a new _0 would overwrite the archive later.
            NordalioFileLogger restarted = new NordalioFileLogger(Config("Monthly", "1KB"), "Import");
            restarted.Open();
            restarted.Close();
            // Open on a restarted logger must add no file, so the folder listing is unchanged.
            Assert.Equal(names, Directory.GetFiles(day).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void NewDayIsDetectedAndMovesToThatDaysFolder()
        {
            NordalioFileLogger logger = new NordalioFileLogger(Config("Daily", "1MB"), "Day");
            logger.Open();
            NordalioData tomorrow = new NordalioData { LogTime = DateTime.Now.AddDays(1) };
            // A record with default fields does not trigger a switch; one dated tomorrow does.
            Assert.False(logger.IsNeedSwitch(new NordalioData()));
            Assert.True(logger.IsNeedSwitch(tomorrow));
            logger.Switch(tomorrow);
            logger.Close();

            // The switch archives today's log as a zip and starts a new log in tomorrow's folder.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd")), "*.zip"));
            Assert.Single(Directory.GetFiles(Path.Combine(folder, tomorrow.LogTime.ToString("yyyyMMdd")), "*.log"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }

    public class RARHelperTests
    {
        [Fact]
        public void CompressesAndExtractsThroughTheArchiver()
        {
            // The archiver executable is expected beside the test assembly and is registered under
            // the App Paths key before RARHelper is asserted to exist.
            string winrar = Path.Combine(Path.GetDirectoryName(typeof(RARHelperTests).Assembly.Location), "WinRAR.exe");
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe"))
            {
                key.SetValue("", winrar);
            }
            string work = Path.Combine(Path.GetTempPath(), "rar-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(work, "report.log"), "日志");

            Assert.True(RARHelper.Exists());
            Assert.True(RARHelper.CompressRAR(work, "report.log", "logs.rar"));
            // The archive name gets a suffix after "logs", so the test finds it by pattern; the
            // source log is removed after compression.
            string archive = Directory.GetFiles(work, "logs-*.rar").Single();
            Assert.False(File.Exists(Path.Combine(work, "report.log")));

            string target = Path.Combine(work, "out");
            // Extraction into a folder that does not exist yet must recreate the log with its
            // non-ASCII text intact.
            Assert.True(RARHelper.unCompressRAR(target, archive));
            Assert.Equal("日志", File.ReadAllText(Path.Combine(target, "report.log")));
            Directory.Delete(work, true);
        }
    }
}
