/*
 * Checks the two files the add-in keeps beside its DLL. AppParas writes a job to the job file and
 * reads it back, and AppConfig.Init loads an application config found by executable name. Both
 * tests write into the DLL's own folder. The class therefore joins a shared test collection, so it
 * never runs in parallel with other tests that touch those files. Each test removes what it wrote
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Enterprise.Tests.Service;
using GarteLix;
using PRILATO.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Addin
{
    /// <summary>
    /// The files the add-in keeps beside its DLL: the job file that hands a job between processes
    /// (AppParas) and the application settings read at start (AppConfig.Init).
    /// </summary>
    [Collection(StandInService.FilesBesideTheAddIn)]
    public class AddinJobFileTests
    {
        [Fact]
        public void JobFile_RoundTripsStampedWithThisProcess_AndAnEmptyOrMissingFileIsNoJob()
        {
            // ProcessId is set to -1 on purpose: the read-back must carry the current process id,
            // which shows the round trip stamps the job instead of keeping the caller's value.
            var job = new AppParas
            {
                ProcessId = -1,
                OpType = OperationType.CombineWord,
                SymbolCode = "600000",
                ReportDate = new DateTime(2026, 6, 30),
                WordAppProcessIds = new List<int> { 11, 12 },
                CombineProof = new List<bool> { true, false },
                ItemDiffs = new List<ItemDiff>
                {
                    new ItemDiff { Concept = new XmlQualifiedName("Revenue", "http://example.org/gaap"), ContextId = "Current_Duration", Value = "12.5" }
                }
            };
            // Whatever an assertion does, the finally block removes the job file, so no job is
            // left behind for later tests.
            try
            {
                AppParas.Set(job);
                AppParas read = AppParas.Get();

                // This is the -1 written above, replaced by this process's id.
                Assert.Equal(Process.GetCurrentProcess().Id, read.ProcessId);
                Assert.Equal(OperationType.CombineWord, read.OpType);
                Assert.Equal("600000", read.SymbolCode);
                Assert.Equal(new DateTime(2026, 6, 30), read.ReportDate);
                // Assert.Equal compares the lists element by element in order, so both the values
                // and their order must survive the round trip.
                Assert.Equal(new[] { 11, 12 }, read.WordAppProcessIds);
                Assert.Equal(new[] { true, false }, read.CombineProof);
                ItemDiff diff = Assert.Single(read.ItemDiffs);
                Assert.Equal(new XmlQualifiedName("Revenue", "http://example.org/gaap"), diff.Concept);
                Assert.Equal("Current_Duration", diff.ContextId);

                // Set(null) still leaves a file on disk, yet Get reads it as no job. A file
                // without a job and a missing file therefore both give null.
                AppParas.Set(null);
                Assert.True(File.Exists(JobFile()));
                Assert.Null(AppParas.Get());

                AppParas.Set(job);
                // Unlike Set(null), ClearAppParas deletes the file itself.
                AppParas.ClearAppParas();
                Assert.False(File.Exists(JobFile()));
                Assert.Null(AppParas.Get());
            }
            finally
            {
                AppParas.ClearAppParas();
            }
        }

        [Fact]
        public void Settings_SplitTheServerList_AndAMissingSettingFailsWithTheWrappedCause()
        {
            // An empty file with this name and its .config are written beside the DLL, where Init
            // is pointed by the name alone.
            const string exeName = "AddinJobFileTests.exe";
            string exeFile = Path.Combine(DllPathHelper.GetDllLocation(), exeName);
            string configFile = exeFile + ".config";
            // Keys and the server-list separator are the protected strings' numbers.
            var settings = new Dictionary<string, string>
            {
                { "42198", "127.0.0.1:8731" + "41032" + "41032" + "127.0.0.1:8732" + "41032" },
                { "42220", "http://127.0.0.1:8731/web" },
                { "42236", "http://127.0.0.1:8731/wx.png" },
                { "42250", "http://127.0.0.1:8731/qr.png" },
                { "42272", "False" },
                { "42302", "http://127.0.0.1:8731/share" },
                { "42336", "http://127.0.0.1:8731/search" },
                { "42384", "http://127.0.0.1:8731/market" },
            };
            try
            {
                File.WriteAllText(exeFile, "");
                WriteConfig(configFile, settings);
                AppConfig.Init(exeName);
                // The stored value is two addresses with the separator doubled between them and
                // repeated at the end. Exactly two entries come back, so the empty pieces between
                // and after separators are dropped.
                Assert.Equal(new[] { "127.0.0.1:8731", "127.0.0.1:8732" }, AppConfig.ServerUrls);
                Assert.Equal("http://127.0.0.1:8731/web", AppConfig.WebUrl);
                Assert.Equal("False", AppConfig.IsBindingUser);
                Assert.Equal("http://127.0.0.1:8731/market", AppConfig.URLMarketValueExpress);

                // Removing one required key and rewriting the file makes the next Init fail.
                settings.Remove("42250");
                WriteConfig(configFile, settings);
                var error = Assert.Throws<Exception>(() => AppConfig.Init(exeName));
                // The message is one of the protected strings' numbers, and the original failure
                // is kept as the inner exception.
                Assert.Equal("42430", error.Message);
                Assert.IsType<NullReferenceException>(error.InnerException);
            }
            finally
            {
                // Both files are deleted even when an assertion fails, so no config is left beside
                // the DLL.
                File.Delete(configFile);
                File.Delete(exeFile);
            }
        }

        /// <summary>
        /// The job file's path is its configured name joined to the DLL's folder, the same place
        /// AppParas uses.
        /// </summary>
        static string JobFile()
        {
            return Path.Combine(DllPathHelper.GetDllLocation(), AppConfig.AppParaFileName);
        }

        /// <summary>
        /// Builds the minimal configuration/appSettings document with one add element per key and
        /// value. Save overwrites the file, so the second call fully replaces the first config
        /// instead of merging into it.
        /// </summary>
        static void WriteConfig(string path, Dictionary<string, string> settings)
        {
            var doc = new XmlDocument();
            XmlElement appSettings = (XmlElement)doc.AppendChild(doc.CreateElement("configuration")).AppendChild(doc.CreateElement("appSettings"));
            foreach (var kv in settings)
            {
                XmlElement add = doc.CreateElement("add");
                add.SetAttribute("key", kv.Key);
                add.SetAttribute("value", kv.Value);
                appSettings.AppendChild(add);
            }
            doc.Save(path);
        }
    }
}
