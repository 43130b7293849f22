/*
 * Ribbon handler for the "cmReportSettings" control. For report documents it opens
 * ReportSettingWindow modally. If the window reports that the financial-statement reference
 * changed, it asks for confirmation in a warning box and, on OK, calls ExtDocPartHelper.Switch on
 * the document. Non-report documents are sent to DocumentSettingFunc.OpenDocumentSetting. It also
 * holds a static IsImportingXbrl flag that nothing in this class reads or writes.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Drawing;
using GarteLix.AddIn;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 报表设置。
    /// </summary>
    class ReportSettings : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return _tabIds;
            }
        }

        /// <summary>
        /// The single ribbon control id this handler answers to, returned by RibbonIds.
        /// </summary>
        string[] _tabIds = new string[] { "cmReportSettings" };


        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("IxlaLix.ReportSystem.WordAddin.Wizard.Resources.reportSettings.png");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var docInfo = DocumentInfo.Get(wordDoc);
                if (docInfo.IsReport)//已经是附注
                {
                    var win = new ReportSettingWindow(wordDoc);
                    // ShowDialog returns a nullable bool; only an explicit true goes on to the
                    // change checks, so false or null ends the action.
                    if (win.ShowDialog() == true)
                    {
                        if (win.FinacialStatementChanged)
                        {
                            // Choosing Cancel only skips the switch; nothing else the window did
                            // is reverted here.
                            if (MessageBoxHelper.Show(@"修改了【本文引用】导致强制刷新打开文档。你确定现在要刷新打开该文档吗？", @"提示"
                                , System.Windows.Forms.MessageBoxButtons.OKCancel
                                , System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
                            {
                                ExtDocPartHelper.Switch(wordDoc);
                            }
                        }//if

                        //相关方修改了，并且应用就成功的情况下。
                        if (win.IsRelatedChanged == true)
                        {
                            // This return is the last statement of the branch, so the outcome
                            // matches falling through; either way the using disposes the document
                            // wrapper.
                            return;
                        }
                    }
                }
                else
                {
                    DocumentSettingFunc.OpenDocumentSetting(wordDoc);
                }
            }
        }


        /// <summary>
        /// Same rule as FillBlank's GetEnabled, except that a report document is enabled even when
        /// it has no content controls.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null)
                {
                    return false;
                }

                var docInfo = DocumentInfo.Get(wordDoc);
                if (docInfo.IsReport)
                {
                    return true;
                }
                else
                {
                    var context = DocumentContext.GetContext(wordDoc);
                    return context.IsReport;
                }
            }
        }

        /// <summary>
        /// 是否正在导入XBRL。
        /// </summary>
        public static bool IsImportingXbrl;
    }//class
}//ns
