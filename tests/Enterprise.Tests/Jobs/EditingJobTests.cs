/*
 * Runs ribbon jobs of the add-in through WordHost on three kinds of document, then checks the
 * document. Run builds each case: a fresh Application holding either a copy of the sample report
 * in its own temp folder or a blank document. The context kind also recodes the copy to a report
 * code without configuration. The host connects the add-in only after the document is set up, runs
 * the job, and shuts down afterwards. Steps the ribbon reaches only through dialogs or the
 * clipboard are called directly, some by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarteLix.Addin;
using GarteLix.Addin.RibbonHandlers;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using WordHost;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// Jobs (report settings, clear, delete range, panes, pastes, save-as, close history,
    /// add-control bans) run as WordHost joins the add-in to the Word stand-in, on copies of the
    /// shipped sample report (DEMOAR).
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class EditingJobTests
    {
        /// <summary>
        /// Five levels up from the test output folder, then into the add-in's example samples. The
        /// tests only work on copies of this file.
        /// </summary>
        private static readonly string Sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "002_GarteLix", "example", "samples", "report.docx"));

        /// <summary>kind: "report" (the sample), "context" (its report code has no configuration), "plain".</summary>
        private static void Run(string kind, Action<Application, Document, Host, GarteLixAddin> job)
        {
            var app = new Application();
            if (kind == "plain")
            {
                app.Documents.Add();
            }
            else
            {
                // Each run copies the sample into a new GUID-named folder, so jobs that edit or
                // save never touch the sample or another run's copy.
                string dir = Path.Combine(Path.GetTempPath(), "g3_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string copy = Path.Combine(dir, "report.docx");
                File.Copy(Sample, copy);
                app.Documents.Open(copy);
            }
            var doc = app.ActiveDocument;
            // The context kind changes only the report code saved in the document, and does so
            // before the add-in connects.
            if (kind == "context")
            {
                var info = new PRILATO.Common.XbrlInfo(doc);
                info.ReportCode = "CTXTEST";
                info.SaveToWord(doc);
            }
            var host = new Host(app);
            var addin = new GarteLixAddin();
            host.Connect(addin);
            try
            {
                job(app, doc, host, addin);
            }
            finally
            {
                // Shutdown runs in finally, so the host is shut down even when the job throws.
                host.Shutdown();
            }
        }

        private static RibbonControl Control(Document doc, string id)
        {
            // A ribbon control with the given id and no tag, bound to the document's window, as
            // the add-in's callbacks take it.
            return new RibbonControl(id, null, doc.ActiveWindow);
        }

        private static string Cell(Document doc, int row, int col)
        {
            // Cell text ends with a paragraph mark and the end-of-cell mark. Trimming them lets
            // the value compare as plain text.
            return doc.Tables[1].Cell(row, col).Range.Text.TrimEnd('\r', '\a');
        }

        [Theory]
        [InlineData("cmReportSettings", true, true, false)]
        [InlineData("ClearSelectedMappingValue", true, true, false)]
        [InlineData("btnCheckAndRepair", true, false, false)]
        [InlineData("btnShowDocumentMap", true, false, false)]
        [InlineData("btnShowPrompt", true, true, false)]
        [InlineData("btnContentControlPane", true, true, true)]
        public void R10_R11_R13_R14_R15_R16_EnabledByDocumentKind_PanesStartReleased(string id, bool report, bool context, bool plain)
        {
            foreach (var kind in new[] { "report", "context", "plain" })
            {
                // Each data row gives the expected enabled state per kind. For example,
                // btnCheckAndRepair is enabled only for the report, and btnContentControlPane for
                // all three kinds.
                bool expected = kind == "report" ? report : kind == "context" ? context : plain;
                Run(kind, (app, doc, host, addin) =>
                {
                    Assert.Equal(expected, addin.GetEnabled(Control(doc, id)));
                    // No pane is open before the toggle is pressed (and none can be made without WPF).
                    Assert.False(addin.GetPressed(Control(doc, id)));
                });
            }
        }

        [Fact]
        public void R11_ClearData_EmptiesTheMappedCellsInTheSelectionOnly()
        {
            Run("report", (app, doc, host, addin) =>
            {
                // A caret clears nothing.
                app.Selection.SetRange(doc.Tables[1].Range.Start, doc.Tables[1].Range.Start);
                host.Run("--click", "ClearSelectedMappingValue");
                Assert.Equal("12,000,000.00", Cell(doc, 2, 2));

                var revenue = doc.Tables[1].Cell(2, 2).Range;
                // Selecting one cell clears only that cell; the next row's value and the label
                // column stay.
                app.Selection.SetRange(revenue.Start, revenue.End);
                host.Run("--click", "ClearSelectedMappingValue");
                Assert.Equal("", Cell(doc, 2, 2));
                Assert.Equal("8,000,000.00", Cell(doc, 3, 2));
                Assert.Equal("营业收入", Cell(doc, 2, 1));

                // With the whole document selected every mapped item control is cleared.
                app.Selection.SetRange(0, doc.Content.End);
                host.Run("--click", "ClearSelectedMappingValue");
                // Finds the first control carrying the given tag.
                Func<string, ContentControl> control = tag => doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == tag);
                Assert.True(control("Item.NumberOfEmployees").ShowingPlaceholderText);
                Assert.True(control("Item.CompanyName").ShowingPlaceholderText);
                Assert.Equal("", Cell(doc, 4, 2));
                // The header cells map to nothing and stay.
                Assert.Equal("项目", Cell(doc, 1, 1));
                Assert.Equal("本期金额", Cell(doc, 1, 2));
            });
        }

        [Fact]
        public void DuplicateTupleRows_TheBlankCopyStandsOnTheChosenSide()
        {
            foreach (var position in new[] { PRILATO.Common.WordAddin.DuplicateBlockPosition.Below, PRILATO.Common.WordAddin.DuplicateBlockPosition.Above })
            {
                Run("report", (app, doc, host, addin) =>
                {
                    // Adds a blank copy of the revenue placeholder's rows. With Below the value
                    // stays in row 2, with Above it moves to row 3, and row 3 shows the label
                    // either way.
                    doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == "Placeholder.Revenue").DuplicateTupleRows(position);
                    bool below = position == PRILATO.Common.WordAddin.DuplicateBlockPosition.Below;
                    Assert.Equal(below ? "12,000,000.00" : "", Cell(doc, 2, 2));
                    Assert.Equal(below ? "" : "12,000,000.00", Cell(doc, 3, 2));
                    Assert.Equal("营业收入", Cell(doc, 3, 1));
                });
            }
        }

        [Fact]
        public void R12_DeleteRange_CaretAsksNothing_SelectionGoesWithItsLockedControls_PlaceholderControlGoesWhole()
        {
            Run("report", (app, doc, host, addin) =>
            {
                // A caret returns before the confirmation (a modal box would block here).
                app.Selection.SetRange(5, 5);
                // The length is taken before the click, to show that a caret leaves the text
                // unchanged.
                int length = doc.Content.End;
                host.Run("--click", "btnDeleteRange");
                Assert.Equal(length, doc.Content.End);

                // What follows the user's OK: the locked company-name control is unlocked and goes.
                var name = doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == "Item.CompanyName");
                name.LockContentControl = true;
                name.LockContents = true;
                var r = name.Range;
                // The selection reaches one character past each end of the control, so it holds
                // the whole control.
                app.Selection.SetRange(r.Start - 1, r.End + 1);
                DeleteRange.Delete(doc, app.Selection);
                Assert.DoesNotContain(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Item.CompanyName");
                Assert.DoesNotContain("演示科技股份有限公司", doc.Content.Text);

                ContentControl empty;
                // The ban on adding controls is lifted only inside this using block. That lets the
                // test add an empty text control, which shows its placeholder.
                using (new TurnOffContentControlAddFobidden())
                {
                    empty = doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(0, 0));
                }
                Assert.True(empty.ShowingPlaceholderText);
                app.Selection.SetRange(empty.Range.Start, empty.Range.End);
                int count = doc.ContentControls.Count;
                // A selection of only a placeholder-showing control still deletes the control
                // itself, so the count drops by one.
                DeleteRange.Delete(doc, app.Selection);
                Assert.Equal(count - 1, doc.ContentControls.Count);
            });
        }

        [Fact]
        public void R17_R18_R19_Pastes_PlainDocGetsTheText_AnExcelHtmlTableFillsReportCells()
        {
            Run("plain", (app, doc, host, addin) =>
            {
                // In the plain document both paste buttons just insert the clipboard text, so it
                // appears twice at the start.
                host.Run("--clipboard", "甲");
                host.Run("--click", "PasteWithCC");
                host.Run("--click", "PasteWithoutCC");
                Assert.StartsWith("甲甲", doc.Content.Text);
            });
            Run("report", (app, doc, host, addin) =>
            {
                string before = doc.Content.Text;
                // With nothing usable on the clipboard, PasteTable leaves the text unchanged.
                host.Run("--click", "PasteTable");
                Assert.Equal(before, doc.Content.Text);
                // No HTML table on the clipboard: Word's own paste of the text.
                host.Run("--clipboard", "乙");
                // Position 2 is after the first two characters, so the pasted text goes in after
                // them.
                app.Selection.SetRange(2, 2);
                host.Run("--click", "PasteWithCC");
                Assert.StartsWith("年度乙", doc.Content.Text);

                // A copied control pasted: kept with PasteWithCC, deleted (its text stays) without.
                Func<int> names = () => doc.ContentControls.Cast<ContentControl>().Count(c => c.Tag == "Item.CompanyName");
                // Copies the company-name control. Pasting at the start without controls keeps the
                // count at one, while its text appears.
                doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == "Item.CompanyName").Copy();
                app.Selection.SetRange(0, 0);
                host.Run("--click", "PasteWithoutCC");
                Assert.Equal(1, names());
                Assert.StartsWith("演示科技股份有限公司", doc.Content.Text);
                app.Selection.SetRange(0, 0);
                // Pasting the same clipboard with controls adds a second company-name control.
                host.Run("--click", "PasteWithCC");
                Assert.Equal(2, names());

                // PasteTable.Paste reads Windows' "HTML Format" through user32; what it does with
                // the HTML it reads is run here: an Excel copy of two cells, pasted at B2.
                string html = "Version:0.9\r\nStartHTML:0000000105\r\n<html><head><meta name=ProgId content=Excel.Sheet></head><body>"
                    + "<table><tr><td>1,500</td></tr><tr><td>９００</td></tr><tr><td>7</td></tr></table></body></html>";
                var type = typeof(PasteTable);
                // TryGetCellValues is private and is reached by reflection. Here it returns one
                // single-cell list per table row, with the full-width digits kept as they came.
                var cells = (List<List<string>>)type.GetMethod("TryGetCellValues", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { html });
                Assert.Equal(new[] { "1,500", "９００", "7" }, cells.Select(row => row.Single()));
                // A bare table without the clipboard header and the ProgId meta gives null.
                Assert.Null(type.GetMethod("TryGetCellValues", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "<table><tr><td>1</td></tr></table>" }));

                // Writes only the first two rows, from row 2 column 2 down, so row 4 keeps its
                // value. The full-width ９００ ends up shown as 900.00.
                type.GetMethod("SetCellsValue", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { doc.Tables[1], 2, 2, cells.Take(2).ToList() });
                // The mapping's money items are formatted 小数: they show its 2 decimals.
                Assert.Equal("1,500.00", Cell(doc, 2, 2));
                Assert.Equal("900.00", Cell(doc, 3, 2));
                Assert.Equal("4,000,000.00", Cell(doc, 4, 2));
            });
        }

        [Fact]
        public void E4_SaveAsOfANewDocument_NamesTheReport_AndAFiledDocumentIsLeftToWord()
        {
            Run("report", (app, doc, host, addin) =>
            {
                Assert.Equal("演示科技股份有限公司2024年年度报告（文号:2025-001）", DocSavingHandler.GetDefaultDocName(doc));
                // The document has its file: Word's own Save As goes on.
                string target = Path.Combine(doc.Path, "copy.docx");
                // The document already has a path, so Save As writes the target file, and the
                // add-in's saving flag is false afterwards.
                host.Run("--save-as", target);
                Assert.True(File.Exists(target));
                Assert.False(DocSavingHandler.IsSavingDoc);
            });
            // A document without report information gets no suggested name.
            Run("plain", (app, doc, host, addin) => Assert.Null(DocSavingHandler.GetDefaultDocName(doc)));
        }

        [Fact]
        public void E8_E10_AControlTheUserAddsToAReportIsDeleted_ElsewhereOrWhenLiftedItStays()
        {
            foreach (var kind in new[] { "report", "context", "plain" })
            {
                Run(kind, (app, doc, host, addin) =>
                {
                    int count = doc.ContentControls.Count;
                    app.Selection.SetRange(0, 2);
                    host.Run("--mso", "ContentControlRichText");
                    // A rich-text control inserted through the ribbon command is removed again in
                    // report and context documents, but kept in the plain one.
                    Assert.Equal(kind == "plain" ? count + 1 : count, doc.ContentControls.Count);

                    using (new TurnOffContentControlAddFobidden())
                    {
                        host.Run("--mso", "ContentControlRichText");
                    }
                    // With the ban lifted the control stays in every kind. In all, the reports
                    // gain one control and the plain document two.
                    Assert.Equal(kind == "plain" ? count + 2 : count + 1, doc.ContentControls.Count);
                });
            }
        }
    }
}
