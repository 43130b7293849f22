using NetOffice.WordApi;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Brings the statement-dependent paragraphs in line with the document's financial statement
    /// (合并/单体): every selector with a part labelled as the statement shows that part.
    /// </summary>
    public static class ActiveParaFunc
    {
        public static void LoadActivePara(Document wordDoc)
        {
            var context = DocumentContext.GetContext(wordDoc);
            if (context == null || string.IsNullOrEmpty(context.FinacialStatement))
            {
                return;
            }
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            foreach (var select in new XbrlRule(wordDoc).RulerSelects)
            {
                int index = select.Parts.FindIndex(p => p.Label == context.FinacialStatement);
                ContentControl selector;
                if (index >= 0 && index != select.SelectSerial && ccs.TryGetValue(select.CC, out selector))
                {
                    selector.SwitchRulerPart(select.Parts[index]);
                }
            }
        }
    }
}
