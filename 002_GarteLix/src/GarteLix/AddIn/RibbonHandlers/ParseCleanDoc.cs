/*
 * Fills a new report document, created from a template, with data from a plain ("clean") Word
 * document when a ribbon button is pressed. The dialog-driven Parse, or the overload that takes a
 * template path, creates the report, records the chosen financial statement and calls
 * ExtDocPartHelper.Switch. It then runs ImportData and ImportXbrlInfo, in that order. ImportData
 * pairs headers of both documents by their TextWithoutNumber, walking the two header trees level
 * by level. Inside each paired section it matches tables and copies cell values into the report's
 * cells and content controls. ImportXbrlInfo then reads values from the clean document's page
 * headers and binds the saved XbrlInfo to the report's content controls.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.Xml;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using Mapping = PRILATO.Common.XbrlMapping.Mapping;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using HierarchicalHeaderInfo = PRILATO.Common.WordAddin.DocumentMap.HierarchicalHeaderInfo;
using HeaderInfo = PRILATO.Common.WordAddin.DocumentMap.HeaderInfo;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ribbon handler for the ContextMenu7 control; it is meant for documents that are not yet
    /// reports and does all of its work through static helpers.
    /// </summary>
    class ParseCleanDoc : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get { return new string[] { EditReport.RibbonIds.ContextMenu7 }; }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage(EditReport.RibbonIds.ContextMenu7);
        }

        /// <summary>
        /// Enabled only when the control has a hosting document that is not already a report. It is
        /// disabled when DocumentInfo marks the document as a report and it holds any content
        /// control, and also whenever DocumentContext marks it as a report. A DocumentInfo report
        /// with no content controls still falls through to the DocumentContext check.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null) { return false; }

                if (DocumentInfo.Get(doc).IsReport)
                {
                    if (doc.ContentControls.Any())
                    {
                        return false;
                    }
                }

                if (DocumentContext.GetContext(doc).IsReport)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Acts on the active Word document rather than the control's hosting document. Any
        /// exception, including the missing-template one thrown by Parse, ends up in a message box
        /// instead of propagating into Word.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            Document doc;
            using (doc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (doc == null) { return; }

                try
                {
                    Parse(doc);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Interactive entry point: the user picks a config and a financial statement in
        /// ParseCleanDocWindow. The template named by the config is looked up under a "template"
        /// folder next to the add-in DLL.
        /// </summary>
        public static void Parse(Document wordDoc)
        {
            var dialog = new ParseCleanDocWindow();
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var result = dialog.ShowDialog();
            // Closing or cancelling the dialog (result null or false), or confirming without a
            // config, aborts before any document is created.
            if ((!result.HasValue || !result.Value) || (dialog.SelectedConfig == null)) { return; }

            var config = dialog.SelectedConfig;
            string templatePath = Path.Combine(DllPathHelper.GetDllLocation(), "template", config.WordTemplateFileName);

            if (!File.Exists(templatePath))
            {
                // The message reports that the template at the given path does not exist;
                // OnRibbonAction shows it to the user.
                throw new Exception(string.Format("模版地址：{0}，不存在！", templatePath));
            }

            using (var screen = new WordAppLockScreen())
            {
                // Documents.Add opens a new document based on the template, so the clean document
                // itself is never modified.
                Document newDoc = wordDoc.Application.Documents.Add(templatePath);
                DocumentInfo info = DocumentInfo.Get(newDoc);
                // The statement choice is saved into the new document before Switch and the
                // imports run, so those steps work on a document that already carries it.
                info.XbrlInfo.FinacialStatement = dialog.SelectedFinacialStatement;
                info.XbrlInfo.SaveToWord(newDoc);

                ExtDocPartHelper.Switch(newDoc);
                // ImportData runs before ImportXbrlInfo. ImportData can save security code, short
                // name and related fields into XbrlInfo, and ImportXbrlInfo ends by binding
                // XbrlInfo to content controls.
                ImportData(wordDoc, newDoc);
                ImportXbrlInfo(wordDoc, newDoc);
            }
        }

        /// <summary>
        /// Non-interactive variant with the template path and statement given by the caller. Unlike
        /// the dialog version, it does not check that the template exists, and it adds the document
        /// before taking the screen lock.
        /// </summary>
        public static void Parse(Document wordDoc, string templatePath, string finacialStatement)
        {

            Document newDoc = wordDoc.Application.Documents.Add(templatePath);
            var info = DocumentInfo.Get(newDoc);
            using (var screen = new WordAppLockScreen())
            {
                info.XbrlInfo.FinacialStatement = finacialStatement;
                info.XbrlInfo.SaveToWord(newDoc);
                ExtDocPartHelper.Switch(newDoc);
                ImportData(wordDoc, newDoc);
                ImportXbrlInfo(wordDoc, newDoc);
            }
        }

        /// <summary>
        /// Builds both header trees with DocumentMap.GetHierarchicalHeaders, passing 3. It also
        /// builds a pre-order flat list of each tree, and the recursive overload uses that list to
        /// find where each header's section ends.
        /// </summary>
        static void ImportData(Document cleanDoc, Document reportDoc)
        {
            var cleanDocHeaders = DocumentMap.GetHierarchicalHeaders(cleanDoc, 3);
            var reportDocHeaders = DocumentMap.GetHierarchicalHeaders(reportDoc, 3);
            List<HierarchicalHeaderInfo> cleanDocFlattedHeaders = new List<HierarchicalHeaderInfo>();
            List<HierarchicalHeaderInfo> reportDocFlattedHeaders = new List<HierarchicalHeaderInfo>();
            GetFlattedHeaders(cleanDocHeaders, cleanDocFlattedHeaders);
            GetFlattedHeaders(reportDocHeaders, reportDocFlattedHeaders);

            ImportData(cleanDoc, reportDoc, cleanDocHeaders, reportDocHeaders, cleanDocFlattedHeaders, reportDocFlattedHeaders);
        }

        /// <summary>
        /// Recursive matcher over one level of sibling headers. Each clean header is paired with
        /// the first report sibling whose TextWithoutNumber is equal, so with duplicate titles only
        /// the first report header ever receives data. Unmatched clean headers are skipped together
        /// with their whole subtree. The flat lists always describe the full documents, whatever
        /// level is being walked.
        /// </summary>
        static void ImportData(Document cleanDoc, Document reportDoc, List<HierarchicalHeaderInfo> cleanDocHeaders, List<HierarchicalHeaderInfo> reportDocHeaders, List<HierarchicalHeaderInfo> cleanDocFlattedHeaders, List<HierarchicalHeaderInfo> reportDocFlattedHeaders)
        {
            var mapping = DocumentInfo.Get(reportDoc).Mapping;

            foreach (var cleanDocHeader in cleanDocHeaders)
            {
                var headerText = (cleanDocHeader.Header as HeaderInfo).TextWithoutNumber;
                var item = reportDocHeaders.FirstOrDefault(h =>
                    {
                        var headerInfo = h.Header as HeaderInfo;
                        return headerInfo != null && headerInfo.TextWithoutNumber == headerText;
                    });

                if (item != null)
                {
                    // The next flat entry is the next header in document order, which is this
                    // header's first subheader when it has one. A parent section's range therefore
                    // covers only the text between its title and its first child; the children get
                    // their own ranges in the recursive call.
                    int index = cleanDocFlattedHeaders.IndexOf(cleanDocHeader);
                    Range cleanRange;
                    if (index != cleanDocFlattedHeaders.Count - 1)
                    {
                        cleanRange = cleanDoc.Range(cleanDocHeader.Header.Range.End, cleanDocFlattedHeaders[index + 1].Header.Range.Start);
                    }
                    else
                    {
                        // The last header in the document has no following header to bound it, so
                        // its range is built from the header's start alone.
                        cleanRange = cleanDoc.Range(cleanDocHeader.Header.Range.Start);
                    }

                    index = reportDocFlattedHeaders.IndexOf(item);
                    Range reportRange;
                    if (index != reportDocFlattedHeaders.Count - 1)
                    {
                        reportRange = reportDoc.Range(item.Header.Range.End, reportDocFlattedHeaders[index + 1].Header.Range.Start);
                    }
                    else
                    {
                        reportRange = reportDoc.Range(item.Header.Range.Start);
                    }

                    // The mapping comes from the report document and is loaded once for the whole
                    // walk, instead of once per section.
                    ImportData(cleanRange, reportRange, mapping);

                    // Descends only when both sides have subheaders. Children are matched only
                    // against the paired report header's children, never against other branches.
                    if (cleanDocHeader.SubHeaders != null && item.SubHeaders != null)
                    {
                        ImportData(cleanDoc, reportDoc, cleanDocHeader.SubHeaders, item.SubHeaders, cleanDocFlattedHeaders, reportDocFlattedHeaders);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes both section ranges when it finishes. Report tables are handled in document
        /// order, and each clean table that gets used is removed from cleanDocTables. A clean table
        /// can therefore feed at most one report table in a section.
        /// </summary>
        static void ImportData(Range cleanDocRange, Range reportDocRange, Mapping mapping)
        {
            using (cleanDocRange)
            {
                using (reportDocRange)
                {
                    var cleanDocTables = cleanDocRange.Tables.ToList();
                    var reportDocTables = reportDocRange.Tables.ToList();

                    foreach (var reportDocTable in reportDocTables)
                    {
                        // The table range's ContentControls may include controls nested anywhere
                        // in the table. Each tagged control is sorted by the element type its tag
                        // maps to. Controls with no tag, or whose tag is not in the mapping, are
                        // ignored.
                        var ccs = reportDocTable.Range.ContentControls;
                        var placeholders = new List<ContentControl>();
                        var tuples = new List<ContentControl>();
                        var items = new List<ContentControl>();

                        foreach (var cc in ccs)
                        {
                            var tag = cc.Tag;
                            if (!string.IsNullOrEmpty(tag))
                            {
                                var ele = mapping.GetMappingById(tag);
                                if (ele != null)
                                {
                                    if (ele.ElementType == MappingElementType.Item)
                                    {
                                        items.Add(cc);
                                    }
                                    else if (ele.ElementType == MappingElementType.Placeholder)
                                    {
                                        placeholders.Add(cc);
                                    }
                                    else if (ele.ElementType == MappingElementType.Tuple)
                                    {
                                        tuples.Add(cc);
                                    }
                                }
                            }
                        }

                        //对text表格进行处理
                        if (reportDocTable.Range.Cells.Count == 1 && items.Count == 1)
                        {
                            var cleanDocTable = cleanDocTables.FirstOrDefault();
                            if (cleanDocTable != null && cleanDocTable.Range.Cells.Count == 1)
                            {
                                ImportSingleCellTable(cleanDocTable, reportDocTable);
                                cleanDocTables.Remove(cleanDocTable);
                            }
                        }
                        else if (placeholders.Any())
                        {
                            // Placeholder controls carry fixed label text, such as row or column
                            // captions, that identifies which clean table holds the data. A report
                            // table with no placeholders that is not a one-cell table receives
                            // nothing.
                            List<string> phCCTexts = new List<string>();
                            foreach (ContentControl phCC in placeholders)
                            {
                                string temp = phCC.Range.Text;
                                //强制换行，合并数据--10-17有些表格不在同一段落内
                                temp = Regex.Replace(temp, @"\r|\a", "");
                                phCCTexts.Add(temp);
                            }

                            Table cleanDocTable = null;
                            foreach (var table in cleanDocTables)
                            {
                                var tableRangeText = table.Range.Text;
                                // A clean table is chosen only if its text contains every
                                // placeholder text. For example, placeholders "Item" and "Amount"
                                // select the first remaining table whose text includes both
                                // strings, even if the words sit in different cells.
                                if (phCCTexts.All(t => { return tableRangeText.Contains(t); }))
                                {
                                    cleanDocTable = table;
                                    break;
                                }
                            }

                            if (cleanDocTable != null)
                            {
                                cleanDocTables.Remove(cleanDocTable);

                                // Tables without tuple controls have a fixed shape and are copied
                                // cell by cell. Otherwise only the first tuple control is used to
                                // grow the report table's repeating rows.
                                if (tuples.Count == 0)
                                {
                                    ImportCommonTable(cleanDocTable, reportDocTable);
                                }
                                else
                                {
                                    ImportTupleTable(cleanDocTable, reportDocTable, tuples.First());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies values only when both tables have the same number of cells; otherwise it does
        /// nothing. Cells are paired by RowIndex and ColumnIndex, and an empty clean value never
        /// overwrites the report. Any exception is logged and swallowed, so cells already written
        /// stay written.
        /// </summary>
        static void ImportCommonTable(Table cleanDocTable, Table reportDocTable)
        {
            try
            {
                var cleanDocCells = cleanDocTable.Range.Cells.ToList();
                var reportDocCells = reportDocTable.Range.Cells.ToList();
                var reportDoc = reportDocTable.Range.Document;
                Mapping mapping = DocumentInfo.Get(reportDoc).Mapping;
                //行列数相同
                if (cleanDocCells.Count == reportDocCells.Count)
                {
                    foreach (var cell in reportDocCells)
                    {
                        using (var cellRange = cell.Range)
                        {
                            // Only the first content control in a cell decides how that cell is
                            // filled.
                            var cc = cellRange.ContentControls.FirstOrDefault();

                            //没有内容控件
                            if (cc == null)
                            {
                                var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                if (cleanDocCell != null)
                                {
                                    var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);
                                    if (!string.IsNullOrEmpty(cleanDocCellValue))
                                    {
                                        WordHelper.SetCellValue(cell, cleanDocCellValue, true, true);
                                    }
                                }
                            }
                            else
                            {
                                var tag = cc.Tag;
                                if (!string.IsNullOrEmpty(tag))
                                {
                                    // The tag is tested by prefix here, not looked up by element
                                    // type, so any tag starting with the Item type name, ignoring
                                    // case, counts as an item.
                                    if (tag.StartsWith(MappingElementType.Item.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                        if (cleanDocCell != null)
                                        {
                                            var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);
                                            if (!string.IsNullOrEmpty(cleanDocCellValue))
                                            {
                                                WordHelper.SetContentControlValue(cc, cleanDocCellValue);

                                                // Three concepts are also copied into XbrlInfo
                                                // (ZhengQuanDaiMa, ZhengQuanJianCheng,
                                                // ZhuBanQuanShang). Each time, XbrlInfo is reloaded
                                                // from the report and saved back, so fields saved
                                                // earlier are kept.
                                                var mappingItem = mapping.GetMappingById(tag) as Item;

                                                if (mappingItem.Concept.Name == XbrlConsts.证券代码)
                                                {
                                                    XbrlInfo info = new XbrlInfo(reportDoc);
                                                    info.ZhengQuanDaiMa = cleanDocCellValue;
                                                    info.SaveToWord(reportDoc);
                                                }
                                                else if (mappingItem.Concept.Name == XbrlConsts.证券简称)
                                                {
                                                    XbrlInfo info = new XbrlInfo(reportDoc);
                                                    info.ZhengQuanJianCheng = cleanDocCellValue;
                                                    info.SaveToWord(reportDoc);
                                                }
                                                else if (mappingItem.Concept.Name == XbrlConsts.注册会计师)
                                                {
                                                    XbrlInfo info = new XbrlInfo(reportDoc);
                                                    info.ZhuBanQuanShang = cleanDocCellValue;
                                                    info.SaveToWord(reportDoc);
                                                }
                                            }
                                        }
                                    }
                                    else if (tag.StartsWith("SingleTable"))
                                    {
                                        var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                        if (cleanDocCell != null)
                                        {
                                            // The markers are ☑ (U+2611), ☐ (U+2610), □ (U+25A1)
                                            // or the XbrlConsts.是 text. The pattern captures a
                                            // left marker (group 1), the text between that
                                            // contains no box character (group 2), and a right
                                            // marker (group 3).
                                            var mark = "\u2611|\u2610|\u25A1|" + Regex.Escape(XbrlConsts.是);
                                            var pattern = string.Format(@"({0}){1}({2})", mark, "([^\u2611\u2610\u25A1]*?)", mark);
                                            var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);

                                            if (!string.IsNullOrEmpty(cleanDocCellValue))
                                            {
                                                bool? val = null;
                                                // The whole cell text equal to XbrlConsts.Y or
                                                // XbrlConsts.N decides directly; only other texts go
                                                // to the marker pattern.
                                                if (cleanDocCellValue == XbrlConsts.Y)
                                                {
                                                    val = true;
                                                }
                                                else if (cleanDocCellValue == XbrlConsts.N)
                                                {
                                                    val = false;
                                                }
                                                else
                                                {
                                                    Match match = Regex.Match(cleanDocCellValue, pattern, RegexOptions.IgnoreCase);

                                                    if (match.Success)
                                                    {
                                                        string left = match.Groups[1].Value;
                                                        string right = match.Groups[3].Value;
                                                        // A checked or 是 left marker means true. For
                                                        // example, "☑ yes ☐ no" gives left "☑" and true,
                                                        // while "☐ yes ☑ no" gives right "☑" and false. When
                                                        // neither side is checked, val stays null and
                                                        // nothing is written.
                                                        if (String.Equals(left, XbrlConsts.是, StringComparison.OrdinalIgnoreCase) || left == "\u2611")
                                                        {
                                                            val = true;
                                                        }
                                                        else if (String.Equals(right, XbrlConsts.是, StringComparison.OrdinalIgnoreCase) || right == "\u2611")
                                                        {
                                                            val = false;
                                                        }
                                                    }
                                                }

                                                if (val != null)
                                                {
                                                    using (var range = cc.Range)
                                                    {
                                                        // The value goes to the first content control inside
                                                        // the tagged control's range, and only if that
                                                        // control is a checkbox. val.ToString() yields
                                                        // "True" or "False".
                                                        var tempCC = range.ContentControls.FirstOrDefault();
                                                        if (tempCC != null && tempCC.Type == WdContentControlType.wdContentControlCheckBox)
                                                        {
                                                            WordHelper.SetContentControlValue(tempCC, val.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Copies cell (1,1) of the clean table into the first content control of report cell
        /// (1,1); Word collections here are 1-based. If that cell has no content control, the
        /// indexer throws and the error is only logged.
        /// </summary>
        static void ImportSingleCellTable(Table cleanDocTable, Table reportDocTable)
        {
            try
            {
                using (Cell cleanDocCell = cleanDocTable.Cell(1, 1))
                {
                    var val = WordHelper.GetCellValue(cleanDocCell);

                    ContentControl cc = reportDocTable.Cell(1, 1).Range.ContentControls[1];
                    WordHelper.SetContentControlValue(cc, val);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Grows the report table to fit the clean table, then copies values cell by cell, using
        /// the same pairing rules as ImportCommonTable. Exceptions are logged, not rethrown.
        /// </summary>
        static void ImportTupleTable(Table cleanDocTable, Table reportDocTable, ContentControl tupleCC)
        {
            try
            {
                int cleanDocTableRowsCount = cleanDocTable.Rows.Count;
                int reportDocTableRowsCount = reportDocTable.Rows.Count;
                // Row counts include every row, header rows as well. For example, a 5-row clean
                // table and a 3-row report table give diff 2, and two tuple rows are duplicated.
                // The report is never shrunk when the clean table is shorter.
                int diff = cleanDocTableRowsCount - reportDocTableRowsCount;

                //复制数据行
                if (diff > 0)
                {
                    TupleHelper.DuplicateTupleRows(tupleCC, DuplicateBlockPosition.Below, diff);
                }

                var cleanDocCells = cleanDocTable.Range.Cells.ToList();
                var reportDocCells = reportDocTable.Range.Cells.ToList();

                //行列数相同
                if (cleanDocCells.Count == reportDocCells.Count)
                {
                    foreach (var cell in reportDocCells)
                    {
                        using (var cellRange = cell.Range)
                        {
                            var cc = cellRange.ContentControls.FirstOrDefault();

                            //没有内容控件
                            if (cc == null)
                            {
                                var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);
                                if (!string.IsNullOrEmpty(cleanDocCellValue))
                                {
                                    WordHelper.SetCellValue(cell, cleanDocCellValue, true, true);
                                }
                            }
                            else
                            {
                                var tag = cc.Tag;
                                if (!string.IsNullOrEmpty(tag))
                                {
                                    // Item and tuple cells are written through SetCellValue on the
                                    // cell, not through the content control as ImportCommonTable
                                    // does for items.
                                    if (tag.StartsWith(MappingElementType.Item.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                        if (cleanDocCell != null)
                                        {
                                            var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);
                                            if (!string.IsNullOrEmpty(cleanDocCellValue))
                                            {
                                                WordHelper.SetCellValue(cell, cleanDocCellValue, true, true);
                                            }
                                        }
                                    }
                                    else if (tag.StartsWith(MappingElementType.Tuple.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        var cleanDocCell = cleanDocCells.FirstOrDefault(c => c.RowIndex == cell.RowIndex && c.ColumnIndex == cell.ColumnIndex);
                                        if (cleanDocCell != null)
                                        {
                                            var cleanDocCellValue = WordHelper.GetCellValue(cleanDocCell);
                                            if (!string.IsNullOrEmpty(cleanDocCellValue))
                                            {
                                                WordHelper.SetCellValue(cell, cleanDocCellValue, true, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        static void ImportMixedTable(Table cleanDocTable, Table reportDocTable)
        {
            try
            {
                int cleanDocTableRowsCount = cleanDocTable.Rows.Count;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Pre-order depth-first flattening that appends to the caller's list. For example, the
        /// tree A{A1, A2}, B becomes A, A1, A2, B, so each entry is followed by the next header in
        /// document order.
        /// </summary>
        static void GetFlattedHeaders(List<HierarchicalHeaderInfo> hierarchicalHeaders, List<HierarchicalHeaderInfo> flattedHeaders)
        {
            foreach (var item in hierarchicalHeaders)
            {
                flattedHeaders.Add(item);
                if (item.SubHeaders != null)
                {
                    GetFlattedHeaders(item.SubHeaders, flattedHeaders);
                }
            }
        }

        /// <summary>
        /// Searches the clean document's header stories for the announcement-number label followed
        /// by an ASCII or full-width colon. It stores the text after the label in the report's
        /// XbrlInfo.GongGaoBianHao.
        /// </summary>
        static void ImportXbrlInfo(Document cleanDoc, Document reportDoc)
        {
            using (var mainRange = cleanDoc.Range())
            {
                using (var storyRange = cleanDoc.StoryRanges)
                {
                    // Walks the ranges the StoryRanges collection yields, without following
                    // NextStoryRange. Only even-page, first-page and primary headers are examined.
                    foreach (Range range in storyRange)
                    {
                        if (range.StoryType == WdStoryType.wdEvenPagesHeaderStory ||
                            range.StoryType == WdStoryType.wdFirstPageHeaderStory ||
                            range.StoryType == WdStoryType.wdPrimaryHeaderStory)
                        {
                            var text = range.Text;
                            // Group 1 is everything after the colon up to the next carriage
                            // return. For example, header text "公告编号：ABC-12\r..." yields "ABC-12".
                            Match match = Regex.Match(text, @"公告编号[:：]([^\r]*)");
                            if (match.Success)
                            {
                                XbrlInfo info = new XbrlInfo(reportDoc);
                                info.GongGaoBianHao = match.Groups[1].Value;
                                info.SaveToWord(reportDoc);
                                // Stops at the first header that matches, so a later header's
                                // value never replaces it.
                                break;
                            }
                        }
                    }
                }
            }

            // Runs even when no announcement number was found, so values saved earlier by
            // ImportData are still bound to the report's content controls.
            XbrlInfoBinding.BindXbrlInfoToCC(reportDoc);
        }
    }
}
