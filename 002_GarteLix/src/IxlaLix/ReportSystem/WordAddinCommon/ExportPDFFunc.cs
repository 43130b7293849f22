using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Exports a context report that carries no XBRL as PDF.
    /// </summary>
    public static class ExportPDFFunc
    {
        /// <summary>
        /// Exports to pdfPath; an empty path asks where to save, next to the document under its
        /// name. The folder is opened afterwards.
        /// </summary>
        public static void Export(Document wordDoc, string pdfPath)
        {
            if (string.IsNullOrEmpty(pdfPath))
            {
                pdfPath = AskTargetPath(wordDoc, "PDF文件|*.pdf", ".pdf");
                if (pdfPath == null)
                {
                    return;
                }
            }
            try
            {
                ExportPdf(wordDoc, pdfPath);
                OpenFolder(pdfPath);
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "导出PDF出错");
                MessageBoxHelper.Show("导出PDF出错：" + ex.Message);
            }
        }

        internal static void ExportPdf(Document wordDoc, string pdfPath)
        {
            wordDoc.ExportAsFixedFormat(pdfPath, WdExportFormat.wdExportFormatPDF);
        }

        /// <summary>
        /// The save dialog, proposing the document's name in its folder; null when cancelled.
        /// </summary>
        internal static string AskTargetPath(Document wordDoc, string filter, string extension)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = filter;
                dialog.FileName = Path.GetFileNameWithoutExtension(wordDoc.Name) + extension;
                if (!string.IsNullOrEmpty(wordDoc.Path))
                {
                    dialog.InitialDirectory = wordDoc.Path;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        internal static void OpenFolder(string filePath)
        {
            try
            {
                Process.Start(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }
    }
}
