/*
 * Shows the document settings dialog over the Word window and writes the confirmed values back
 * into the document's XBRL info. The content-control relation is updated only when its switch
 * changes. For the report codes grzqbd and gsaqbdd, the report year is also saved, and a confirmed
 * change of financial statement reloads the active paragraph and rebuilds the relation.
 */
using PRILATO.Common.WordAddin;
using PRILATO.Common;
using NetOffice.WordApi;
using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class DocumentSettingFunc
    {
        /// <summary>
        /// 打开公共属性
        /// </summary>      
        /// <param name="wordDoc"></param>
        public static void OpenDocumentSetting(Document wordDoc)
        {
            DocumentContext documentContext = DocumentContext.GetContext(wordDoc);
            XbrlInfo _XbrlInfo = new XbrlInfo(wordDoc);

            // Only these two report codes get the report-year field and the financial-statement
            // switch.
            bool isGrzqbd = _XbrlInfo.ReportCode == "grzqbd" || _XbrlInfo.ReportCode == "gsaqbdd";
            bool relationSWitch = ContentControlRelationFunc.IsContentControlRelation(wordDoc);
            GarteLix_AddIn.DocumentSettingMenu controlInfoMenu = new GarteLix_AddIn.DocumentSettingMenu(_XbrlInfo, documentContext.ReportConfig, documentContext.FinacialStatement, isGrzqbd, relationSWitch, wordDoc);

            controlInfoMenu.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            IntPtr h = PRILATO.Common.WordAddin.WordHelper.GetActiveWordHwnd(wordDoc.Application);
            // With a valid window handle, the WPF dialog is owned by Word and stays above it; with
            // a zero handle, it opens unowned.
            if (h != IntPtr.Zero)
            {
                System.Windows.Interop.WindowInteropHelper b = new System.Windows.Interop.WindowInteropHelper(controlInfoMenu);

                b.Owner = h;
            }
            bool? ret = controlInfoMenu.ShowDialog();
            // Closing or cancelling the dialog, so that ret is false or null, leaves the document
            // unchanged.
            if (ret == true)
            {
                //保存公告属性
                _XbrlInfo.GongGaoBianHao = controlInfoMenu.ReportNumber;
                _XbrlInfo.GongGaoRiQi = controlInfoMenu.ReportDate;
                _XbrlInfo.ZhengQuanDaiMa = controlInfoMenu.SymbolCode;
                _XbrlInfo.ZhengQuanJianCheng = controlInfoMenu.SymbolName;
                _XbrlInfo.ZhuBanQuanShang = controlInfoMenu.HostingBroker;

                // Relation update runs only when the switch changed, so existing relations are not
                // rebuilt needlessly.
                if (relationSWitch != controlInfoMenu.IsRelation)
                {
                    ContentControlRelationFunc.Update(wordDoc, controlInfoMenu.IsRelation);
                }

                if (isGrzqbd)
                {
                    _XbrlInfo.ReportYear = controlInfoMenu.ReportYear;
                }

                //写入所有公共属性内容
                _XbrlInfo.SaveToWord(wordDoc);

                //处理默认报表的特殊切换
                if (isGrzqbd && controlInfoMenu.FinacialStatement != documentContext.FinacialStatement)
                {
                    if (PRILATO.Common.WordAddin.MessageBoxHelper.Show("合并报表与单体报表下，合同权益部分会不不同。将合并报表内容切换为单体报表内容将无法恢复为合并报表内容，是否切换？"
                         , "确认", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.OK)
                    {
                        // The new statement is set before the paragraph reload, so the reload uses
                        // it.
                        documentContext.FinacialStatement = controlInfoMenu.FinacialStatement;
                        //重新加载当前段
                        ActiveParaFunc.LoadActivePara(wordDoc);
                        //更新内容控件关联的切换
                        if (ContentControlRelationFunc.IsContentControlRelation(wordDoc))
                        {
                            // Turning the relation off and on again rebuilds it for the content
                            // that was just reloaded.
                            ContentControlRelationFunc.Update(wordDoc, false);
                            ContentControlRelationFunc.Update(wordDoc, true);
                        }
                    }
                }
            }
        }
    }
}
