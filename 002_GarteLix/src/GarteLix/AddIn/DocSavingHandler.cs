/*
 * Intercepts Word's "save with dialog" events so that a document without a file on disk is saved
 * through this add-in's own save dialog, offering the .bds extension and a name built from the
 * document's XBRL info. Register must run before Unregister, since both use the Word application
 * captured in the static field. The handler cancels Word's own save after showing its dialog, and
 * a static flag keeps a save issued from inside the handler from being intercepted again.
 */
using System.IO;
using System.Windows.Forms;
using PRILATO.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace GarteLix.Addin
{
    public class DocSavingHandler
    {
        /// <summary>
        /// Set for the duration of the handler so a save raised while it is running is passed
        /// straight through to Word.
        /// </summary>
        public static bool IsSavingDoc = false;
        private static int WordVersion;
        private static NetOffice.WordApi.Application wordApp;
        public static void Register()
        {
            wordApp = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application;
            // Parsed with the invariant culture so a version string such as "14.0" reads as 14.0
            // under any locale, then truncated to the whole major number 14.
            WordVersion = (int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture);
            wordApp.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
        }

        public static void Unregister()
        {
            wordApp.DocumentBeforeSaveEvent -= Application_DocumentBeforeSaveEvent;
        }

        static void Application_DocumentBeforeSaveEvent(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                using (Doc)
                {
                    // Plain saves without a dialog go through Word unchanged.
                    if (!SaveAsUI || IsSavingDoc)
                    {
                        return;
                    }
                    IsSavingDoc = true;
                    try
                    {
                        // Only documents with no name or no existing file get the custom dialog;
                        // saving an existing file falls through to Word's normal Save As.
                        if (string.IsNullOrEmpty(Doc.Name) || string.IsNullOrEmpty(Doc.FullName) || !File.Exists(Doc.FullName))
                        {
                            SaveFileDialog dialog = new SaveFileDialog();
                            dialog.AddExtension = true;
                            dialog.DefaultExt = "bds";
                            dialog.OverwritePrompt = true;
                            dialog.CheckFileExists = false;
                            dialog.InitialDirectory = Doc.Path;
                            dialog.Filter = "Html Report file(*.bds)|*.bds";
                            string defaultName = DocSavingHandler.GetDefaultDocName(Doc);
                            if (!string.IsNullOrEmpty(defaultName))
                            {
                                dialog.FileName = string.Format("{0}", defaultName);
                            }
                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                // SaveAs2 is used from major version 14 upward; older versions
                                // fall back to SaveAs with Word's default document format.
                                if (WordVersion >= 14)
                                {
                                    Doc.SaveAs2(dialog.FileName);
                                }
                                else
                                {
                                    Doc.SaveAs(dialog.FileName, WdSaveFormat.wdFormatDocumentDefault);
                                }
                            }
                            // Cancels Word's own save whether or not the user confirmed, so the
                            // dialog is not shown twice.
                            Cancel = true;
                        }
                    }
                    finally
                    {
                        IsSavingDoc = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds "Name（文号:No）" when both XBRL fields are filled, otherwise the name followed by
        /// "XBRL数据"; any exception yields null, and the dialog then opens without a default name.
        /// </summary>
        public static string GetDefaultDocName(Document wordDoc)
        {
            try
            {
                var info = DocumentInfo.Get(wordDoc).XbrlInfo;
                string strAuditReportNo = info.GongGaoBianHao;
                string strCompanyNameCh = info.GongGaoMingCheng;
                if (!string.IsNullOrWhiteSpace(strAuditReportNo) && !string.IsNullOrWhiteSpace(strCompanyNameCh))
                {

                    return string.Format("{0}（文号:{1}）", strCompanyNameCh, strAuditReportNo);
                }
                else
                {
                    return string.Format("{0}XBRL数据", strCompanyNameCh);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
