/*
 * Pastes a table copied from another application into the Word table under the selection, one cell
 * at a time. The clipboard's "HTML Format" text is read, and HtmlConverter turns its tables into
 * rows of cell strings. Those strings are written into the selected table starting at the selected
 * cell, which lets content controls keep their type and formatting. All edits go into one custom
 * undo record, and screen updating stays off until the paste ends. The static cancelAlert flag is
 * shared between a paste run and the per-cell error dialog, and each paste resets it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Logger = PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Range = NetOffice.WordApi.Range;
using Table = NetOffice.WordApi.Table;
using NotesFor.HtmlToOpenXml;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Stateless helper apart from cancelAlert, so two pastes must not run at once.
    /// </summary>
    class PasteTableFunc
    {
        /// <summary>
        /// Set to true when the user picks Skip in the format-error dialog, so later cells in the
        /// same paste raise no dialog; each PasteTable/PasteTable2 call resets it before writing
        /// cells.
        /// </summary>
        static bool cancelAlert = false;

        /// <summary>
        /// Variant that falls back to Word's own Paste when the clipboard holds no table rows or
        /// the selection is outside a table; the tracked-revisions check comes only after those two
        /// fallbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PasteTable2(WordAddinBase addin)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "PasteTable"))
            {

                // Screen updating and the wait cursor are switched here and restored in the
                // finally block, so an early return or exception still leaves Word usable.
                addin.Application.ScreenUpdating = false;
                using (var system = addin.Application.System)
                {
                    system.Cursor = WdCursorType.wdCursorWait;
                }
                try
                {
                    using (Selection selection = addin.Application.Selection)
                    {
                        // Null means no HTML or no "<table " in it; an empty list means the HTML
                        // converter produced no table rows. Both cases are handled alike.
                        List<List<string>> dataTable = TryGetTableCellValuesFromClipboard();
                        if (dataTable == null || dataTable.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }

                        if (selection.Tables.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }
                        // Cells are written one at a time, so tracked changes would record each
                        // cell as a revision; the paste is refused instead.
                        if (selection.Document.TrackRevisions)
                        {
                            MessageBox.Show("文档处于修订状态，请禁用修订模式后再试");
                            return;
                        }
                        // Word row and column indexes are 1-based, and the first selected cell is
                        // the paste anchor.
                        int selColumnIndex = selection.Cells[1].ColumnIndex;
                        int selRowIndex = selection.Cells[1].RowIndex;
                        using (var selectedTable = selection.Tables[1])
                        using (var rows = selectedTable.Rows)
                        using (var columns = selectedTable.Columns)
                        {
                            int columnCnt = columns.Count;
                            int rowCnt = rows.Count;
                            // Extra clipboard rows are dropped rather than rows being added. For
                            // example, a 10-row table with the anchor on row 8 and 5 data rows
                            // gives 10 < 12, so only 10-8+1 = 3 rows are kept. Extra columns are
                            // left for SetCellsValue to skip.
                            if (rowCnt < selRowIndex + dataTable.Count - 1)
                            {
                                dataTable = dataTable.Take(rowCnt - selRowIndex + 1).ToList();
                            }
                            try
                            {
                                // Lets the format-error dialog appear again for this paste, even
                                // if Skip was chosen last time.
                                cancelAlert = false;
                                UndoRecord undoRecord = null;
                                bool removeUndoRecord = false;
                                // Groups every cell edit into a single undo step named "粘贴". If
                                // the undo record is unavailable, the paste still runs without
                                // grouping.
                                try
                                {
                                    undoRecord = addin.Application.UndoRecord;
                                    undoRecord.StartCustomRecord("粘贴");

                                }
                                catch
                                {
                                    // Marks that no custom record was started, so EndCustomRecord
                                    // must not be called.
                                    removeUndoRecord = true;
                                }
                                // SetCellsValue stops silently on the first failing cell, so the
                                // record below is still ended and earlier cells stay written.
                                SetCellsValue(selectedTable, selRowIndex, selColumnIndex, dataTable);
                                if (!removeUndoRecord)
                                {
                                    undoRecord.EndCustomRecord();
                                }
                                if (undoRecord != null)
                                {
                                    undoRecord.Dispose();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.LogHelper.LogErrMsg(e, "粘贴");
                            }
                        }
                    }
                }
                finally
                {
                    addin.Application.ScreenUpdating = true;
                    using (var system = addin.Application.System)
                    {
                        system.Cursor = WdCursorType.wdCursorNormal;
                    }
                }
            }
        }

        /// <summary>
        /// Variant that shows a message and stops when the clipboard holds no table rows. It also
        /// refuses tracked revisions before checking whether the selection is in a table, and only
        /// then falls back to a plain Paste.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PasteTable(WordAddinBase addin)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "PasteTable"))
            {

                addin.Application.ScreenUpdating = false;
                using (var system = addin.Application.System)
                {
                    system.Cursor = WdCursorType.wdCursorWait;
                }
                try
                {
                    using (Selection selection = addin.Application.Selection)
                    {
                        List<List<string>> dataTable = TryGetTableCellValuesFromClipboard();
                        if (dataTable == null || dataTable.Count == 0)
                        {
                            MessageBox.Show("剪贴板中内容不是表格，或者不是RTF格式，请返回其他应用程序重新复制表格内容");
                            return;
                        }

                        if (selection.Document.TrackRevisions)
                        {
                            MessageBox.Show("文档处于修订状态，请禁用修订模式后再试");
                            return;
                        }

                        // Outside a table there is no grid to fill, so Word's normal paste is
                        // used.
                        if (selection.Tables.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }

                        int selColumnIndex = selection.Cells[1].ColumnIndex;
                        int selRowIndex = selection.Cells[1].RowIndex;
                        using (var selectedTable = selection.Tables[1])
                        using (var rows = selectedTable.Rows)
                        using (var columns = selectedTable.Columns)
                        {
                            int rowCnt = rows.Count;
                            // Same row truncation as PasteTable2: rows past the table's last row
                            // are dropped.
                            if (rowCnt < selRowIndex + dataTable.Count - 1)
                            {
                                dataTable = dataTable.Take(rowCnt - selRowIndex + 1).ToList();
                            }
                            try
                            {
                                cancelAlert = false;
                                UndoRecord undoRecord = null;
                                bool removeUndoRecord = false;
                                try
                                {
                                    undoRecord = addin.Application.UndoRecord;
                                    undoRecord.StartCustomRecord("粘贴");

                                }
                                catch
                                {
                                    removeUndoRecord = true;
                                }
                                SetCellsValue(selectedTable, selRowIndex, selColumnIndex, dataTable);
                                if (!removeUndoRecord)
                                {
                                    undoRecord.EndCustomRecord();
                                }
                                if (undoRecord != null)
                                {
                                    undoRecord.Dispose();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.LogHelper.LogErrMsg(e, "粘贴");
                            }
                        }
                    }
                }
                finally
                {
                    addin.Application.ScreenUpdating = true;
                    using (var system = addin.Application.System)
                    {
                        system.Cursor = WdCursorType.wdCursorNormal;
                    }
                }
            }
        }

        /// <summary>
        /// Writes dataTable into the table with the anchor at (selRowIndex, selColumnIndex) and
        /// picks one of two strategies. Small pastes or irregular grids look up each target cell by
        /// its row and column index. Larger pastes on a regular grid read content-control IDs once
        /// from an Open XML copy of the covered rows and then address cells by row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellsValue(Table selectedTable, int selRowIndex, int selColumnIndex,List<List<string>> dataTable)
        {
            var xbrlMapping = new XbrlMapping(selectedTable.Range.Document);
            var context = DocumentContext.GetContext(selectedTable.Range.Document);
            Rows rows = selectedTable.Rows;
            // Total number of values to paste across all rows, since rows may differ in length.
            int cellCount = dataTable.Sum(t => t.Count);

            bool singleSelected = false;
            try
            {
                int rCnt = selectedTable.Rows.Count;
                int cCnt = selectedTable.Columns.Count;
                // If the table's cell count differs from rows × columns, some cells are merged or
                // split, so the grid is irregular; if reading the counts throws, the table is
                // treated the same way.
                if (selectedTable.Range.Cells.Count != rCnt * cCnt)
                {
                    singleSelected = true;
                }
            }
            catch
            {
                singleSelected = true;
            }
            // Threshold example: 3 rows of 6 values gives 18 cells, which takes this lookup path;
            // 4 rows of 5 gives 20 cells, which takes the row-based path when the grid is regular.
            if (cellCount < 20 || singleSelected)
            {
                // Collects every cell once so each target can be found by its real
                // RowIndex/ColumnIndex. Positions with no matching cell, such as past the right
                // edge or inside a merge, are skipped.
                List<Cell> cells = selectedTable.Range.Cells.ToList();
                for (int rowIndexOffset = 0; rowIndexOffset < dataTable.Count; rowIndexOffset++)
                {
                    for (int columnIndex = 0; columnIndex < dataTable[rowIndexOffset].Count; columnIndex++)
                    {
                        try
                        {
                            var cell = cells.Where(c => c.RowIndex == selRowIndex + rowIndexOffset && c.ColumnIndex == selColumnIndex + columnIndex).FirstOrDefault();
                            if (cell != null)
                            {
                                InsertIntoCell(cell, dataTable[rowIndexOffset][columnIndex], xbrlMapping, context.XbrlTaxonomy);
                            }
                        }
                        catch
                        {
                            // Any failure, including OperationCanceledException from the Stop
                            // button, ends the whole paste here. Cells written before it stay
                            // written.
                            return;
                        }
                    }
                }
            }
            else
            {
                // Widest data row, used as the column size of the content-control ID grid.
                int maxColumns = dataTable.Max(t => t.Count);
                // Range that spans from the anchor row to the last pasted row, so only those rows
                // are exported for the ID scan and the content-control lookup.
                var wholeTableRange = selectedTable.Range.Document.Range(rows[selRowIndex].Range.Start, rows[selRowIndex + dataTable.Count - 1].Range.End);
                var cc = WordHelper.GetAllContentControlsDic(wholeTableRange);
                // ccIdRange[i, j] holds the ID of the content control for data row i, column j,
                // relative to the anchor, or null when that cell has none.
                string[,] ccIdRange = GetCCIdInCells(selColumnIndex, dataTable, maxColumns, wholeTableRange);
                using (new ProcessTimer(typeof(Logger.LogHelper), "Insert into each cell"))
                {
                    for (int i = 0; i < dataTable.Count; i++)
                    {
                        using (var cells = rows[selRowIndex + i].Cells)
                        {
                            // Stops at the row's last cell, so data wider than the table is
                            // ignored. For example, with anchor column 4 in a 5-cell row, only j =
                            // 0 and 1 are written.
                            for (int j = 0; j < dataTable[i].Count && selColumnIndex + j <= cells.Count; j++)
                            {
                                try
                                {
                                    // Looking up the control by ID in the prebuilt dictionary
                                    // replaces a per-cell query of Word's ContentControls
                                    // collection.
                                    string ccId = ccIdRange[i, j];
                                    ContentControl cc0 = null;
                                    if (!string.IsNullOrEmpty(ccId))
                                    {
                                        cc.TryGetValue(ccId, out cc0);
                                    }
                                    // Calls the overload that takes the control directly; a null
                                    // cc0 means the cell text is set as plain text.
                                    InsertIntoCell(cells[selColumnIndex + j], dataTable[i][j], cc0, xbrlMapping, context.XbrlTaxonomy);
                                }
                                catch
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the grid of content-control IDs for the rows in tableRange by reading its Open
        /// XML package. Rows are counted by their position in the range, which lines up with
        /// dataTable rows because the range starts at the anchor row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[,] GetCCIdInCells(int selColumnIndex, List<List<string>> dataTable, int dataColumns, NetOffice.WordApi.Range tableRange)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "GetStddId"))
            {
                // Turns the 1-based Word column index into the 0-based position used when counting
                // cell elements below.
                selColumnIndex--;
                string[,] result = new string[dataTable.Count, dataColumns];
                // The package holds only the given range, so its first body table contains just
                // the pasted rows.
                using (var stream = OpcHelper.GetPackageStreamFromRange(tableRange))
                using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
                {
                    DocumentFormat.OpenXml.Wordprocessing.Table t1 = doc.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().FirstOrDefault();
                    int rowCnt = 0;
                    foreach (var tableElement in t1.Elements())
                    {
                        // A row may be wrapped in a row-level content control (SdtRow); in that
                        // case the TableRow inside it is used.
                        TableRow r = null;
                        if (tableElement is TableRow)
                        {
                            r = tableElement as TableRow;
                        }
                        else if (tableElement is SdtRow)
                        {
                            r = tableElement.Descendants<TableRow>().FirstOrDefault();
                        }
                        if (r != null)
                        {
                            int columnCnt = 0;
                            foreach (var cell in r.Elements())
                            {
                                // Computed before columnCnt is incremented, so it is this cell's
                                // 0-based position minus the anchor column. For example, with
                                // anchor column 3 (2 after the decrement), the third cell gives
                                // offset 0.
                                var columnIndexOffset = columnCnt - selColumnIndex;
                                // Only real cells and cell-level content controls advance the
                                // column count; row properties and other child elements do not.
                                if ((cell is TableCell) || (cell is SdtCell))
                                {
                                    columnCnt++;
                                }
                                // Only positions that have a value in this data row receive an ID.
                                if (columnIndexOffset >= 0 && columnIndexOffset < dataTable[rowCnt].Count)
                                {
                                    if (cell is TableCell)
                                    {
                                        // The last content control inside the cell is used, which
                                        // matches the choice made by the other InsertIntoCell
                                        // overload.
                                        var i = cell.Descendants<SdtElement>().LastOrDefault();
                                        if (i != null)
                                        {
                                            SdtId id = i.Descendants<SdtId>().FirstOrDefault();
                                            result[rowCnt, columnIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId((int)id.Val);
                                        }
                                    }
                                    else if (cell is SdtCell)
                                    {
                                        // For a cell wrapped in a content control, a nested
                                        // control is preferred; otherwise the wrapper's own SdtId
                                        // is used.
                                        var sdtElement = cell.Descendants<SdtElement>().LastOrDefault();
                                        if (sdtElement == null)
                                        {
                                            SdtId id = cell.Descendants<SdtId>().FirstOrDefault();
                                            result[rowCnt, columnIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId((int)id.Val);
                                        }
                                        else
                                        {
                                            SdtId id = sdtElement.Descendants<SdtId>().FirstOrDefault();
                                            result[rowCnt, columnIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId((int)id.Val);
                                        }

                                    }
                                }
                            }
                            // Counts only elements that resolved to a row, so rowCnt matches the
                            // data row index.
                            rowCnt++;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns null when the clipboard has no HTML text; otherwise returns the parsed cell
        /// rows, which may be empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<List<string>> TryGetTableCellValuesFromClipboard()
        {
            string html = GetHtmlFromClipboard();
            if (string.IsNullOrWhiteSpace(html))
            {
                return null;
            }
            return TryGetCellValues(html);
        }

        /// <summary>
        /// Parses the HTML and returns one string list per table row, holding the plain inner text
        /// of each cell. Rows from every top-level table are appended in document order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<List<string>> TryGetCellValues(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            // Quick test that must pass before parsing. The check is case-insensitive and needs
            // "<table" followed by a space.
            if (!str.ToLower().Contains("<table "))
            {
                return null;
            }
            using (var mem = new MemoryStream())
            {
                // A throwaway in-memory document supplies the main part that HtmlConverter needs;
                // only the returned elements are used.
                var doc = WordprocessingDocument.Create(mem, WordprocessingDocumentType.Document);
                doc. AddMainDocumentPart();
                IList<OpenXmlCompositeElement> converter = new HtmlConverter(doc.MainDocumentPart).Parse(str);
                List<List<string>> result = new List<List<string>>();
                foreach (var element in converter)
                {
                    if (element is DocumentFormat.OpenXml.Wordprocessing.Table)
                    {
                        // Only direct children of the table are read, so content of nested tables
                        // is folded into the outer cell's InnerText.
                        foreach (var tableElement in (element as DocumentFormat.OpenXml.Wordprocessing.Table).Elements())
                        {
                            TableRow r = null;
                            if (tableElement is TableRow)
                            {
                                r = tableElement as TableRow;
                            }
                            else if (tableElement is SdtRow)
                            {
                                r = tableElement.Descendants<TableRow>().FirstOrDefault();
                            }
                            if (r != null)
                            {
                                List<string> cells = new List<string>();
                                result.Add(cells);
                                // Each cell's InnerText joins its paragraphs with no separator, so
                                // multi-line cells become one string.
                                foreach (var cell in r.Elements())
                                {
                                    if (cell is TableCell || cell is SdtCell)
                                    {
                                        cells.Add(cell.InnerText);
                                    }

                                }
                            }
                        }
                    }
                }
                // Can be an empty list when the HTML held a table tag but the converter produced
                // no table rows.
                return result;
            }
        }

        /// <summary>
        /// Finds the content control for a cell when no ID grid is available and passes it on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertIntoCell(Cell cell, string value, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            using (var cellRange = cell.Range)
            {
                using (var ccs = cellRange.ContentControls)
                {
                    // The last control in the cell range is taken; one whose range is not inside
                    // the cell is dropped, and the cell is then handled as plain text.
                    ContentControl ccinCell = ccs.LastOrDefault();
                    if (ccinCell != null && !ccinCell.Range.InRange(cellRange))
                    {
                        ccinCell = null;
                    }
                    InsertIntoCell(cell, value, ccinCell, xbrlMapping, xbrlTaxonomy);
                }

            }
            
        }

        /// <summary>
        /// Writes one value into a cell, with the method chosen by the cell's content control.
        /// Exceptions other than the handled ones are rethrown, so the caller stops the paste.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertIntoCell(Cell cell, string value, ContentControl ccInCell, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            // Every pasted value passes through DBC_SBC_Converter.ToDBC before it is compared or
            // written.
            value = DBC_SBC_Converter.ToDBC(value);
            // A cell with no content control gets the value as its whole text.
            if (ccInCell == null)
            {

                using (new ProcessTimer(typeof(Logger.LogHelper), $"Set No Cc Cell[{cell.RowIndex},{cell.ColumnIndex}]"))
                {
                    using (var cellRange = cell.Range)
                    {
                        cellRange.Text = value;
                    }
                }
                return;
            }

            // Locked controls are skipped with a warning but no exception, so the paste goes on
            // with the next cell.
            if (ccInCell.LockContents)
            {
                MessageBox.Show("单元格["+ cell.RowIndex.ToString() + "," + cell.ColumnIndex.ToString() + "]" + "不可编辑，注意这类单元格不要粘贴");
                return;
            }

            // Only these five control types receive a value. Other types, such as picture or check
            // box controls, are left unchanged without a message.
            WdContentControlType type = ccInCell.Type;
            if (type == WdContentControlType.wdContentControlText ||
                type == WdContentControlType.wdContentControlComboBox ||
                type == WdContentControlType.wdContentControlDate ||
                type == WdContentControlType.wdContentControlDropdownList ||
                type == WdContentControlType.wdContentControlRichText)
            {
                try
                {
                    // A value equal to the control's placeholder text counts as empty, so the
                    // control is cleared rather than filled with the placeholder wording.
                    if (ccInCell.PlaceholderText != null && ccInCell.PlaceholderText.Value == value)
                    {
                        if (type == WdContentControlType.wdContentControlDropdownList)
                        {
                            XbrlUtils.ClearCCValue(ccInCell, null);
                        }
                        else
                        {
                            ccInCell.Range.Text = "";
                        }
                    }
                    else if (type == WdContentControlType.wdContentControlText)
                    {
                        // Stays empty if Format throws, so a value that fails validation clears
                        // the control instead of being written raw.
                        string text = string.Empty;
                        try
                        {
                            // Without a taxonomy there are no element rules, so the value is
                            // written unchanged.
                            if (xbrlTaxonomy != null)
                            {
                                text = Format(ccInCell, xbrlMapping, xbrlTaxonomy, value);
                            }
                            else
                            {
                                text = value;
                            }

                        }
                        catch (Exception )
                        {
                            // The dialog appears only for non-blank input once the literal
                            // "&nbsp;" is removed. Skip silences it for the rest of this paste.
                            // Stop selects the failing control and aborts through SetCellsValue's
                            // catch.
                            if (!cancelAlert && !string.IsNullOrWhiteSpace(value.Replace("&nbsp;", "")))
                            {
                                var secceedConvert = new PasteTableErrorAlert()
                                {
                                    StartPosition = FormStartPosition.CenterScreen
                                };
                                secceedConvert.ShowDialog();
                                if(secceedConvert.Skip)
                                {
                                    cancelAlert = true;
                                }
                                if (secceedConvert.Stop)
                                {
                                    ccInCell.Range.Select();
                                    Logger.LogHelper.LogInfoMsg("取消粘贴");
                                    throw new OperationCanceledException();
                                }
                            }
                        }
                        // Writes the formatted text, or the empty string left after a failed
                        // format with Skip or no dialog.
                        ccInCell.Range.Text = text;
                    }
                    else if (type == WdContentControlType.wdContentControlDropdownList)
                    {
                        // A value is accepted only when it exactly matches an entry's display
                        // text. A match selects that entry and then updates linked paragraphs, and
                        // errors from that update are ignored.
                        var entry = ccInCell.DropdownListEntries.Where(t => t.Text == value).FirstOrDefault();
                        if (entry != null)
                        {
                            entry.Select();
                            try
                            {
                             SwitchOptionParaFunc.UpdateLinkPara(ccInCell, false, true, null);
                            }
                            catch { }
                        }
                        else
                        {
                            // With no matching entry the control is cleared, so it does not keep
                            // its previous choice.
                            XbrlUtils.ClearCCValue(ccInCell, null);
                        }
                    }
                    else
                    {
                        // Combo box, date and rich text controls take the value as their text.
                        ccInCell.Range.Text = value;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    // Reports the failing cell, then rethrows so SetCellsValue stops the rest of
                    // the paste.
                    MessageBox.Show("单元格[" + cell.RowIndex.ToString() + "," + cell.ColumnIndex.ToString() + "]" + "粘贴失败，请检查每个单元格类型是否能对应，如单元格为文本框，不能粘贴列表框的值，如有余下的行列，请退出并撤销后再次粘贴，这种情况会导致程序无响应或断开");
                    throw;
                }
            }
        }
        /// <summary>
        /// Formats content with the XBRL mapping found by the control's ID. If there is no mapping,
        /// or it is not an ItemMapping, content is returned as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Format(ContentControl contentControl, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, string content)
        {
            ItemMapping curMapping = xbrlMapping.FindMappingByCC(contentControl.ID) as ItemMapping;
            if (curMapping != null)
            {
                return InputValidationAndOptionalParaUpdateFunc.FormateValue(curMapping.EleName, content, xbrlTaxonomy, curMapping.Decimals, curMapping.Format);
            }
            return content;
        }

        /// <summary>
        /// Returns the clipboard's "HTML Format" data as a string, or null when that format is
        /// missing, the clipboard cannot be opened, or the data is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetHtmlFromClipboard()
        {
            // The clipboard calls below are Windows' own; elsewhere "HTML Format" is read through
            // Windows Forms' clipboard.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return System.Windows.Forms.Clipboard.GetData("HTML Format") as string;
            }
            // Registering the name returns the format ID already in use for "HTML Format", so the
            // data placed by other applications can be found.
            uint CF_HTML = RegisterClipboardFormatA("HTML Format");
            if (IsClipboardFormatAvailable(CF_HTML))
            {
                // Opened with this process's main window handle; if another program holds the
                // clipboard, the call fails and null is returned.
                if (OpenClipboard(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
                {

                    IntPtr ckboardHandle = GetClipboardData(CF_HTML);
                    IntPtr hMemNew = GlobalLock(ckboardHandle);
                    // Size of the clipboard memory block in bytes, which is how many bytes are
                    // copied.
                    uint dataSize = GlobalSize(ckboardHandle);
                    // Even on this early return, the block is unlocked and the clipboard closed,
                    // so it is not left locked.
                    if (dataSize == 0)
                    {
                        GlobalUnlock(ckboardHandle);
                        CloseClipboard();
                        return null;
                    }

                    // Copies the locked global memory into managed bytes before it is unlocked and
                    // the clipboard closed.
                    byte[] tempData = new byte[Convert.ToInt32(dataSize)];
                    Marshal.Copy(hMemNew, tempData, 0, Convert.ToInt32(dataSize));
                    // The bytes are decoded as UTF-8, the encoding the HTML clipboard format uses
                    // for its content.
                    string str = Encoding.UTF8.GetString(tempData);
                    GlobalUnlock(ckboardHandle);
                    CloseClipboard();
                    return str;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Win32 clipboard functions used by GetHtmlFromClipboard; OpenClipboard and CloseClipboard
        /// must be paired around GetClipboardData.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr GetClipboardData(uint uFormat);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool CloseClipboard();
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint RegisterClipboardFormatA(string lpszFormat);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool IsClipboardFormatAvailable(uint format);
        /// <summary>
        /// Global memory functions: GlobalLock maps the clipboard handle to a readable pointer
        /// until GlobalUnlock, and GlobalSize gives its byte length.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GlobalSize(IntPtr hMem);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GlobalUnlock(IntPtr hMem);
    }

}
