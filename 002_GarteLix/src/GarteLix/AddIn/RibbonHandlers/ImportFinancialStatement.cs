/*
 * Imports financial statement data from a user-chosen .xlsx workbook into the table cells of the
 * hosting Word document, and serves as the handler for a ribbon button. The button is enabled only
 * for documents whose report configuration is of the Regular type. On click, report documents go
 * through ImportXlsx here, and other documents are handed to
 * IxlaLix.ReportSystem.WordAddinCommon.ImportXlsxFunc. ImportXlsx first probes the workbook for
 * XML-mapped single cells. It then reads the first Excel table of each sheet into 1-based
 * row/column cell data, finds a Word bookmark named after that table, and writes the matching
 * cells through the document's XBRL mapping, formatting each value before it goes into the cell or
 * its content control. A workbook the OpenXML SDK cannot open is re-saved once through Excel into
 * a temp file and then read again.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common;
using PRILATO.Common.Helpers;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.Config;
using PRILATO.Common.XbrlMapping;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Nordalio;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using XBRLKernel;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Item = PRILATO.Common.XbrlMapping.Item;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;

namespace GarteLix.Addin.RibbonHandlers
{
    class ImportFinancialStatement : RibbonHandlerBase
    {
        /// <summary>
        /// Returns a new one-element array on each access; this id ties the handler to its ribbon
        /// button.
        /// </summary>
        public override string[] RibbonIds => new string[] { "garteLix.importFinancialStatement" };

        public override System.Drawing.Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("ContentTable_128");
        }

        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            // The hosting document wrapper is disposed when this block ends, so it must not be
            // kept or used after the action returns.
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc is null)
                {
                    return;
                }

                // DocumentInfo decides the import path: report documents use this class's own
                // import, and any other document is passed with the same wrapper to the shared
                // ImportXlsxFunc.
                var docinfo = DocumentInfo.Get(wordDoc);
                if (docinfo.IsReport)
                {
                    ImportXlsx(wordDoc);
                }
                else
                {
                    IxlaLix.ReportSystem.WordAddinCommon.ImportXlsxFunc.ImportXlsx(wordDoc);
                }
            }
        }

        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc is null)
                {
                    return false;
                }

                var docinfo = DocumentInfo.Get(wordDoc);
                // A report document without any content control does not take this branch and is
                // judged by the shared document context below instead.
                if(docinfo.IsReport && wordDoc.ContentControls.Any()) //至少要有一个内容控件
                {
                    // A null Config disables the button rather than throwing; otherwise only a
                    // Regular report enables it.
                    return docinfo.Config != null && docinfo.Config.Type == ReportType.Regular;
                }
                else //一般文件要求有报告配置数据
                {
                    // For the other branch, the shared document context must itself mark the
                    // document as a report with a Regular configuration.
                    var ctx = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc);
                    return ctx.IsReport && ctx.ReportConfig != null && ctx.ReportConfig.Type == ReportType.Regular;
                }
            }
        }

        /// <summary>
        /// Entry point for report documents: asks for a file, then runs the whole read-and-write
        /// inside a timing scope; cancelling the dialog returns before anything is timed or logged.
        /// </summary>
        public static void ImportXlsx(NetOffice.WordApi.Document wordDoc)
        {
            var xlsxFile = SelectFileToImport();
            if (string.IsNullOrEmpty(xlsxFile))
            {
                return;
            }

            using (new ProcessTimer(typeof(Logger.LogHelper), msg: nameof(ImportXlsx)))
            {
                try
                {
                    // The XML-map read is only a probe: any failure is logged and treated like an
                    // empty result, so a workbook without XML maps still reaches the table-based
                    // import.
                    List<ItemValue> itemValues = null;
                    try
                    {
                        itemValues = ReadItemValuesFromXlsx(xlsxFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }

                    // The table import runs only when no XML-mapped single cells were found.
                    if(itemValues is null || itemValues.Count ==0)
                    {
                        var tableDatas = ReadTableDataFromXlsx(xlsxFile);
                        int cnt = 0;
                        // These three disposable scopes wrap only the Word edits, and they are
                        // disposed in reverse order before the count is logged and the message is
                        // shown.
                        using (new WordAppLockScreen())
                        using (new TurnoffTrackVersion(wordDoc))
                        using (new CustomRecord("导入Xbrl表格数据"))
                        {
                            cnt = SetTableData(wordDoc, tableDatas);
                        }
                        // tableDatas.Count is the number of tables read, while cnt is the number
                        // of cells written, so the two logged figures count different things.
                        Logger.LogHelper.LogInfoMsg("导入表格项数(总/成功)：{0}/{1}", tableDatas.Count, cnt);
                        // Zero written cells is reported the same way as an unreadable file,
                        // whether no bookmark matched, a bookmark held no table or no cell lined
                        // up.
                        if (cnt > 0)
                        {
                            MessageBoxHelper.Show("成功导入财务报表，请注意检查。");
                        }
                        else
                        {
                            MessageBoxHelper.Show("未发现报表项目！文件格式不对？");
                        }
                    }
                    else
                    {
                        MessageBoxHelper.Show("未发现报表项目！文件格式不对？");
                    }

                    return;
                }
                catch (FileFormatException ffex)
                {
                    Logger.LogHelper.LogErrMsg(ffex, "Xlsx数据文件格式解析错误");
                    MessageBoxHelper.Show("所选Xlsx数据文件格式存在错误，无法导入");
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, "Xlsx数据文件格式解析错误");
                    MessageBoxHelper.Show("所选Xlsx数据文件格式解析错误，请选择有效的Xlsx数据文件");
                }
            }
        }

        /// <summary>
        /// Shows a picker for a single .xlsx file. It returns null when the user cancels, which
        /// ImportXlsx treats as nothing to do.
        /// </summary>
        private static string SelectFileToImport()
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = @"Excel文件|*.xlsx";
            dialog.Multiselect = false;
            dialog.CheckFileExists = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.FileName;
            } 
            
            return null;
        }

        /// <summary>
        /// One XML-mapped workbook cell: the prefix of the map's root step, the element name taken
        /// from the XPath, the cell text and the map's unique name.
        /// </summary>
        private class ItemValue
        {
            public string Namespace;
            public string ElementName;
            public string Value;
            public string AttrName;
        }

        /// <summary>
        /// Two items count as equal when ElementName and AttrName match, whatever their Namespace
        /// or Value.
        /// </summary>
        private class ItemValueComparer : IEqualityComparer<ItemValue>
        {
            public bool Equals(ItemValue source, ItemValue dest)
            {
                return source.ElementName == dest.ElementName && source.AttrName == dest.AttrName;
            }

            public int GetHashCode(ItemValue obj)
            {
                // The hashes are summed in a long and cast back to int, which keeps the low 32
                // bits. Null and empty parts both add 0, so items that Equals tells apart (null
                // versus empty) can share a hash, which hash-based collections tolerate.
                long code = 0;
                if (!String.IsNullOrEmpty(obj.ElementName))
                    code = obj.ElementName.GetHashCode();
                if (!String.IsNullOrEmpty(obj.AttrName))
                    code += obj.AttrName.GetHashCode();
                return (int)code;
            }
        }

        /// <summary>
        /// Collects every single cell bound through an Excel XML map. The stream allows shared read
        /// and write, so a workbook that is still open in Excel can be read.
        /// </summary>
        private static List<ItemValue> ReadItemValuesFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            using (FileStream stream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                SpreadsheetDocument doc = null;
                try
                {
                    doc = SpreadsheetDocument.Open(stream, false);
                }
                catch (FileFormatException)
                {
                    // Only the first attempt repairs: the repaired temp copy is read with
                    // tryRepair false, so a second format error is rethrown instead of looping.
                    if (tryRepair)
                    {
                        var newDoc = TryRepairXlsxFile(xlsxFile);
                        if (!String.IsNullOrEmpty(newDoc))
                        {
                            return ReadItemValuesFromXlsx(newDoc, tryRepair: false);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Every other open failure is wrapped as FileFormatException, so callers see
                    // one exception type for unreadable files.
                    throw new FileFormatException("格式解析错误", ex);
                }

                using (doc)
                {
                    List<ItemValue> itemValues = new List<ItemValue>();

                    foreach (var wsp in doc.WorkbookPart.WorksheetParts)
                    {
                        // Only sheets that carry a single-cell XML map part contribute; all other
                        // sheets are skipped.
                        if (wsp.SingleCellTablePart != null)
                        {
                            var singleCells = wsp.SingleCellTablePart.SingleXmlCells.Descendants<SingleXmlCell>();
                            // cells is a lazy query, so each mapped cell below rescans the sheet's
                            // cells to find its reference.
                            var cells = wsp.Worksheet.Descendants<Cell>();
                            foreach (var singleCell in singleCells)
                            {
                                string cellId = singleCell.CellReference.Value; //B14
                                var itemValue = new ItemValue();
                                // The lookup matches the exact reference text held by the map.
                                var cell = cells.FirstOrDefault(c => c.CellReference.Value == cellId);

                                //数据
                                var cellValue = cell.Elements<CellValue>().FirstOrDefault();
                                if (cellValue != null)
                                {
                                    string value = null;
                                    // A shared-string cell stores an index into the workbook's
                                    // shared string table rather than the text, so a CellValue of
                                    // "3" selects the fourth SharedStringItem. Rich-text items
                                    // have no single Text element, so their InnerText is used,
                                    // which joins all runs.
                                    if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                                    {
                                        var item = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cellValue.Text));
                                        if (item.Text != null)
                                        {
                                            value = item.Text.Text;
                                        }
                                        else
                                        {
                                            value = item.InnerText;
                                        }
                                    }
                                    else
                                    {
                                        value = cellValue.Text;
                                    }

                                    itemValue.Value = value;
                                }

                                var cellProps = singleCell.Elements<XmlCellProperties>().FirstOrDefault();
                                if (cellProps != null)
                                {
                                    //唯一名
                                    itemValue.AttrName = cellProps.UniqueName.Value;
                                    //空间、元素
                                    var xpath = cellProps.XmlProperties.XPath;
                                    if (xpath != null)
                                    {
                                        // Worked example: "/ns:Root/ns:Item/ns:Field" splits into
                                        // "", "ns:Root", "ns:Item" and "ns:Field". ElementName
                                        // becomes "ns:Item", the step before the last with its
                                        // prefix kept, and Namespace becomes "ns", the prefix of
                                        // the root step.
                                        var paths = xpath.Value.Split('/');
                                        itemValue.ElementName = paths[paths.Length - 2];
                                        itemValue.Namespace = paths[1].Split(':').FirstOrDefault();
                                    }
                                    // An item is added only when the mapped cell has
                                    // XmlCellProperties; its Value stays null when the sheet cell
                                    // has no CellValue.
                                    itemValues.Add(itemValue);
                                }
                            }
                        }
                    }
                    return itemValues;
                }
            }
        }

        /// <summary>
        /// Cells of one Excel table, keyed by the table's name, which SetTableData uses to find the
        /// matching Word bookmark.
        /// </summary>
        private class TableData
        {
            public string TableName;
            public List<TableCellData> Data;
        }

        /// <summary>
        /// Row and column are 1-based offsets from the table's top-left cell, the same numbering
        /// Word gives table cells, so values line up without conversion.
        /// </summary>
        private class TableCellData
        {
            public int RowIndex;
            public int ColIndex;
            public string Data;
        }

        /// <summary>
        /// Uses the same open-and-repair sequence as ReadItemValuesFromXlsx, but reads Excel table
        /// definitions instead of XML maps.
        /// </summary>
        private static List<TableData> ReadTableDataFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            using (FileStream stream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                SpreadsheetDocument doc = null;
                try
                {
                    doc = SpreadsheetDocument.Open(stream, false);
                }
                catch (FileFormatException)
                {
                    if (tryRepair)
                    {
                        var newDoc = TryRepairXlsxFile(xlsxFile);
                        if (!String.IsNullOrEmpty(newDoc))
                        {
                            return ReadTableDataFromXlsx(newDoc, tryRepair: false);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    throw new FileFormatException("格式解析错误", ex);
                }

                using (doc)
                {
                    List<TableData> data = new List<TableData>();

                    foreach (var wsp in doc.WorkbookPart.WorksheetParts)
                    {
                        // Only the first table definition of each sheet is read; any others on the
                        // same sheet are ignored.
                        var tablePart = wsp.TableDefinitionParts.FirstOrDefault();
                        if(tablePart != null)
                        {
                            var tableName = tablePart.Table.Name.Value;
                            var tableData = new TableData()
                            {
                                TableName = tableName,
                                Data = new List<TableCellData>()
                            };
                            // The regex takes the start cell of a range reference, so "B3:F20"
                            // gives "B3".
                            var coord = ConvertToPoint(Regex.Match(tablePart.Table.Reference.Value, @"([A-Z]+\d+):").Groups[1].Value);

                            foreach (var cell in wsp.RootElement.Descendants<Cell>())
                            {
                                var cellCoord = ConvertToPoint(cell.CellReference);
                                // Worked example: table start B3 is (66, 3) and cell D5 is (68,
                                // 5), so cx = 68 - 66 + 1 = 3 and cy = 5 - 3 + 1 = 3. The table's
                                // own top-left cell maps to (1, 1).
                                double cx = cellCoord.X - coord.X + 1;
                                double cy = cellCoord.Y - coord.Y + 1;

                                // Requiring both offsets above 1 drops the table's first row and
                                // first column, along with any cells to the left of or above the
                                // table.
                                if (cx > 1 && cy > 1)
                                {
                                    var tcdata = new TableCellData 
                                    {
                                        RowIndex=(int)cy,
                                        ColIndex = (int)cx,
                                        Data = GetCellValue(doc, cell)
                                    };
                                    tableData.Data.Add(tcdata);
                                }
                            }
                            // A table is added even when it yields no cells.
                            data.Add(tableData);
                        }
                    }
                    return data;
                }
            }
        }

        /// <summary>
        /// Resolves a cell the same way as ReadItemValuesFromXlsx: a shared-string index becomes
        /// its text, otherwise the raw CellValue text is used. It returns null when the cell has no
        /// value element.
        /// </summary>
        private static string GetCellValue(SpreadsheetDocument doc, Cell cell)
        {
            var cellValue = cell.Elements<CellValue>().FirstOrDefault();
            if (cellValue != null)
            {
                string value = null;
                if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                {
                    var item = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cellValue.Text));
                    if (item.Text != null)
                    {
                        value = item.Text.Text;
                    }
                    else
                    {
                        value = item.InnerText;
                    }
                }
                else
                {
                    value = cellValue.Text;
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Has Excel open the workbook and write it out as a new file, so the SDK gets a copy
        /// written by Excel itself. Any failure, including Excel being unavailable, returns null.
        /// </summary>
        private static string TryRepairXlsxFile(string xlsxFile)
        {
            try
            {
                using (NetOffice.ExcelApi.Application excel = new NetOffice.ExcelApi.Application())
                {
                    using (var book = excel.Workbooks.Open(xlsxFile))
                    {
                        // GetTempFileName already creates an empty file, so SaveAs must overwrite
                        // it; alerts are switched off first so Excel does not prompt about that.
                        var tmpFile = Path.GetTempFileName();
                        excel.AlertBeforeOverwriting = false;
                        excel.DisplayAlerts = false;
                        book.SaveAs(tmpFile);
                        book.Close();
                        excel.Quit();
                        return tmpFile;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// X is the character code of the first column letter and Y is the row number, so "D5"
        /// gives (68, 5). Input with no letter-digit pair throws because First runs on an empty
        /// string.
        /// </summary>
        private static Point ConvertToPoint(string cellReference)
        {
            var match = Regex.Match(cellReference, @"([A-Z]+)(\d+)");
            return new Point(match.Groups[1].Value.First(), int.Parse(match.Groups[2].Value));
        }

        /// <summary>
        /// Returns the number of cells written without an exception. For each table it locates the
        /// bookmark, takes the first Word table inside it, and copies into each mapped Word cell at
        /// or past the start coordinate the Excel value with the same row and column.
        /// </summary>
        private static int SetTableData(NetOffice.WordApi.Document wordDoc, List<TableData> tableDatas)
        {
            int cnt = 0;
            // The XBRL mapping is fetched once and shared by all tables, and its taxonomy formats
            // every cell.
            var mapping = DocumentInfo.Get(wordDoc).Mapping;
            foreach (var td in tableDatas)
            {
                // Matches either the bare table name or the name followed by "_" and twelve
                // digits, so table "BS" matches bookmark "BS_003002000000". The first match in
                // bookmark order wins, and tables with no bookmark are skipped without a message.
                var tableBookmark = wordDoc.Bookmarks.Where(bm => bm.Name == td.TableName || Regex.IsMatch(bm.Name, td.TableName + @"_\d{12}")).FirstOrDefault();
                if (tableBookmark != null)
                {
                    using (new ProcessTimer(typeof(Logger.LogHelper), msg: $"ImportTableData:{td.TableName}"))
                    using (var bookmarkRng = tableBookmark.Range)
                    {
                        if (bookmarkRng.Tables.Count > 0)
                        {
                            // Word collections are 1-based, so this is the first table in the
                            // bookmarked range.
                            var table = bookmarkRng.Tables[1];
                            GetFirstCellCoordinate(tableBookmark.Name, out int beginRowIndex, out int beginColIndex);

                            var cellMappings = MappingUtils.GetCellMappings(table, mapping);
                            foreach (var cm in cellMappings)
                            {
                                // Cells before the start row or column, such as header rows, are
                                // never overwritten, even when an Excel value exists for them.
                                if (cm.Cell.RowIndex >= beginRowIndex && cm.Cell.ColumnIndex>=beginColIndex)
                                {
                                    var data = td.Data.Where(c => c.RowIndex == cm.Cell.RowIndex
                                    && c.ColIndex == cm.Cell.ColumnIndex).FirstOrDefault();
                                    if (data != null)
                                    {
                                        // A failure on one cell is logged and skipped so the rest
                                        // of the table still imports; only successful writes
                                        // increment cnt.
                                        try
                                        {
                                            SetCellValue(wordDoc, cm.Cell, data.Data, cm.ItemMapping, mapping.Taxonomy);
                                            cnt++;
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogHelper.LogErrMsg(ex, "SetCellValue failed:");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return cnt;
        }

        /// <summary>
        /// Reads the data start cell from a bookmark name made of an alphanumeric prefix, an
        /// underscore, a three-digit row, a three-digit column, an underscore and any rest, so
        /// "BS_003002_x" gives row 3, column 2. Any other name falls back to (2, 2), which skips
        /// one header row and one label column.
        /// </summary>
        private static void GetFirstCellCoordinate(string bookmarkName, out int rowIndex, out int colIndex)
        {
            var m = Regex.Match(bookmarkName, @"^[a-zA-Z\d]+_(\d{3})(\d{3})_.*$");
            if (m.Success)
            {
                rowIndex = int.Parse(m.Groups[1].Value);
                colIndex = int.Parse(m.Groups[2].Value);
            }
            else
            {
                rowIndex = 2;
                colIndex = 2;
            }
        }

        /// <summary>
        /// 设置单元格的值，单元格内有内容控件时设置其中最后一个
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="cell"></param>
        /// <param name="value"></param>
        /// <param name="itemMapping"></param>
        /// <param name="xbrlTaxonomy"></param>
        private static void SetCellValue(NetOffice.WordApi.Document wordDoc, NetOffice.WordApi.Cell cell, string value, Item itemMapping, XbrlTaxonomy xbrlTaxonomy)
        {
            using (var cellRange = cell.Range)
            using (var innerCcs = cellRange.ContentControls)
            {
                // The InRange check keeps the last control only when its range lies inside the
                // cell range; otherwise it is dropped and the cell text is written directly.
                var innerCc = innerCcs.LastOrDefault();
                if (innerCc != null && !innerCc.Range.InRange(cellRange))
                {
                    innerCc = null;
                }

                SetCellValue(wordDoc, cell, value, innerCc, itemMapping, xbrlTaxonomy);
            }
        }

        /// <summary>
        /// Normalises the value, formats it through the mapping when there is one, writes it to the
        /// cell or the control, and then syncs the mapped item.
        /// </summary>
        private static void SetCellValue(NetOffice.WordApi.Document wordDoc, NetOffice.WordApi.Cell cell, string value, ContentControl ccInCell, Item itemMapping, XbrlTaxonomy xbrlTaxonomy)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // ToDBC runs on every non-empty value before formatting, and null becomes an empty
                // string, so the formatting and comparisons below never see null.
                value = DBC_SBC_Converter.ToDBC(value);
            }
            if (value == null)
            {
                value = string.Empty;
            }

            // Without a mapping the raw value is written unformatted and no sync happens.
            ItemFormat? itemFormat = null;
            int? itemDecimals = null;
            var formatValue = value;
            if(itemMapping != null)
            {
                itemFormat = itemMapping.Format;
                var concept = xbrlTaxonomy.GetElement(itemMapping.Concept);
                var fs = DocumentInfo.Get(cell.Range.Document).FormatSettings;
                // A document-level format setting for this concept's QName overrides both the
                // mapping's format and its decimals. When that setting's Decimals is null, the
                // decimals still fall back below.
                if (fs != null && fs.Settings != null)
                {
                    var itemSettings = fs.Settings.FirstOrDefault(s => s.Concept == concept.QName);
                    if (itemSettings != null)
                    {
                        itemDecimals = itemSettings.Decimals;
                        itemFormat = itemSettings.Format; //覆盖设定小数位数
                    }
                }

                // The decimals come from the first source that has them: the format setting, then
                // the mapping, then the concept's default.
                if (!itemDecimals.HasValue)
                {
                    if (itemMapping.Decimals.HasValue)
                    {
                        itemDecimals = itemMapping.Decimals;
                    }
                    else
                    {
                        itemDecimals = concept.GetDefaultDecimals();
                    }
                }
                formatValue = ItemFormatHelper.FormatToDisplay(value, concept, xbrlTaxonomy, itemDecimals, itemFormat);
            }
            if(ccInCell is null)
            {
                WordHelper.SetCellValue(cell, formatValue, true, true);
            }
            else
            {
                // A locked control is logged and left unchanged; returning here also skips the
                // consistency sync at the end.
                if (ccInCell.LockContents)
                {
                    Logger.LogHelper.LogErrMsg($"无法设置表格单元格 row={cell.RowIndex} col={cell.ColumnIndex} ：该单元格已锁定");
                    return;
                }
                else
                {
                    switch (ccInCell.Type)
                    {
                        case WdContentControlType.wdContentControlText:
                        case WdContentControlType.wdContentControlRichText:
                        case WdContentControlType.wdContentControlComboBox:
                            {
                                try
                                {
                                    // The comparison uses the unformatted value: when the incoming
                                    // text equals the placeholder text, the control is emptied
                                    // rather than filled with that same text.
                                    if (ccInCell.PlaceholderText != null && ccInCell.PlaceholderText.Value == value)
                                    {
                                        ccInCell.Range.Text = "";
                                    }
                                    else if (ccInCell.Type == WdContentControlType.wdContentControlText || ccInCell.Type == WdContentControlType.wdContentControlRichText)
                                    {
                                        try
                                        {
                                            // Text and rich-text controls take the formatted
                                            // value, and an exception from this write is swallowed
                                            // without logging.
                                            ccInCell.Range.Text = formatValue;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        // Combo boxes receive the raw, unformatted value.
                                        ccInCell.Range.Text = value;
                                    }
                                }
                                catch
                                {
                                    Logger.LogHelper.LogErrMsg($"无法设置表格单元格 row={cell.RowIndex} col={cell.ColumnIndex}");
                                }
                            }
                            // Other control types leave the switch without any write, yet the sync
                            // below still runs for them.
                            break;
                    }
                }
            }

            // The sync runs for every mapped cell that was not locked, including when the write
            // above was swallowed or the control type was not handled, and it always receives the
            // formatted value.
            if(itemMapping != null)
            {
                ConsistenceHelper.Sync(wordDoc, itemMapping, formatValue);
            }
        }
    }
}
