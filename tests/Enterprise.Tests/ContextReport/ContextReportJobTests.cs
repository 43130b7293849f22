/*
 * Drives the report jobs against documents built by ContextDoc. Each document has a few
 * paragraphs, some wrapped in content controls and mapped to an element and a context id, and the
 * tests check the controls' text afterwards. Clearing and filling blanks go through the ribbon
 * click path. Imports read an XBRL instance or a workbook with XML-mapped cells. Exports produce a
 * cleaned Word copy, or a PDF together with an XBRL instance. The remaining tests cover merging
 * two reports, linked controls and removing controls the user adds. The class shares a collection
 * with the other tests that set the add-in instance, so they run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Enterprise.Tests.ContextReport
{
    /// <summary>
    /// The jobs that the ribbon hands to IxlaLix for context reports, each on a context report
    /// made on the Word stand-in.
    /// </summary>
    [Collection(ContextDoc.Collection)]
    public class ContextReportJobTests
    {
        /// <summary>
        /// Sets up three cases: a control that is both mapped and selected, one that is selected
        /// but unmapped, and one that is mapped but outside the selection. Only the first may be
        /// emptied.
        /// </summary>
        [Fact]
        public void ClearData_EmptiesOnlyTheMappedItemsInTheSelection()
        {
            var doc = ContextDoc.Create("100", "note", "200");
            var inMapped = ContextDoc.Wrap(doc, 1);
            var inUnmapped = ContextDoc.Wrap(doc, 2);
            var outside = ContextDoc.Wrap(doc, 3);
            ContextDoc.MapItem(doc, inMapped, "Cash", "Cur");
            ContextDoc.MapItem(doc, outside, "Cash", "Prev");
            // The selection runs from the start of paragraph 1 to the end of paragraph 2,
            // including its mark, so it covers the first two controls but not the third.
            doc.Range(doc.Paragraphs[1].Range.Start, doc.Paragraphs[2].Range.End).Select();

            ContextDoc.Click("ClearSelectedMappingValue", doc);

            Assert.True(ContextDoc.IsEmpty(inMapped));
            Assert.Equal("note", inUnmapped.Range.Text);
            Assert.Equal("200", outside.Range.Text);
        }

        /// <summary>
        /// Of three controls, only the one that is empty and mapped is filled. The mapped control
        /// holding "5" and the unmapped empty one are both left as they were.
        /// </summary>
        [Fact]
        public void FillBlank_WritesTheTextIntoEmptyMappedTextControlsOnly()
        {
            var doc = ContextDoc.Create("", "5", "");
            var empty = ContextDoc.Wrap(doc, 1);
            var filled = ContextDoc.Wrap(doc, 2);
            var unmapped = ContextDoc.Wrap(doc, 3);
            ContextDoc.MapItem(doc, empty, "Cash", "Cur");
            ContextDoc.MapItem(doc, filled, "Cash", "Prev");

            ContextDoc.Click("cmFillBlank", doc);

            // The fill text is a single asterisk.
            Assert.Equal("*", empty.Range.Text);
            Assert.Equal("5", filled.Range.Text);
            Assert.True(ContextDoc.IsEmpty(unmapped));
        }

        /// <summary>
        /// The instance has two contexts and a Cash fact in each: 100.00 for Cur and 90.00 for
        /// Prev. It has no CompanyName fact, so the control mapped to CompanyName gets nothing.
        /// </summary>
        [Fact]
        public void ImportXbrl_FillsItemsByElementAndContext_AndKeepsExistingValuesWhenAsked()
        {
            string dir = ContextDoc.TempDir();
            ContextDoc.WriteTaxonomy(dir);
            // The file name starts with the same security code and report code that
            // ContextDoc.Create stores in the document.
            string xbrl = Path.Combine(dir, "600000_CTXTEST_20260101000000_1.xbrl");
            File.WriteAllText(xbrl,
                "<xbrli:xbrl xmlns:xbrli='http://www.xbrl.org/2003/instance' xmlns:link='http://www.xbrl.org/2003/linkbase' " +
                "xmlns:xlink='http://www.w3.org/1999/xlink' xmlns:iso4217='http://www.xbrl.org/2003/iso4217' xmlns:ctx='" + ContextDoc.Ns + "'>" +
                "<link:schemaRef xlink:type='simple' xlink:href='ctx.xsd'/>" +
                Context("Cur", "2025-12-31") + Context("Prev", "2024-12-31") +
                "<xbrli:unit id='CNY'><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>" +
                "<ctx:Cash contextRef='Cur' unitRef='CNY' decimals='2'>100.00</ctx:Cash>" +
                "<ctx:Cash contextRef='Prev' unitRef='CNY' decimals='2'>90.00</ctx:Cash>" +
                "</xbrli:xbrl>");
            var doc = ContextDoc.Create("", "5", "");
            var cur = ContextDoc.Wrap(doc, 1);
            var prevFilled = ContextDoc.Wrap(doc, 2);
            var otherElement = ContextDoc.Wrap(doc, 3);
            ContextDoc.MapItem(doc, cur, "Cash", "Cur");
            ContextDoc.MapItem(doc, prevFilled, "Cash", "Prev");
            ContextDoc.MapItem(doc, otherElement, "CompanyName");

            // With true, values already present are kept. Only the empty Cur control is written,
            // so the count is 1 and the Prev control keeps "5".
            Assert.Equal(1, ImportXbrlFunc.Import(doc, xbrl, true));
            Assert.Equal("100.00", cur.Range.Text);
            Assert.Equal("5", prevFilled.Range.Text);
            Assert.True(ContextDoc.IsEmpty(otherElement));

            // With false, existing values are overwritten. Both Cash controls are written, so the
            // count is 2 and Prev now holds 90.00.
            Assert.Equal(2, ImportXbrlFunc.Import(doc, xbrl, false));
            Assert.Equal("90.00", prevFilled.Range.Text);
            // The importing flag is back to false once Import returns.
            Assert.False(ImportXbrlFunc.IsImportingXbrl);
        }

        /// <summary>
        /// Builds a context with an instant period and entity identifier 600000, the security code
        /// the test documents carry.
        /// </summary>
        private static string Context(string id, string date)
        {
            return "<xbrli:context id='" + id + "'><xbrli:entity><xbrli:identifier scheme='http://www.sse.com.cn'>600000</xbrli:identifier></xbrli:entity>" +
                "<xbrli:period><xbrli:instant>" + date + "</xbrli:instant></xbrli:period></xbrli:context>";
        }

        /// <summary>
        /// The workbook holds two cells with XML-map paths. A1 points at the Cash fact in context
        /// Cur, and B1 points at Debt, which no control maps. Only the Cur control is filled. The
        /// Prev control stays empty because no cell targets Prev.
        /// </summary>
        [Fact]
        public void ImportXlsx_WritesTheXmlMappedCellsIntoTheItemsOfTheirElementAndContext()
        {
            string xlsx = Path.Combine(ContextDoc.TempDir(), "fs.xlsx");
            using (var book = SpreadsheetDocument.Create(xlsx, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wb = book.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets(new Sheet { Id = "rId1", SheetId = 1, Name = "BS" }));
                var ws = wb.AddNewPart<WorksheetPart>("rId1");
                ws.Worksheet = new Worksheet(new SheetData(new Row(
                    new Cell { CellReference = "A1", CellValue = new CellValue("1234.5") },
                    new Cell { CellReference = "B1", CellValue = new CellValue("999") })));
                // The single-cell table part links each cell reference to an XPath in map 1. This
                // link is what the import reads, not the cell's position.
                var table = ws.AddNewPart<SingleCellTablePart>();
                table.SingleXmlCells = new SingleXmlCells(
                    XmlCell(1, "A1", "/ctx:xbrl/ctx:Cash[@contextRef='Cur']"),
                    XmlCell(2, "B1", "/ctx:xbrl/ctx:Debt"));
            }
            var doc = ContextDoc.Create("", "", "");
            var cur = ContextDoc.Wrap(doc, 1);
            var prev = ContextDoc.Wrap(doc, 2);
            ContextDoc.MapItem(doc, cur, "Cash", "Cur");
            ContextDoc.MapItem(doc, prev, "Cash", "Prev");

            Assert.Equal(1, ImportXlsxFunc.Import(doc, xlsx));
            Assert.Equal("1234.5", cur.Range.Text);
            Assert.True(ContextDoc.IsEmpty(prev));
        }

        /// <summary>
        /// The same id is set on the cell and on its properties, and every cell uses map 1.
        /// </summary>
        private static SingleXmlCell XmlCell(uint id, string reference, string xpath)
        {
            return new SingleXmlCell(new XmlCellProperties(new XmlProperties { MapId = 1, XPath = xpath, XmlDataType = XmlDataValues.String }) { Id = id })
            {
                Id = id,
                CellReference = reference
            };
        }

        /// <summary>
        /// Exports a saved report to a plain copy. The copy has no content controls (no sdt
        /// elements) and still holds the text. No custom XML part contains the report namespace
        /// prefix, and the settings part holds no document variables.
        /// </summary>
        [Fact]
        public void ExportWord_TheCopyKeepsTheTextWithoutControlsReportPartsOrVariables()
        {
            string dir = ContextDoc.TempDir();
            var doc = ContextDoc.Create("100");
            var cc = ContextDoc.Wrap(doc, 1);
            ContextDoc.MapItem(doc, cc, "Cash", "Cur");
            // Relations are switched on before saving, so the source report also carries that
            // state for the export to drop.
            ContentControlRelationFunc.Update(doc, true);
            string source = Path.Combine(dir, "report.docx");
            doc.SaveAs2(source);
            string target = Path.Combine(dir, "clean.docx");

            ExportWordFunc.ExportTo(source, target);

            using (var clean = WordprocessingDocument.Open(target, false))
            {
                var main = clean.MainDocumentPart;
                Assert.Empty(main.Document.Descendants<W.SdtElement>());
                Assert.Contains("100", main.Document.InnerText);
                Assert.DoesNotContain(main.CustomXmlParts, p => new StreamReader(p.GetStream()).ReadToEnd().Contains(ExportWordFunc.ReportNamespacePrefix));
                Assert.Empty(main.DocumentSettingsPart.Settings.Descendants<W.DocumentVariable>());
            }
        }

        /// <summary>
        /// The taxonomy folder is set beside the add-in assembly so that the DEMOAR report type can
        /// be resolved.
        /// </summary>
        [Fact]
        public void ExportPdfAndXbrl_WritesThePdfAndAnInstanceOfTheFilledItems()
        {
            // DEMOAR is the report type shipped beside the add-in, over the demo taxonomy.
            XbrlUtilities.SetTaxonomyDirectory(Path.Combine(Path.GetDirectoryName(typeof(GarteLix.Addin.GarteLixAddin).Assembly.Location), "TigerXBRLTaxonomy"));
            var doc = ContextDoc.Create("演示股份有限公司", "1,234.50", "");
            // Writing XbrlInfo a second time replaces the CTXTEST info from Create with DEMOAR and
            // report year 2025.
            new PRILATO.Common.XbrlInfo { ReportCode = "DEMOAR", ReportYear = 2025, ZhengQuanDaiMa = "600000" }.SaveToWord(doc);
            ContextDoc.MapItem(doc, ContextDoc.Wrap(doc, 1), "CompanyName");
            ContextDoc.MapItem(doc, ContextDoc.Wrap(doc, 2), "Revenue");
            ContextDoc.MapItem(doc, ContextDoc.Wrap(doc, 3), "OperatingCosts");
            string pdf = Path.Combine(ContextDoc.TempDir(), "report.pdf");

            ExportPDFAndXbrl.ExportTo(doc, pdf);

            // A PDF file begins with the characters %PDF, so the test checks only the first four.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
            var items = new XbrlInstance(Path.ChangeExtension(pdf, ".xbrl")).FetchAllItems();
            // Three controls are mapped, but the third is empty. Only CompanyName and Revenue
            // become facts.
            Assert.Equal(2, items.Count);
            var revenue = items.Single(i => i.QualifiedName.Name == "Revenue");
            // The grouped input 1,234.50 is written without its comma. The fact gets unit CNY, the
            // year-end of report year 2025 as its period end, and the security code as the entity
            // identifier.
            Assert.Equal("1234.50", revenue.Value);
            Assert.Equal("CNY", revenue.UnitRefName);
            Assert.Equal(new System.DateTime(2025, 12, 31), revenue.ContextRef.Period.EndDate);
            Assert.Equal("600000", revenue.ContextRef.Entity.Identifier.Value);
            // CompanyName is a text fact, so it has no unit.
            Assert.Null(items.Single(i => i.QualifiedName.Name == "CompanyName").UnitRef);
        }

        /// <summary>
        /// The context ids carry year tokens that are resolved against ReportYear 2025. START-1
        /// gives 2024, and with 1231 it forms an instant at the end of 2024. The period id becomes
        /// 2025 0101 to 2025 0630.
        /// </summary>
        [Fact]
        public void ExportPdfAndXbrl_ResolvesTheYearTokensOfTheContextIds()
        {
            XbrlUtilities.SetTaxonomyDirectory(Path.Combine(Path.GetDirectoryName(typeof(GarteLix.Addin.GarteLixAddin).Assembly.Location), "TigerXBRLTaxonomy"));
            var doc = ContextDoc.Create("860", "500");
            new PRILATO.Common.XbrlInfo { ReportCode = "DEMOAR", ReportYear = 2025, ZhengQuanDaiMa = "600000" }.SaveToWord(doc);
            ContextDoc.MapItem(doc, ContextDoc.Wrap(doc, 1), "NumberOfEmployees", "[yearPartSTART-1]1231[INSTANT]");
            ContextDoc.MapItem(doc, ContextDoc.Wrap(doc, 2), "OperatingProfit", "[yearPartSTART]0101[PERIOD_START][yearPartEND]0630[PERIOD_END]");
            string pdf = Path.Combine(ContextDoc.TempDir(), "report.pdf");

            ExportPDFAndXbrl.ExportTo(doc, pdf);

            var items = new XbrlInstance(Path.ChangeExtension(pdf, ".xbrl")).FetchAllItems();
            Assert.Equal(new System.DateTime(2024, 12, 31), items.Single(i => i.QualifiedName.Name == "NumberOfEmployees").ContextRef.Period.EndDate);
            var profit = items.Single(i => i.QualifiedName.Name == "OperatingProfit").ContextRef.Period;
            Assert.Equal(new[] { new System.DateTime(2025, 1, 1), new System.DateTime(2025, 6, 30) }, new[] { profit.StartDate, profit.EndDate });
        }

        /// <summary>
        /// The main report has an empty Cur and "7" in Prev, and the second report has 100 and 90.
        /// Only the empty fact takes the second report's value, so Cur becomes 100 and Prev stays
        /// 7.
        /// </summary>
        [Fact]
        public void Combine_TakesTheSecondReportsValuesForEmptyFactsOnly()
        {
            var main = ContextDoc.Create("", "7");
            var sub = ContextDoc.Create("100", "90");
            string subPath = Path.Combine(ContextDoc.TempDir(), "sub.docx");
            var mainCur = ContextDoc.Wrap(main, 1);
            var mainPrev = ContextDoc.Wrap(main, 2);
            ContextDoc.MapItem(main, mainCur, "Cash", "Cur");
            ContextDoc.MapItem(main, mainPrev, "Cash", "Prev");
            ContextDoc.MapItem(sub, ContextDoc.Wrap(sub, 1), "Cash", "Cur");
            ContextDoc.MapItem(sub, ContextDoc.Wrap(sub, 2), "Cash", "Prev");
            // The second report is saved and closed because Combine takes it by file path, not as
            // an open document.
            sub.SaveAs2(subPath);
            sub.Close(false);

            // The merge job (RibbonHandlers.CombineReports) hands a context report to IxlaLix.
            typeof(GarteLix.Addin.GarteLixAddin).Assembly.GetType("GarteLix.Addin.RibbonHandlers.CombineReports", true)
                .GetMethod("Combine").Invoke(null, new object[] { main, subPath, null });

            // Cur was empty, so it takes the second report's 100.
            Assert.Equal("100", mainCur.Range.Text);
            Assert.Equal("7", mainPrev.Range.Text);
        }

        /// <summary>
        /// Two controls map Cash/Cur and one maps Cash/Prev. Turning relations on makes the empty
        /// Cur control take 100 from its twin. The Prev control keeps 5 because it belongs to
        /// another context.
        /// </summary>
        [Fact]
        public void ContentControlRelation_OnGivesTheFactsControlsOneValue()
        {
            var doc = ContextDoc.Create("100", "", "5");
            var first = ContextDoc.Wrap(doc, 1);
            var second = ContextDoc.Wrap(doc, 2);
            var otherContext = ContextDoc.Wrap(doc, 3);
            ContextDoc.MapItem(doc, first, "Cash", "Cur");
            ContextDoc.MapItem(doc, second, "Cash", "Cur");
            ContextDoc.MapItem(doc, otherContext, "Cash", "Prev");
            // A new document starts with relations off.
            Assert.False(ContentControlRelationFunc.IsContentControlRelation(doc));

            ContentControlRelationFunc.Update(doc, true);

            Assert.True(ContentControlRelationFunc.IsContentControlRelation(doc));
            Assert.Equal("100", second.Range.Text);
            Assert.Equal("5", otherContext.Range.Text);
        }

        /// <summary>
        /// Calls the add handler directly: once for a control added by the user (false) and once
        /// for one restored by undo (true). A listener records each announcement of a control being
        /// added or deleted.
        /// </summary>
        [Fact]
        public void ForbidAdd_DeletesAControlTheUserAddsToAContextReport_ButNotInUndo()
        {
            var doc = ContextDoc.Create("a", "b");
            var announced = new List<Document>();
            System.Action<Document> listener = d => announced.Add(d);
            ForbidContentControlAddFunc.ContentControlAddedOrDeleted += listener;
            try
            {
                var added = ContextDoc.Wrap(doc, 1);
                ForbidContentControlAddFunc.Doc_ContentControlAfterAddEvent(added, false);
                var restored = ContextDoc.Wrap(doc, 2);
                ForbidContentControlAddFunc.Doc_ContentControlAfterAddEvent(restored, true);
            }
            finally
            {
                // The listener is removed in a finally block so it does not keep collecting from
                // other tests.
                ForbidContentControlAddFunc.ContentControlAddedOrDeleted -= listener;
            }

            // Only the control restored by undo remains. The user-added one was deleted.
            Assert.Equal(1, doc.ContentControls.Count);
            Assert.NotEmpty(announced);
        }
    }
}
