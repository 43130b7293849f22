// Stands in for NetOffice.ExcelApi (Application, Workbooks, Workbook): opens an .xlsx and saves a copy through DocumentFormat.OpenXml.
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace NetOffice.ExcelApi
{
    public class Application : COMObject
    {
        public Application() { Workbooks = new Workbooks(this); }
        public Workbooks Workbooks { get; }
        public bool DisplayAlerts { get; set; } = true;
        public bool AlertBeforeOverwriting { get; set; } = true;
        public void Quit() { }
    }

    public class Workbooks : COMObject
    {
        private readonly Application _app;
        internal Workbooks(Application app) { _app = app; }

        /// <summary>Opens a workbook (fails like Excel when the file is not a readable .xlsx).</summary>
        public Workbook Open(string fileName, object updateLinks = null, object readOnly = null, object format = null, object password = null,
            object writeResPassword = null, object ignoreReadOnlyRecommended = null, object origin = null, object delimiter = null,
            object editable = null, object notify = null, object converter = null, object addToMru = null, object local = null, object corruptLoad = null)
        {
            var bytes = File.ReadAllBytes(fileName);
            var ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;
            SpreadsheetDocument doc;
            try { doc = SpreadsheetDocument.Open(ms, true); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException("Excel cannot open the file '" + Path.GetFileName(fileName) + "': " + e.Message); }
            return new Workbook(_app, doc, ms, Path.GetFullPath(fileName));
        }
    }

    public class Workbook : COMObject
    {
        private readonly Application _app;
        private SpreadsheetDocument _doc;
        private MemoryStream _ms;
        internal Workbook(Application app, SpreadsheetDocument doc, MemoryStream ms, string fullName) { _app = app; _doc = doc; _ms = ms; FullName = fullName; }

        public string FullName { get; private set; }

        /// <summary>Writes the workbook to a new file (an existing file is replaced when alerts are off).</summary>
        public void SaveAs(object filename = null, object fileFormat = null, object password = null, object writeResPassword = null,
            object readOnlyRecommended = null, object createBackup = null, object accessMode = null, object conflictResolution = null,
            object addToMru = null, object textCodepage = null, object textVisualLayout = null, object local = null)
        {
            var path = Path.GetFullPath(Convert.ToString(filename));
            if (File.Exists(path) && _app.DisplayAlerts && _app.AlertBeforeOverwriting)
                throw new System.Runtime.InteropServices.COMException("A file named '" + path + "' already exists.");
            // written from the workbook's own stream (Clone into a new stream fails under Mono's packaging)
            _doc.Save();
            File.WriteAllBytes(path, _ms.ToArray());
            FullName = path;
        }

        public void Close(object saveChanges = null, object filename = null, object routeWorkbook = null)
        {
            try { _doc?.Dispose(); } catch { }
            _doc = null;
            _ms?.Dispose();
            _ms = null;
        }
    }
}

namespace NetOffice.ExcelApi.Enums
{
    public enum XlFileFormat { xlOpenXMLWorkbook = 51, xlWorkbookDefault = 51, xlCSV = 6 }
}

namespace NetOffice.ExcelApi.Tools
{
    /// <summary>Marker so that the namespace exists; nothing from it is used.</summary>
    public static class ExcelToolsInfo { }
}
