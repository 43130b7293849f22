/*
 * Exercises the add-in's import, former-instance import, statement import, clean-document
 * conversion and open-job steps against copies of the shipped samples, placed in a temporary
 * directory owned by the test instance. Because xUnit makes a new instance for every test, each
 * test gets its own Application, its own directory and at most one Host. OpenReport opens a report
 * copy before connecting the host, and Dispose shuts that host down and then removes the
 * directory. The handlers' private steps are reached through CallPrivate by reflection, each fed
 * an AppParas job built in the test instead of a job file or a dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarteLix;
using GarteLix.Addin;
using GarteLix.Addin.RibbonHandlers;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using WordHost;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// Importing an XBRL instance, an earlier instance keeping data, financial statements from
    /// .xlsx, converting a plain document into a report and the job file read when a document
    /// opens, on the shipped DEMOAR sample with the add-in connected as WordHost connects it. Each
    /// test calls the step a dialog feeds instead of the dialog.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class ImportJobTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" format (32 hex digits, no hyphens) gives every test instance its own
        /// folder, so copies from different tests never overwrite each other.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "g2jobs_" + Guid.NewGuid().ToString("N"));
        private readonly Application app = new Application();
        /// <summary>
        /// Stays null when a test never connects a host, which is why Dispose uses the
        /// null-conditional call.
        /// </summary>
        private Host host;

        public ImportJobTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The host is shut down before the directory is deleted, so the copies opened from it
            // are no longer in use by Word at that point.
            host?.Shutdown();
            // A failed delete, such as a file still locked, is swallowed so that cleanup never
            // turns a passing test into a failure.
            try { Directory.Delete(dir, true); } catch { }
        }

        private static string Sample(string name)
        {
            // Walks up from the test assembly's folder, one parent at a time, until a folder that
            // contains "002_GarteLix" is found; the samples lie under its example/samples.
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "002_GarteLix")))
            {
                d = d.Parent;
            }
            return Path.Combine(d.FullName, "002_GarteLix", "example", "samples", name);
        }

        private const string XbrlName = "000001_DEMOAR_20241231000000_1.0.xbrl";

        private string Copy(string name, string targetName = null)
        {
            // targetName lets one sample be copied twice under different names, as the combine
            // test does with report.docx and other.docx; overwrite is on, so a second copy to the
            // same name replaces the first.
            string target = Path.Combine(dir, targetName ?? name);
            File.Copy(Sample(name), target, true);
            return target;
        }

        /// <summary>Opens a copy of the sample report, then connects the add-in (the open job runs for it).</summary>
        private Document OpenReport()
        {
            var doc = app.Documents.Open(Copy("report.docx"));
            host = new Host(app);
            host.Connect(new GarteLixAddin());
            return doc;
        }

        private static string Text(Document doc, string tag)
        {
            // Reads the first control with the tag; First throws when the tag is absent, so a
            // missing control fails the test with an exception rather than an assertion.
            return doc.SelectContentControlsByTag(tag).Cast<ContentControl>().First().Range.Text;
        }

        private static object CallPrivate(Type type, string name, params object[] args)
        {
            // Only static non-public methods are found; a wrong name makes GetMethod return null,
            // and any exception from the step reaches the test wrapped in a
            // TargetInvocationException.
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        [Fact]
        public void ImportXbrl_OverwritesControlsCellsAndTuples()
        {
            var doc = OpenReport();

            // With the third argument false every bound value is replaced: the employees go from
            // 1,250 to 860, the shareholder tuple grows from two rows to three, and the amount
            // 12,000,000.00 gives way to 55,555,555.55.
            Assert.True(ImportXbrl.ImportToCurrentDoc(doc, Copy(XbrlName), false, false));

            Assert.Equal("示例实业股份有限公司", Text(doc, "Item.CompanyName"));
            Assert.Equal("860", Text(doc, "Item.NumberOfEmployees"));
            Assert.Equal(3, doc.SelectContentControlsByTag("Tuple.MajorShareholder").Count);
            Assert.Contains("55,555,555.55", doc.Content.Text);
            Assert.DoesNotContain("12,000,000.00", doc.Content.Text);
        }

        [Fact]
        public void ImportFormerXbrl_FillsOnlyWhatIsEmpty()
        {
            var doc = OpenReport();
            // Only the company name is emptied, so the import that follows has exactly one empty
            // place to fill.
            doc.SelectContentControlsByTag("Item.CompanyName").Cast<ContentControl>().First().Range.Text = "";

            // With the third argument true only empty places are filled: the company name is taken
            // from the instance, while the employees (1,250), the two tuples and 12,000,000.00
            // keep the report's values.
            Assert.True(ImportXbrl.ImportToCurrentDoc(doc, Copy(XbrlName), true, false));

            Assert.Equal("示例实业股份有限公司", Text(doc, "Item.CompanyName"));
            Assert.Equal("1,250", Text(doc, "Item.NumberOfEmployees"));
            Assert.Equal(2, doc.SelectContentControlsByTag("Tuple.MajorShareholder").Count);
            Assert.Contains("12,000,000.00", doc.Content.Text);
        }

        [Fact]
        public void ImportXbrl_TheStatementTypeComesFromTheConsolidatedFlag()
        {
            string xbrl = File.ReadAllText(Sample(XbrlName));
            string Write(string name, string text)
            {
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, text);
                return path;
            }
            string flag = "<demo:IsConsolidatedFinancialStatements contextRef=\"ctx_cur_dur\">{0}</demo:IsConsolidatedFinancialStatements>";
            // The flag is inserted just before the closing root tag, once directly under the root
            // with false and once inside a demo:Demo_Elements group with true, so the step is
            // shown to find the flag at either depth.
            string atRoot = Write("root.xbrl", xbrl.Replace("</xbrli:xbrl>", string.Format(flag, "false") + "</xbrli:xbrl>"));
            string inGroup = Write("group.xbrl", xbrl.Replace("</xbrli:xbrl>",
                "<demo:Demo_Elements>" + string.Format(flag, "true") + "</demo:Demo_Elements></xbrli:xbrl>"));

            // false maps to the parent-company statement name and true to the consolidated one.
            Assert.Equal("母公司财务报表", CallPrivate(typeof(ImportXbrl), "GetFinacialStatement", atRoot));
            Assert.Equal("合并财务报表", CallPrivate(typeof(ImportXbrl), "GetFinacialStatement", inGroup));
            // No flag, or no XML at all: the statement type stays as it is.
            Assert.Null(CallPrivate(typeof(ImportXbrl), "GetFinacialStatement", Sample(XbrlName)));
            // Input that is not XML gives null instead of an exception.
            Assert.Null(CallPrivate(typeof(ImportXbrl), "GetFinacialStatement", Write("bad.xbrl", "not xml")));
        }

        [Fact]
        public void ImportFinancialStatement_WritesTheSheetTableIntoTheBookmarkedTable()
        {
            var doc = OpenReport();
            var type = typeof(ImportFinancialStatement);

            var tables = CallPrivate(type, "ReadTableDataFromXlsx", Copy("statement.xlsx"), true);
            // SetTableData returns how many places it wrote; a positive count together with the
            // sheet's 31,415,926.53 replacing 12,000,000.00 shows that the bookmarked table was
            // filled.
            int written = (int)CallPrivate(type, "SetTableData", doc, tables);

            Assert.True(written > 0);
            Assert.Contains("31,415,926.53", doc.Content.Text);
            Assert.DoesNotContain("12,000,000.00", doc.Content.Text);
        }

        [Fact]
        public void ParseCleanDoc_MakesAReportFromTheTemplateWithTheChosenStatement()
        {
            // The host is connected on a blank document before the clean file is opened, so the
            // add-in is already running when Parse is called.
            host = new Host(app);
            app.Documents.Add();
            host.Connect(new GarteLixAddin());
            // A plain document whose header holds the announcement number.
            string cleanFile = Path.Combine(dir, "clean.docx");
            // The Open XML SDK builds a document whose only section points, by relationship id, to
            // a header holding the announcement number; leaving the using block saves the package
            // before Word opens it.
            using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(cleanFile, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = package.AddMainDocumentPart();
                var header = main.AddNewPart<DocumentFormat.OpenXml.Packaging.HeaderPart>();
                header.Header = new W.Header(new W.Paragraph(new W.Run(new W.Text("公告编号：2025-099"))));
                main.Document = new W.Document(new W.Body(new W.Paragraph(), new W.SectionProperties(new W.HeaderReference { Id = main.GetIdOfPart(header) })));
            }
            var clean = app.Documents.Open(cleanFile);
            // "\r" is Word's paragraph mark, so the body becomes two paragraphs.
            clean.Content.Text = "年度报告\r主要财务数据";
            string template = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "template", "DEMOAR.dotx");

            ParseCleanDoc.Parse(clean, template, "母公司财务报表");

            // Parse makes a new document from the template, so the report is the last one in the
            // collection, and the clean document is left with no content controls.
            var report = app.Documents.Cast<Document>().Last();
            Assert.NotSame(clean, report);
            var info = DocumentInfo.Get(report);
            Assert.True(info.IsReport);
            Assert.Equal("母公司财务报表", info.XbrlInfo.FinacialStatement);
            // The announcement number is the part of the header text after the full-width colon.
            Assert.Equal("2025-099", new PRILATO.Common.XbrlInfo(report).GongGaoBianHao);
            Assert.Equal(0, clean.ContentControls.Count);
        }

        [Fact]
        public void OpenJob_CombineTakesWhatTheMainReportLacks_AndThePartsChosenFromTheSecond()
        {
            var doc = OpenReport();
            // The second report: the sample after an import of the other company's instance.
            string sub = Path.Combine(dir, "sub.docx");
            // The second report is a copy of the same sample after an overwriting import, so it
            // carries 55,555,555.55, 860 and the instance's company name; it is saved as sub.docx
            // and closed before the combine runs.
            var subDoc = app.Documents.Open(Copy("report.docx", "other.docx"));
            ImportXbrl.ImportToCurrentDoc(subDoc, Copy(XbrlName), false, false);
            subDoc.SaveAs2(sub);
            subDoc.Close(false);
            doc.Activate();
            // Word tables and cells are 1-based: this empties row 2, column 2 of the first table.
            PRILATO.Common.WordAddin.WordHelper.SetCellValue(doc.Tables[1].Cell(2, 2), "");
            // The employees' second place is emptied: the main report still holds the fact.
            doc.SelectContentControlsByTag("Item.NumberOfEmployees.Again").Cast<ContentControl>().First().Range.Text = "";

            // The configuration's only part (the report's presentation link) is taken from the second report.
            CallPrivate(typeof(OpenOrNewDocumentHandler), "CombineReport", doc,
                new AppParas { OpType = OperationType.CombineWord, SubFilePath = sub, CombineProof = new List<bool> { false } });

            // Only the places the main report left empty take the second report's values: the
            // emptied cell and the second employees place; the company name and the first
            // employees place keep the main report's own values.
            Assert.Equal("55,555,555.55", PRILATO.Common.WordAddin.WordHelper.GetCellValue(doc.Tables[1].Cell(2, 2)));
            Assert.Equal("演示科技股份有限公司", Text(doc, "Item.CompanyName"));
            Assert.Equal("1,250", Text(doc, "Item.NumberOfEmployees"));
            Assert.Equal("860", Text(doc, "Item.NumberOfEmployees.Again"));
            // The second report is no longer open after the combine, so only the main report
            // remains.
            Assert.Equal(1, app.Documents.Count);
        }

        [Fact]
        public void OpenJob_AReportOfAnOlderVersionIsUpgradedOnYes_IntoANewFileWithItsValues()
        {
            string old = Copy("report_v0.9.docx");
            // SampleReportJob answers the upgrade prompt with "Yes"; exactly one message is
            // expected.
            using (var job = new SampleReportJob(a => a.Documents.Open(old), "Yes"))
            {
                Assert.StartsWith("检测到该定期报告有新的版本，是否升级？", Assert.Single(job.Messages));
                var doc = job.App.ActiveDocument;
                // The upgraded report is written beside the old one under a new name that carries
                // a numbered suffix, while the old file stays as it was.
                Assert.Equal(Path.Combine(dir, "report_v0.9_升级1.docx"), doc.FullName);
                Assert.True(File.Exists(doc.FullName));
                Assert.Equal("1.0", DocumentInfo.Get(doc).XbrlInfo.Version);
                Assert.Equal("演示科技股份有限公司", Text(doc, "Item.CompanyName"));
                Assert.Equal("12,000,000.00", PRILATO.Common.WordAddin.WordHelper.GetCellValue(doc.Tables[1].Cell(2, 2)));
                // The new report's report-info control is bound to its part; the old report is untouched.
                Assert.True(doc.SelectContentControlsByTag("Item.CompanyName")[1].XMLMapping.IsMapped);
                // Single also checks that the old report is open exactly once; Saved true means
                // nothing was changed in it.
                Assert.True(job.App.Documents.Cast<Document>().Single(d => d.FullName == old).Saved);
            }
        }

        [Fact]
        public void OpenJob_CompareImportsMarksTheDifferencesAndLeavesPlainText()
        {
            var doc = OpenReport();
            var diff = new ItemDiff
            {
                Concept = new System.Xml.XmlQualifiedName("CompanyName", "http://xbrl.demo.local/taxonomy/2024-01-01/demo"),
                ContextId = "ctx_cur_dur",
                Value = "上期：演示科技股份有限公司"
            };

            // The diff names the company name fact in ctx_cur_dur; the result adds one Word
            // comment whose text is a fixed prefix followed by the diff's Value, removes every
            // content control and clears the report code, so the document is no longer a report.
            CallPrivate(typeof(OpenOrNewDocumentHandler), "ShowReportCompareReuslt", doc,
                new AppParas { OpType = OperationType.CompareReports, XbrlInstanceFullPath = Copy(XbrlName), ItemDiffs = new List<ItemDiff> { diff } });

            Assert.Equal("该项为差异项，上期：演示科技股份有限公司", Assert.Single(doc.Comments).Text);
            Assert.Equal(0, doc.ContentControls.Count);
            Assert.Contains("示例实业股份有限公司", doc.Content.Text);
            Assert.True(string.IsNullOrEmpty(DocumentInfo.Get(doc).XbrlInfo.ReportCode));
        }

        [Fact]
        public void OpenJob_BuildReportPutsTheChosenStatementsPartAtItsBookmark()
        {
            using (var job = new SampleReportJob())
            {
                // SetXbrlInfo has saved the job's statement type; the mapping's ExtDocParts name the
                // template's building block for it.
                DocumentInfo.Get(job.Doc).XbrlInfo.FinacialStatement = "母公司财务报表";

                CallPrivate(typeof(OpenOrNewDocumentHandler), "BuildReport", job.Doc, new AppParas { OpType = OperationType.BuildReport });

                // The job reports a single success message, and the bookmark holds the
                // parent-company block's text, with no consolidated text anywhere in the document.
                Assert.Equal(new[] { "构建成功" }, job.Messages);
                Assert.Equal("本报告的财务报表为母公司财务报表，仅包括公司本身。", job.Doc.Bookmarks["FinStatements"].Range.Text);
                Assert.DoesNotContain("合并财务报表", job.Doc.Content.Text);
            }
        }

        [Fact]
        public void Open_AReportThatLostTheTemplatesCheckBoxesOffersTheRepair()
        {
            using (var job = new SampleReportJob(a => a.Documents.Open(Copy("report_lost_checkboxes.docx"))))
            {
                // The box is closed (not Yes): nothing is repaired.
                Assert.Equal(new[] { PRILATO.Common.Utils.StringHelper.Get("CheckboxMissingFromOpen") }, job.Messages);
                // The pattern would also match a repaired copy written beside the original, so
                // Single proves that none was made.
                Assert.Single(Directory.GetFiles(dir, "report_lost_checkboxes*"));
            }
        }

        [Fact]
        public void OpenJob_AFileNotWrittenByWordIsDeletedAndIgnored()
        {
            // The add-in is connected first, so the open job runs when job.docx is opened below.
            OpenReport();
            string jobFile = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), AppConfig.AppParaFileName);
            try
            {
                // Set stamps this test runner's process, which is not Word.
                AppParas.Set(new AppParas
                {
                    OpType = OperationType.ImportXBRLInstance,
                    ReportCode = "DEMOAR",
                    XbrlInstanceFullPath = Copy(XbrlName),
                    WordAppProcessIds = new List<int> { System.Diagnostics.Process.GetCurrentProcess().Id }
                });

                // Opening runs the open job, which finds the job file stamped with a process that
                // is not Word; it deletes the file and skips the import, so the company name keeps
                // the sample's value instead of the instance's.
                var doc = app.Documents.Open(Copy("report.docx", "job.docx"));

                Assert.False(File.Exists(jobFile));
                Assert.Equal("演示科技股份有限公司", Text(doc, "Item.CompanyName"));
            }
            finally
            {
                // The job file is cleared even when an assertion fails, so it cannot reach another
                // test's open.
                AppParas.ClearAppParas();
            }
        }

        [Fact]
        public void OpenJob_BuildReportShowsTheJobsReportInfoInTheBoundControl()
        {
            var doc = OpenReport();

            // SetXbrlInfo writes the job's company name into the report, and the bound control
            // shows it while staying mapped.
            CallPrivate(typeof(OpenOrNewDocumentHandler), "SetXbrlInfo", doc,
                new AppParas { OpType = OperationType.BuildReport, ReportCode = "DEMOAR", CompanyName = "新名称股份有限公司" });

            Assert.Equal("新名称股份有限公司", Text(doc, "Item.CompanyName"));
            Assert.True(doc.SelectContentControlsByTag("Item.CompanyName").Cast<ContentControl>().First().XMLMapping.IsMapped);
        }

        [Fact]
        public void Enabled_ImportsNeedAReportAndConversionAPlainDocument()
        {
            var report = OpenReport();
            var plain = app.Documents.Add();
            plain.Content.Text = "普通文档";
            bool Enabled(PRILATO.Common.WordAddin.RibbonHandlerBase h, Document d) =>
                h.GetEnabled(new RibbonControl(h.RibbonIds[0], null, d.ActiveWindow));
            var imports = new PRILATO.Common.WordAddin.RibbonHandlerBase[] { new ImportXbrl(), new ImportFormerXbrl(), new ImportFinancialStatement() };

            Assert.All(imports, h => Assert.True(Enabled(h, report)));
            Assert.All(imports, h => Assert.False(Enabled(h, plain)));
            // Conversion is the reverse of the imports: it is enabled only on a plain document.
            Assert.False(Enabled(new ParseCleanDoc(), report));
            Assert.True(Enabled(new ParseCleanDoc(), plain));
        }
    }
}
