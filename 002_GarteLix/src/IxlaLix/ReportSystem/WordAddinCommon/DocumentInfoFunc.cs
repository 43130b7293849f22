/*
 * Returns ribbon button labels for the document that hosts a control, based on the document's
 * report context. Each known control Id gets its own text, and unknown Ids get null.
 */
using NetOffice.WordApi;
using System.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class DocumentInfoFunc
    {
        public static string GetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            using (Document doc = PRILATO.Common.WordAddin.WordHelper.GetHostingDoc(PRILATO.Common.WordAddin.WordAddinBase.Instance.Application, control))
            {
                DocumentContext context = DocumentContext.GetContext(doc);
                if (control.Id == "SwitchRelaDisplayBtn")
                {
                    // For an XBRL report with at least one content control, the label offers to
                    // exit the mode; otherwise, including an XBRL report with zero controls, it
                    // offers to enter.
                    if (context.IsReport && context.ReportConfig != null && context.ReportConfig.IsXBRL)
                    {
                        using (ContentControls ccs = doc.ContentControls)
                        {
                            if (ccs.Any())
                            {
                                return "退出XBRL映射展示模式";
                            }
                        }
                    }
                    return "进入XBRL映射展示模式";
                }
                else if (control.Id == "InfoReportBtn")
                {
                    // A document with no report configuration is labelled as uncontrolled.
                    if (context.ReportConfig != null)
                    {
                        return "报表：" + context.ReportConfig.Name;

                    }
                    return "这是一个非受控文档";
                }
                else if (control.Id == "SwitchRangeDisplayBtn")
                {
                    if (context.IsReport && context.ReportConfig != null && context.ReportConfig.IsXBRL)
                    {
                        using (ContentControls ccs = doc.ContentControls)
                        {
                            if (ccs.Any())
                            {
                                return "退出受控元素映射底纹展示";
                            }
                        }
                    }
                    return "受控元素映射底纹展示";
                }
                return null;
            }
        }

    }
}
