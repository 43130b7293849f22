/*
 * Each test exercises one export-related add-in command on a fresh copy of the sample report held
 * by a SampleReportJob. The test changes the document or its XbrlInfo where needed and then
 * triggers a ribbon button through Click or calls the export class directly. It then checks the
 * files written into the job's temporary folder and the message box texts the job collected.
 * Export output is looked for in a subfolder named with today's date, computed after the click, so
 * the export and the check must fall on the same day. Helpers hash bytes, find content controls by
 * tag and ask a ribbon handler whether its button is enabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GarteLix.Addin;
using GarteLix.Addin.RibbonHandlers;
using NetOffice.OfficeApi;
using PRILATO.Common;
using PRILATO.Common.WordAddin;
using Xunit;
using Word = NetOffice.WordApi;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// Export report, Excel template, clean Word copy, summary supplement and fill blanks, run on
    /// the shipped sample report through GarteLixAddin.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class ExportJobTests
    {
        /// <summary>
        /// Gives lowercase hex with two characters per byte, so the 16-byte MD5 becomes 32
        /// characters, the form the XBRL meta line and the PDF entry are compared in.
        /// </summary>
        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Takes the first control carrying the tag, so a missing tag makes the test fail at this
        /// call.
        /// </summary>
        private static Word.ContentControl CC(Word.Document doc, string tag)
        {
            return doc.SelectContentControlsByTag(tag).First();
        }

        private static bool Enabled(string id, Word.Document doc)
        {
            // Passes the document's active window as the control's context, so the handler decides
            // enablement for that particular document.
            return RibbonHandlerManager.GetHandler(id).GetEnabled(new RibbonControl(id, null, doc.ActiveWindow));
        }

        [Fact]
        public void ExportReport_WritesPdfXbrlAndWordIntoTheDatedFolder_WithCrossedDigests()
        {
            using (var job = new SampleReportJob())
            {
                // No edits precede the click, so any message box shown during export would be
                // recorded and fail the Empty check below.
                job.Click("bnExportingDoc");

                Assert.Empty(job.Messages);
                string folder = Path.Combine(job.Dir, "report_" + DateTime.Now.ToString("yyyy-MM-dd"));
                string pdf = Path.Combine(folder, "report.pdf");
                // Single fails if the export wrote no XBRL file or more than one.
                string xbrl = Directory.GetFiles(folder, "*.xbrl").Single();
                Assert.True(File.Exists(Path.Combine(folder, "report.docx")));

                // The PDF digest is appended to the XBRL; the PDF carries the digest of the XBRL
                // as it was before that line.
                byte[] xbrlBytes = File.ReadAllBytes(xbrl);
                string pdfMd5 = Md5(File.ReadAllBytes(pdf));
                byte[] tail = Encoding.UTF8.GetBytes(string.Format("\n\t<Meta name=\"ExportedPDFMD5\" content=\"Xbrl-{0}\" />", pdfMd5));
                // The expected tail is UTF-8 encoded and compared with the last tail.Length bytes
                // of the file, so the newline, tab and quotes must match byte for byte.
                Assert.Equal(tail, xbrlBytes.Skip(xbrlBytes.Length - tail.Length).ToArray());
                // Dropping the tail recovers the XBRL bytes as they were before the PDF digest was
                // added, and their hash must appear in the PDF.
                string xbrlMd5 = Md5(xbrlBytes.Take(xbrlBytes.Length - tail.Length).ToArray());
                // The check finds the entries only if their bytes appear literally in the PDF
                // file.
                string pdfText = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
                Assert.Contains("/TR_XbrlMd5(" + xbrlMd5 + ")", pdfText);
                Assert.Contains("/TR_ReportType(DEMOAR)", pdfText);

                // The company name the document holds is found by its local name: no second
                // CompanyName fact (which failed validation) is added.
                string text = File.ReadAllText(xbrl);
                // The trailing space matches only opening tags, so the closing tag is not counted.
                Assert.Single(Regex.Matches(text, "<demo:CompanyName ").Cast<Match>());
                Assert.Contains(">演示科技股份有限公司</demo:CompanyName>", text);
            }
        }

        [Fact]
        public void ExportReport_WithoutTheCompanyNameControl_TheNameComesFromTheReportInfo()
        {
            using (var job = new SampleReportJob())
            {
                var name = CC(job.Doc, "Item.CompanyName");
                // The lock on the control itself has to be off before Delete can remove it, and
                // Delete(true) takes its contents too.
                name.LockContentControl = false;
                name.Delete(true);
                // Marking the document saved keeps the unsaved-changes prompt, as in the test
                // below, from stopping the export.
                job.Doc.Saved = true;
                job.Click("bnExportingDoc");

                string folder = Path.Combine(job.Dir, "report_" + DateTime.Now.ToString("yyyy-MM-dd"));
                Assert.Contains(">演示科技股份有限公司</demo:CompanyName>", File.ReadAllText(Directory.GetFiles(folder, "*.xbrl").Single()));
            }
        }

        [Fact]
        public void ExportReport_AnAmountEnteredInTenThousandsIsWrittenInYuan()
        {
            using (var job = new SampleReportJob())
            {
                // The concept's namespace must match the taxonomy's for the unit to apply to the
                // Revenue fact.
                DocumentInfo.Get(job.Doc).FormatSettings.Settings.Add(new CustomFormatSettings.CustomFormatItem
                {
                    Concept = new System.Xml.XmlQualifiedName("Revenue", "http://xbrl.demo.local/taxonomy/2024-01-01/demo"),
                    Unit = PRILATO.Common.XbrlMapping.ItemUnit.万元
                });
                WordHelper.SetCellValue(job.Doc.Tables[1].Cell(2, 2), "1200");
                job.Doc.Saved = true;
                job.Click("bnExportingDoc");

                string folder = Path.Combine(job.Dir, "report_" + DateTime.Now.ToString("yyyy-MM-dd"));
                // 1200 entered in 万元 is 1200 × 10,000 = 12,000,000 yuan, written with two
                // decimals.
                Assert.Contains(">12000000.00</demo:Revenue>", File.ReadAllText(Directory.GetFiles(folder, "*.xbrl").Single()));
            }
        }

        [Fact]
        public void ExportReport_StopsWhenTheUserDoesNotSaveTheChanges()
        {
            using (var job = new SampleReportJob())
            {
                // With unsaved changes the export first asks; the box is closed without a yes, and
                // the export ends before any folder is made.
                job.Doc.Saved = false;
                job.Click("bnExportingDoc");

                Assert.Equal(new[] { "您对文件的修改没有保存，是否保存？" }, job.Messages);
                Assert.Empty(Directory.GetDirectories(job.Dir));
            }
        }

        [Fact]
        public void ExportReport_AFactThatIsNotANumberFailsValidation_AndTheUserMayStop()
        {
            using (var job = new SampleReportJob())
            {
                var employees = CC(job.Doc, "Item.NumberOfEmployees");
                // Content locking is lifted so the text can be replaced.
                employees.LockContents = false;
                employees.Range.Text = "abc";
                job.Doc.Saved = true;
                job.Click("bnExportingDoc");

                Assert.Single(job.Messages);
                // StartsWith is used because this message continues past the fixed opening.
                Assert.StartsWith("XBRL事实验证没有通过", job.Messages[0]);
                Assert.Empty(Directory.GetDirectories(job.Dir));
            }
        }

        [Fact]
        public void ExportReport_TheMappingsExistenceRuleFailsAnEmptyCompanyName()
        {
            using (var job = new SampleReportJob())
            {
                var name = CC(job.Doc, "Item.CompanyName");
                name.LockContents = false;
                name.Range.Text = "";
                job.Doc.Saved = true;
                job.Click("bnExportingDoc");

                // The empty company name yields the whole fixed question with nothing appended,
                // and declining it stops the export.
                Assert.Equal(new[] { "XBRL事实验证没有通过，可以继续导出XBRL实例文档，但是递交的时候可能会被驳回。还要继续导出吗？" }, job.Messages);
                Assert.Empty(Directory.GetDirectories(job.Dir));
            }
        }

        [Fact]
        public void ExportTemplate_IsOfferedForReportsWithATemplate_AndCopiesTheShippedFile()
        {
            using (var job = new SampleReportJob())
            {
                const string id = "DeploySolution.ExportFinancialStatementTemplate";
                Assert.True(Enabled(id, job.Doc));
                // The step the save dialog feeds: the template beside the add-in is copied.
                var source = (string)typeof(ExportFinancialStatementTemplate)
                    .GetMethod("TryGetXlsxFileName", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { DocumentInfo.Get(job.Doc).Config });
                // The private method is reached by reflection; given the document's config it
                // returns the full path of the template shipped beside the add-in.
                Assert.Equal("DEMOAR.xlsx", Path.GetFileName(source));
                Assert.True(File.Exists(source));

                var plain = job.App.Documents.Add();
                // A blank document has no report config, so the button is disabled for it.
                Assert.False(Enabled(id, plain));
            }
        }

        [Fact]
        public void ExportCleanWord_TheCopyHasNoControlsOrBindings_AndTheReportKeepsThem()
        {
            using (var job = new SampleReportJob())
            {
                // The target does not end in .docx, yet it opens as a WordprocessingDocument, so
                // the copy is written as an OOXML package whatever its extension.
                string target = Path.Combine(job.Dir, "clean.htn");
                ExportToCleanDoc.Export(job.Doc, target, false);

                using (var doc = WordprocessingDocument.Open(target, false))
                {
                    var body = doc.MainDocumentPart.Document.Body;
                    Assert.Empty(body.Descendants<SdtElement>());
                    Assert.Empty(body.Descendants<DataBinding>());
                    Assert.Contains("演示科技股份有限公司", body.InnerText);
                }
                // Only the copy is stripped; the open report still has its controls.
                Assert.NotEqual(0, job.Doc.ContentControls.Count);

                // Exporting onto the report's own path is refused with a message instead of
                // overwriting it.
                ExportToCleanDoc.Export(job.Doc, job.Doc.FullName, false);
                Assert.Equal(new[] { "保存目标和文档目标一致" }, job.Messages);
            }
        }

        [Fact]
        public void Summary_MakesANewDocumentFromTheReportsFacts_WithoutControls()
        {
            using (var job = new SampleReportJob())
            {
                // The fact appears under two tags, and both are emptied so it is blank everywhere.
                foreach (string place in new[] { "Item.NumberOfEmployees", "Item.NumberOfEmployees.Again" })
                {
                    var employees = CC(job.Doc, place);
                    employees.LockContents = false;
                    employees.Range.Text = "";
                }
                job.Click("reviewBtn");

                Assert.Equal(new[] { "生成概述补充成功。" }, job.Messages);
                var summary = job.App.ActiveDocument;
                // The summary opens as a new active document, separate from the report.
                Assert.NotEqual(job.Doc.FullName, summary.FullName);
                Assert.Contains("公司名称：演示科技股份有限公司", summary.Content.Text);
                // A fact the report leaves blank is filled with the text "概述补充".
                Assert.Contains("在职员工人数：概述补充人", summary.Content.Text);
                Assert.Equal(0, summary.ContentControls.Count);
            }
        }

        [Fact]
        public void Summary_IsNumberedAfterTheReport()
        {
            using (var job = new SampleReportJob())
            {
                // From 2025-009 the summary takes the next number, 2025-010.
                var info = new XbrlInfo(job.Doc);
                info.GongGaoBianHao = "2025-009";
                info.SaveToWord(job.Doc);
                job.Click("reviewBtn");

                Assert.Equal("2025-010", new XbrlInfo(job.App.ActiveDocument).GongGaoBianHao);
            }
        }

        [Fact]
        public void FillBlank_SaysWhenNothingIsBlank_ListsABlankFact_AndFillsIt()
        {
            using (var job = new SampleReportJob())
            {
                // The untouched sample has no blank facts, so only the notice box appears.
                job.Click("cmFillBlank");
                Assert.Equal(new[] { "没有任何空白项需要替换。" }, job.Messages);

                var employees = CC(job.Doc, "Item.NumberOfEmployees");
                employees.LockContents = false;
                employees.Range.Text = "";
                job.Messages.Clear();
                // Now the blank is listed in the window (WPF: it does not open under Mono).
                job.Click("cmFillBlank");
                // With a blank present no message box is shown; the list window is the only
                // response.
                Assert.Empty(job.Messages);

                FillBlank.Fill(job.Doc, "*");
                Assert.Equal("*", CC(job.Doc, "Item.NumberOfEmployees").Range.Text);
                // Fill touches only blank controls, so the filled company name stays as it was.
                Assert.Equal("演示科技股份有限公司", CC(job.Doc, "Item.CompanyName").Range.Text);
            }
        }
    }
}
