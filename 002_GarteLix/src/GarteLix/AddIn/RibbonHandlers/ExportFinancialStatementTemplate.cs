/*
 * Copies an Excel report template that ships with the add-in to a path the user picks, when a Word
 * ribbon button is clicked. The button is enabled only when the hosting document's report
 * configuration names an xlsx template. The action reads the same configuration, asks for a save
 * path, copies the file from the add-in's XbrlTemplates folder and selects it in Explorer. Both
 * the enable check and the export read the configuration from DocumentInfo first, and from
 * DocumentContext only when that gives none.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 导出《财务报告模板》菜单按钮，用于导出EXCEL财务报告模板
    /// </summary>
    class ExportFinancialStatementTemplate : RibbonHandlerBase
    {
        /// <summary>
        /// The only ribbon id this handler answers to; a new array is built on each read.
        /// </summary>
        public override string[] RibbonIds { get { return new[] { "DeploySolution.ExportFinancialStatementTemplate" }; } }
        public override System.Drawing.Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("blueprint.png");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            #region 菜单动作
            // The hosting document wrapper is disposed when the using block ends; if no document
            // hosts the control, the click does nothing.
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null) 
                { 
                    return; 
                }
                ExportXlsxTemplate(wordDoc); 
            }
            #endregion
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            #region 菜单可用性
            using (var wordDoc = WordHelper.GetHostingDoc(PRILATO.Common.WordAddin.WordAddinBase.Instance.Application, control))
            {
                PRILATO.Common.ReportConfig rptCfg = DocumentInfo.Get(wordDoc).Config;
                // DocumentContext is asked only when DocumentInfo has no config; if both give
                // null, the button is disabled.
                if (rptCfg == null)
                {
                    rptCfg = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc).ReportConfig;
                }
                if (rptCfg == null)
                {
                    return false;
                }
                // The button is enabled as soon as a template name is set; whether the file exists
                // is checked only when exporting.
                return !string.IsNullOrEmpty(rptCfg.XlsxTemplateFileName);
            }
            #endregion
        }

        #region "公共方法"

        /// <summary>
        /// Every early return leaves the disk untouched; only a failed copy or Explorer call is
        /// logged.
        /// </summary>
        public static void ExportXlsxTemplate(Document wordDoc)
        {
            PRILATO.Common.ReportConfig rptCfg = DocumentInfo.Get(wordDoc).Config;
            if (rptCfg == null)
            {
                rptCfg = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc).ReportConfig;
            }
            if (rptCfg == null)
            {
                return;
            }

            // The default name is the fixed prefix plus the report name, so a name "A/B" becomes
            // "财务报告模板_A_B" once invalid characters are replaced.
            string saveFile = SelectFileToExport("财务报告模板_" + rptCfg.Name);
            // Null or empty means the user cancelled the dialog.
            if (string.IsNullOrEmpty(saveFile))
            {
                return;
            }

            string srcFile = TryGetXlsxFileName(rptCfg);
            if (string.IsNullOrEmpty(srcFile))
            {
                MessageBoxHelper.Show("当前报表不支持EXCEL财务报告模板导出！");
                return;
            }

            if (!File.Exists(srcFile))
            {
                MessageBoxHelper.Show("EXCEL财务报告模板文件找不到，重新安装工具或请联系技术支持！");
                return;
            }

            try
            {
                // Overwrite is passed as true because the dialog has already confirmed overwriting
                // and checked that the target is not open.
                File.Copy(srcFile, saveFile, true);
                ApplicationHelper.TryOpenExplorerAndSelectFile(saveFile);
            }
            catch (Exception ex)
            {
                // Errors from the copy or from opening Explorer are shown as their message and do
                // not reach the ribbon.
                LogHelper.LogErrMsg(ex, "导出EXCEL财务报告模板失败");
                MessageBoxHelper.Show(ex.Message);
            }
        }

        private static string TryGetXlsxFileName(PRILATO.Common.ReportConfig cfg)
        {
            if (cfg == null || string.IsNullOrEmpty(cfg.XlsxTemplateFileName))
            {
                return null;
            }
            return Path.Combine(DllPathHelper.GetDllLocation(), "XbrlTemplates", cfg.XlsxTemplateFileName);
        }

        /// <summary>
        /// 选择导出的文件路径
        /// </summary>
        /// <param name="filename">默认文件名，会按照文件命名规则过滤</param>
        private static string SelectFileToExport(string filename)
        {
            // Each invalid file-name character becomes an underscore, so the suggested name is
            // valid.
            if (!string.IsNullOrEmpty(filename))
            {
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    filename = filename.Replace(c, '_');
                }
            }
            // AddExtension with DefaultExt adds .xlsx to a typed name without an extension;
            // CheckFileExists false allows new files.
            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.AddExtension = true;
            dialog.FileName = filename;
            dialog.DefaultExt = ".xlsx";
            dialog.OverwritePrompt = true;
            dialog.CheckFileExists = false;
            dialog.OverwritePrompt = true;
            dialog.Filter = "Excel 文件(*.xlsx)|*.xlsx";

            // The dialog reopens after an open file is rejected; Cancel ends the loop and returns
            // null.
            while (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string s = dialog.FileName;
                // Only files that already exist are tested for being open, so a new path is
                // returned at once.
                if (File.Exists(s) && WinAPI.IsFileOpened(s))
                {
                    MessageBoxHelper.Show("Excel文件被打开的情况下无法改写导出文件，请先关闭其他工具正在打开的文件", "保存中断",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }
                return s;
            }
            return null;
        }

        #endregion
    }
}
