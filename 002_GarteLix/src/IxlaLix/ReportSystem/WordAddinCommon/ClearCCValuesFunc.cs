using System.Linq;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Clears and fills the values of a context report's controls.
    /// </summary>
    public static class ClearCCValuesFunc
    {
        /// <summary>
        /// Empties every mapped item control inside the selection, as one undo step.
        /// </summary>
        public static void ClearSelectedCCs(Selection selection)
        {
            var doc = selection.Document;
            var xbrlMapping = new XbrlMapping(doc);
            using (new CustomRecord("清除数据"))
            using (var range = selection.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    if (xbrlMapping.FindMappingByCC(cc.ID) is ItemMapping)
                    {
                        XbrlUtils.ClearCCValue(cc, null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes text into the empty text controls of the document: the mapped item controls, and with includeUnmapped every text control.
        /// With overwrite, controls that hold a value are written too. Returns how many controls
        /// were written.
        /// </summary>
        public static int FillCC(Document wordDoc, string text, bool overwrite, bool includeUnmapped)
        {
            var xbrlMapping = new XbrlMapping(wordDoc);
            int count = 0;
            using (new CustomRecord("填充空白项"))
            {
                foreach (var cc in WordHelper.GetAllContentControlsDic(wordDoc).Values)
                {
                    var type = cc.Type;
                    if (type != WdContentControlType.wdContentControlText && type != WdContentControlType.wdContentControlRichText)
                    {
                        continue;
                    }
                    if (!includeUnmapped && !(xbrlMapping.FindMappingByCC(cc.ID) is ItemMapping))
                    {
                        continue;
                    }
                    // A control that holds other controls is filled through them.
                    if (cc.Range.ContentControls.Count > 0)
                    {
                        continue;
                    }
                    if (!overwrite && XbrlUtils.GetCCValue(cc) != "")
                    {
                        continue;
                    }
                    XbrlUtils.SetCCValue(cc, text);
                    count++;
                }
            }
            return count;
        }
    }
}
