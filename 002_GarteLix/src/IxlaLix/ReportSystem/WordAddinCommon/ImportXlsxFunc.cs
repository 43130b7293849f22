/*
 * Reads the XML-mapped cells of an Excel workbook and writes their values into a report's mapped
 * content controls. ImportXlsx asks for the file and runs Import inside a screen lock and a custom
 * record, then reports the outcome. ReadMappedCells turns each mapped cell into a CellValue:
 * ParseXPath supplies the element and the optional context, and the sheet supplies the value.
 * Import then gives each item mapping the value of the first matching cell. Any exception, parsing
 * included, is reported to the user as an invalid file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using GarteLix.Addin;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using Document = NetOffice.WordApi.Document;
using ContentControl = NetOffice.WordApi.ContentControl;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Imports financial statements from an Excel workbook into a context report. The workbook's
    /// XML-mapped cells name an element by the last step of their XPath, optionally with its
    /// context, e.g. /xbrl/cas:Cash[@contextRef='CurrentYear']; every item mapping of that
    /// element (and context, when the cell names one) takes the cell's value.
    /// </summary>
    public static class ImportXlsxFunc
    {
        /// <summary>
        /// All failures end in the same format-error message, whatever their cause.
        /// </summary>
        public static void ImportXlsx(Document wordDoc)
        {
            string path;
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = @"Excel文件|*.xlsx";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                path = dialog.FileName;
            }
            try
            {
                int count;
                // Both scopes are disposed when Import returns or throws, before any message box
                // appears.
                using (new WordAppLockScreen())
                using (new CustomRecord("导入财务报表"))
                {
                    count = Import(wordDoc, path);
                }
                // A count of zero means no mapping matched any cell, which is reported as a likely
                // wrong file.
                MessageBoxHelper.Show(count > 0 ? "成功导入财务报表，请注意检查。" : "未发现报表项目！文件格式不对？");
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "Xlsx数据文件格式解析错误");
                MessageBoxHelper.Show("所选Xlsx数据文件格式解析错误，请选择有效的Xlsx数据文件");
            }
        }

        /// <summary>
        /// Returns how many controls were written.
        /// </summary>
        internal static int Import(Document wordDoc, string xlsxFile)
        {
            var values = ReadMappedCells(xlsxFile);
            // A workbook without usable mapped cells returns before the document is touched.
            if (values.Count == 0)
            {
                return 0;
            }
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            int count = 0;
            using (new TurnOffContentControlAddFobidden())
            {
                foreach (var mapping in new XbrlMapping(wordDoc).ItemMappings)
                {
                    ContentControl cc;
                    if (!ccs.TryGetValue(mapping.CCid, out cc))
                    {
                        continue;
                    }
                    // A cell without a context matches mappings of any context, while a cell with
                    // one must equal ContextId exactly. Example: a cell for Cash with no context
                    // fills a Cash/PriorYear mapping. When several cells match, the first in
                    // workbook order wins.
                    var cell = values.FirstOrDefault(v => v.EleName == mapping.EleName && (v.ContextId == null || v.ContextId == mapping.ContextId));
                    if (cell == null)
                    {
                        continue;
                    }
                    XbrlUtils.SetCCValue(cc, cell.Value);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// EleName and ContextId come from ParseXPath; Value is filled in by ReadMappedCells.
        /// </summary>
        internal class CellValue
        {
            public string EleName;
            public string ContextId;
            public string Value;
        }

        internal static List<CellValue> ReadMappedCells(string xlsxFile)
        {
            var result = new List<CellValue>();
            // ReadWrite sharing lets the file be read while Excel still has it open.
            using (var stream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var doc = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = doc.WorkbookPart;
                var sharedStrings = workbookPart.SharedStringTablePart == null ? null : workbookPart.SharedStringTablePart.SharedStringTable;
                foreach (var worksheetPart in workbookPart.WorksheetParts)
                {
                    // Only sheets with single-cell XML mappings contribute values.
                    if (worksheetPart.SingleCellTablePart == null)
                    {
                        continue;
                    }
                    // Listed once per sheet so that each mapped cell is looked up by its
                    // reference, for example "B5".
                    var cells = worksheetPart.Worksheet.Descendants<Cell>().ToList();
                    foreach (var xmlCell in worksheetPart.SingleCellTablePart.SingleXmlCells.Elements<SingleXmlCell>())
                    {
                        var properties = xmlCell.XmlCellProperties == null ? null : xmlCell.XmlCellProperties.XmlProperties;
                        // A missing XPath gives null from ParseXPath, and the cell is skipped.
                        var target = ParseXPath(properties == null || properties.XPath == null ? null : properties.XPath.Value);
                        if (target == null)
                        {
                            continue;
                        }
                        var cell = cells.FirstOrDefault(c => c.CellReference != null && c.CellReference.Value == xmlCell.CellReference.Value);
                        // Mapped cells with no stored value, including empty ones, are skipped.
                        if (cell == null || cell.CellValue == null)
                        {
                            continue;
                        }
                        string value = cell.CellValue.Text;
                        // For shared strings the cell text is an index into the table: "3" selects
                        // the fourth item. A non-integer index makes int.Parse throw, which ends
                        // the import.
                        if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && sharedStrings != null)
                        {
                            value = sharedStrings.Elements<SharedStringItem>().ElementAt(int.Parse(value)).InnerText;
                        }
                        target.Value = value;
                        result.Add(target);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// "/xbrl/cas:Cash[@contextRef='CurrentYear']" gives Cash in CurrentYear; without a
        /// contextRef predicate the context is null.
        /// </summary>
        internal static CellValue ParseXPath(string xpath)
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return null;
            }
            // Takes the last step after the final slash and drops any namespace prefix, allowing
            // one trailing bracket predicate. "/xbrl/cas:Cash" gives Cash, and "/xbrl/Cash[1]"
            // gives Cash with no context.
            var m = Regex.Match(xpath, @"/(?:[\w\.\-]+:)?([\w\.\-]+)(\[(?<pred>[^\]]*)\])?$");
            if (!m.Success)
            {
                return null;
            }
            var result = new CellValue { EleName = m.Groups[1].Value };
            // The contextRef value may be in single or double quotes, with spaces allowed around
            // "=".
            var ctx = Regex.Match(m.Groups["pred"].Value, @"@contextRef\s*=\s*['""]([^'""]*)['""]");
            if (ctx.Success)
            {
                result.ContextId = ctx.Groups[1].Value;
            }
            return result;
        }
    }
}
