/*
 * Pastes table data from the clipboard's "HTML Format" entry into a Word table cell by cell, in
 * place of Word's own paste. Paste reads the HTML and turns it into rows of cell texts by
 * converting it into an in-memory Word package. It falls back to Selection.Paste when no rows come
 * out or the selection is outside a table. Rows are trimmed to fit below the first selected cell.
 * SetCellsValue then finds each target cell's mapping item from its row and column placeholders,
 * and InsertIntoCell formats the value, writes it and syncs it.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using WordTable = NetOffice.WordApi.Table;
using Document = NetOffice.WordApi.Document;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace GarteLix.Addin.RibbonHandlers
{
    class PasteTable : RibbonHandlerBase
    {
        /// <summary>
        /// These user32 calls let GetHtmlFromClipboard read the registered HTML format directly;
        /// OpenClipboard has to succeed before GetClipboardData, and CloseClipboard has to follow.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetClipboardData(uint uFormat);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseClipboard();
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint RegisterClipboardFormatA(string lpszFormat);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool IsClipboardFormatAvailable(UInt32 format);

        /// <summary>
        /// 锁定某一个内存块区域阻止其他程序进行访问的WIN32函数
        /// </summary>
        /// <param name="hMem"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalLock(IntPtr hMem);
        /// <summary>
        /// 获取内存块大小的函数
        /// </summary>
        /// <param name="hMem"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GlobalSize(IntPtr hMem);
        /// <summary>
        /// 解除内存区域锁定的函数
        /// </summary>
        /// <param name="hMem"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalUnlock(IntPtr hMem);

        /// <summary>
        /// The single ribbon control id this handler answers to.
        /// </summary>
        public override string[] RibbonIds
        {
            get { return new[] { "PasteTable" }; }
        }
        public override System.Drawing.Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return null;
        }

        /// <summary>
        /// Acts only when the control's hosting document exists and DocumentInfo marks it as a
        /// report; otherwise the click does nothing at all, not even a normal paste.
        /// </summary>
        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null)
                    return;
                var docInfo = DocumentInfo.Get(doc);
                if (docInfo.IsReport == false)
                    return;
                // Paste works on the application's current Selection, not on doc itself.
                Paste();
            }
        }
        /// <summary>
        /// Always enabled; the report check is made on click instead.
        /// </summary>
        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            return true;
        }

        /// <summary>
        /// 尝试粘贴excel表格到word表格中
        /// </summary>
        public static void Paste()
        {
            // The scopes are disposed in reverse order on every exit, including the early fallback
            // returns.
            using (new ProcessTimer(typeof(Logger.LogHelper), "尝试粘贴EXCEL表格到word表格中"))
            using (new WordAppLockScreen())
            using (var selection = WordAddinBase.Instance.Application.Selection)
            {
                var dataTable = TryGetTableCellValuesFromClipboard();

                // Without parsed rows the clipboard is pasted the usual Word way.
                if (dataTable == null || dataTable.Count == 0)
                {
                    selection.Paste();
                    return;
                }

                // The same fallback applies when the selection lies outside any table.
                if (selection.Tables.Count == 0)
                {
                    selection.Paste();
                    return;
                }

                // The 1-based row and column of the first selected cell anchor the top-left pasted
                // value.
                var selColumnIndex = selection.Cells[1].ColumnIndex;
                var selRowIndex = selection.Cells[1].RowIndex;

                using (var selectedTable = selection.Tables[1])
                using (var rows = selectedTable.Rows) //选区所有行
                using (var columns = selectedTable.Columns) //选区所有列
                {
                    var columnCount = columns.Count;
                    var rowCount = rows.Count;

                    //从选区中行列的位置开始粘贴，如果超出选区的范围，不复制
                    if (rowCount < selRowIndex + dataTable.Count - 1)
                    {
                        // E.g. a 10-row table, a selection at row 8 and 5 data rows: 10 < 8+5-1 =
                        // 12, so Take(10-8+1) keeps 3 rows for rows 8 to 10. Columns are not
                        // trimmed here; SetCellsValue skips positions without a cell.
                        dataTable = dataTable.Take(rowCount - selRowIndex + 1).ToList();
                    }

                    try
                    {
                        // The cell writes run inside these two scopes, which close whether
                        // SetCellsValue finishes or throws. An exception is logged and swallowed,
                        // so cells already written stay written.
                        using (new TurnoffTrackVersion(selection.Document))
                        using (new CustomRecord("粘贴表格"))
                        {
                            SetCellsValue(selectedTable, selRowIndex, selColumnIndex, dataTable);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "尝试粘贴Excel到word表格中时异常");
                    }
                }
            }
        }

        private static List<List<string>> TryGetTableCellValuesFromClipboard()
        {

            // Null or whitespace HTML yields null, which makes Paste fall back to a normal paste.
            var str = GetHtmlFromClipboard();
            if (string.IsNullOrWhiteSpace(str))
                return null;
            return TryGetCellValues(str);
        }

        private static string GetHtmlFromClipboard()
        {
            // The clipboard calls below are Windows' own; elsewhere "HTML Format" is read through
            // Windows Forms' clipboard.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return System.Windows.Forms.Clipboard.GetData("HTML Format") as string;
            }
            // The named format gets the same registered id on every call, so it matches what the
            // copying program registered.
            uint Format = RegisterClipboardFormatA("HTML Format");
            if (IsClipboardFormatAvailable(Format))
            {
                // The process's main window handle is given as owner. If the clipboard cannot be
                // opened, null is returned and the caller falls back to a normal paste.
                if (OpenClipboard(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
                {
                    IntPtr htmlDataPtr = GetClipboardData(Format);
                    // GlobalLock gives a readable pointer to the clipboard memory, and GlobalSize
                    // gives that block's allocated size, which is the byte count copied below.
                    IntPtr hLock = GlobalLock(htmlDataPtr);
                    uint dwSize = GlobalSize(htmlDataPtr);
                    // If dwSize is zero than there is no data in the clipboard. Don't return empty data, return null.
                    if (dwSize == 0)
                    {
                        GlobalUnlock(htmlDataPtr);
                        CloseClipboard();
                        return null;
                    }
                    // Create a byte array the same size as the data in the clipboard.
                    byte[] htmlData = new byte[(int)dwSize];
                    // Copy the data from the clipboard data pointer.
                    System.Runtime.InteropServices.Marshal.Copy(hLock, htmlData, 0, (int)dwSize);
                    // Create a UTF8 encoded string from the byte array.
                    string html = Encoding.UTF8.GetString(htmlData);

                    // After a successful OpenClipboard, unlock and close are needed on each return
                    // path; otherwise this process keeps the clipboard open.
                    GlobalUnlock(htmlDataPtr);
                    CloseClipboard();
                    return html;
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
        private static List<List<string>> TryGetCellValues(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;
            // Input with no "meta" in any letter case is rejected with null.
            if (str.ToLower().Contains("meta") == false)
                return null;

            using (var stream = new MemoryStream())
            {
                // The temporary package only hosts a main part for the converter and is discarded
                // when the stream is disposed.
                var tmpWord = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
                tmpWord.AddMainDocumentPart();
                IList<DocumentFormat.OpenXml.OpenXmlCompositeElement> newElements = new NotesFor.HtmlToOpenXml.HtmlConverter(tmpWord.MainDocumentPart).Parse(str);
                var dataTable = new List<List<string>>();
                foreach (var newElement in newElements)
                {
                    // Only top-level tables from the parse are read. Each TableRow, or the first
                    // TableRow inside an SdtRow, becomes one list, so rows can differ in length.
                    if (newElement is Table)
                    {
                        foreach (var tmpRow in (newElement as Table).Elements())
                        {
                            TableRow tableRow = null;
                            if (tmpRow is TableRow)
                            {
                                tableRow = (tmpRow as TableRow);
                            }
                            else if (tmpRow is SdtRow)
                            {
                                tableRow = tmpRow.Descendants<TableRow>().FirstOrDefault();
                            }
                            if (tableRow != null)
                            {
                                List<string> row = new List<string>();
                                // The row is added before its cells, so a row without cells still
                                // counts and keeps later rows on their target lines.
                                dataTable.Add(row);
                                foreach (var tmpCell in tableRow.Elements())
                                {
                                    // InnerText joins all text in the cell, including the text of
                                    // nested elements.
                                    if (tmpCell is TableCell || tmpCell is SdtCell)
                                        row.Add(tmpCell.InnerText);
                                }
                            }
                        }
                    }

                }
                // The result is an empty list when the HTML held no table, and Paste treats that
                // as a fallback case.
                return dataTable;
            }
        }
        private static void SetCellsValue(WordTable selectedTable, int selRowIndex, int selColumnIndex, List<List<string>> dataTable)
        {
            Document wordDoc = selectedTable.Range.Document;
            var docInfo = DocumentInfo.Get(wordDoc);
            // The table's placeholder positions are read once per paste, together with the
            // document's mapping, and every cell lookup below reuses them.
            var allPlaceHolderInfos = MappingUtils.GetPlaceholders(selectedTable, docInfo.Mapping);
            // Cells are read once and looked up by RowIndex and ColumnIndex, so a position with no
            // cell, such as one inside a merged area, is skipped.
            var allCells = selectedTable.Range.Cells.ToList();
            for (int i = 0; i < dataTable.Count; i++)
            {
                for (int j = 0; j < dataTable[i].Count; j++)
                {
                    try
                    {
                        // E.g. with the anchor at (3,2), dataTable[1][2] goes to row 4, column 4.
                        var rowIndex = selRowIndex + i;
                        var colIndex = selColumnIndex + j;
                        var cell = allCells.Where(c => c.RowIndex == rowIndex && c.ColumnIndex == colIndex).FirstOrDefault();
                        if (cell != null)
                        {
                            // The row key is the last placeholder in list order in the same row
                            // left of the cell, and the column key is the last one in the same
                            // column above it. When none is found the id stays null.
                            var rowPlaceHolder = allPlaceHolderInfos.Where(p => p.RowIndex == rowIndex && p.ColIndex < colIndex).LastOrDefault();
                            var colPlaceHolder = allPlaceHolderInfos.Where(p => p.ColIndex == colIndex && p.RowIndex < rowIndex).LastOrDefault();
                            string rowId = null, colId = null;
                            if (rowPlaceHolder != null)
                            {
                                rowId = rowPlaceHolder.Placeholder.Id;
                            }
                            if (colPlaceHolder != null)
                            {
                                colId = colPlaceHolder.Placeholder.Id;
                            }
                            var itemMappings = docInfo.Mapping.GetMappingsByPlaceholder(rowId, colId);
                            PRILATO.Common.XbrlMapping.Item itemMapping = null;
                            // A single matching mapping is taken as is. With zero or several
                            // matches, the choice depends on whether the cell sits in a content
                            // control whose tag starts with "Tuple".
                            if (itemMappings.Count == 1)
                            {
                                itemMapping = itemMappings.First();
                            }
                            else
                            {
                                using (var range = cell.Range)
                                {
                                    var parentCC = range.ParentContentControl;
                                    if (parentCC != null && parentCC.Tag != null && parentCC.Tag.StartsWith("Tuple"))
                                    {
                                        // Inside a tuple control, the mapping whose tuple parent
                                        // has an Id equal to the tag is chosen. Otherwise the
                                        // first mapping not under a tuple is chosen. With no match
                                        // the value is written unformatted and not synced.
                                        itemMapping = itemMappings.FirstOrDefault(im => im.Parent != null && im.Parent.ElementType == PRILATO.Common.XbrlMapping.MappingElementType.Tuple && im.Parent.Id == parentCC.Tag);
                                    }
                                    else
                                    {
                                        itemMapping = itemMappings.FirstOrDefault(im => im.Parent == null || !(im.Parent.ElementType == PRILATO.Common.XbrlMapping.MappingElementType.Tuple));
                                    }


                                }
                            }

                            InsertIntoCell(wordDoc, cell, dataTable[i][j], docInfo, itemMapping);

                        }
                    }
                    catch
                    {
                        return;
                    }
                }
            }
        }





        private static void InsertIntoCell(Document wordDoc, Cell cell, string value, DocumentInfo docInfo, PRILATO.Common.XbrlMapping.Item itemMapping)
        {
            // This conversion runs on every value, including values that have no mapping.
            value = PRILATO.Common.Utils.DBC_SBC_Converter.ToDBC(value);
            // Formatting happens only for a non-empty value with a mapping item.
            if (!(string.IsNullOrEmpty(value) || itemMapping == null))
            {
                ItemFormat? format = null;
                ItemUnit? itemUnit = null;
                int? decimals = null;

                PRILATO.Common.CustomFormatSettings customFormatSettings = docInfo.FormatSettings;

                var mapping = docInfo.Mapping;

                XBRLKernel.Element element = mapping.Taxonomy.GetElement(itemMapping.Concept);

                // The decimals and format come from the mapping item, its taxonomy element and the
                // document's format settings, and they drive the display formatting below.
                ItemFormatHelper.GetDecimalsAndFormat(itemMapping, element, customFormatSettings, out decimals, out format, out itemUnit);

                #region 根据精度和格式要求，重新格式化并显示值
                value = ItemFormatHelper.FormatToDisplay(value, element, mapping.Taxonomy, decimals, format);
                #endregion
            }
            using (new ProcessTimer(typeof(Logger.LogHelper), $"粘贴刷修改单元格内容 ({cell.RowIndex},{cell.ColumnIndex})"))
            {
                WordHelper.SetCellValue(cell, value, true, true);
            }
            // Sync receives the formatted value that was written, and only mapped cells are
            // synced.
            if (itemMapping != null)
                ConsistenceHelper.Sync(wordDoc, itemMapping, value);

        }

    }
}
