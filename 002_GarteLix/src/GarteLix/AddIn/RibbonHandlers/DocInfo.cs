/*
 * Ribbon handler that only supplies labels for a group of document-information controls; it shows
 * no image, is always enabled and does nothing when clicked. In a report context GetLabel
 * delegates to DocumentInfoFunc. Otherwise it builds the label itself from DocumentInfo, telling a
 * data document from a plain one: a data document is a report whose config is XBRL and which
 * contains content controls.
 */
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using System.Drawing;
using System.Linq;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 文档信息
    /// </summary>
    internal class DocInfo : RibbonHandlerBase
    {
        /// <summary>
        /// GetLabel compares these ids exactly as written, so the ribbon markup must use the same
        /// spelling. The last three are the labels DocumentInfoFunc answers in a report context.
        /// </summary>
        public override string[] RibbonIds => new[] { "Docuemnt_Mark", "Document_Config", "Document_Relation",
            "SwitchRelaDisplayBtn", "InfoReportBtn", "SwitchRangeDisplayBtn" };

        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return null;
        }

        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            return true;
        }

        public override string GetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null)
                {
                    return null;
                }

                // DocumentInfo is read up front but only used on the non-report branch.
                var info = DocumentInfo.Get(doc);
                var context = DocumentContext.GetContext(doc);
                if (context.IsReport)
                {
                    return DocumentInfoFunc.GetLabel(control);
                }
                else
                {
                    // =====================
                    // 处理非报表文档
                    // =====================

                    if (control.Id == "Docuemnt_Mark")
                    {
                        // 文档标识
                        if (info.IsReport && info.Config != null && info.Config.IsXBRL)
                        {
                            // 是使用本地数据文档
                            using (var ccs = doc.ContentControls)
                            {
                                // Any content control at all is enough; which controls they are is
                                // not checked.
                                if (ccs.Any())
                                {
                                    return "数据文档";
                                }
                            }
                        }

                        return "普通文档";
                    }
                    else if (control.Id == "Document_Config")
                    {
                        // 文档配置
                        if (info.Config != null)
                        {
                            // Appends the configuration name, so a config named X yields 配置：X;
                            // without a config the bare label is returned.
                            return "配置：" + info.Config.Name;
                        }

                        return "配置";
                    }
                    else if (control.Id == "Document_Relation")
                    {
                        // 上下文配置
                        if (info.IsReport && info.Config != null && info.Config.IsXBRL)
                        {
                            // 是使用本地数据文档
                            using (var ccs = doc.ContentControls)
                            {
                                if (ccs.Any())
                                {
                                    // The same data-document test as Docuemnt_Mark chooses between
                                    // 维护 and 查看.
                                    return "维护";
                                }
                            }
                        }

                        return "查看";
                    }
                }

                // Reached for the three report-only ids outside a report context, so those
                // controls get a null label there.
                return null;
            }
        }

        /// <summary>
        /// Clicks are ignored; these controls only display state through their labels.
        /// </summary>
        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
        }
    }
}
