using System;
using System.Globalization;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// When the cursor leaves a control of a context report: a number typed into a mapped item is
    /// checked and formatted (a wrong entry keeps the cursor in the control), a changed choice
    /// applies or removes the paragraphs linked to it, and with the relation on the other controls
    /// of the same fact take the value.
    /// </summary>
    public static class InputValidationAndOptionalParaUpdateFunc
    {
        public const string RoundFormat = "四舍五入";

        private static Application wordApp;

        private static bool turnedOff;

        public static void Register(GarteLixAddin addin)
        {
            wordApp = addin.Application;
            turnedOff = false;
            var doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null)
            {
                AttachDocEvents(doc);
                doc.Dispose(false);
            }
            wordApp.NewDocumentEvent += AttachDocEvents;
            wordApp.DocumentOpenEvent += AttachDocEvents;
        }

        public static void Unregister()
        {
            if (wordApp != null)
            {
                wordApp.NewDocumentEvent -= AttachDocEvents;
                wordApp.DocumentOpenEvent -= AttachDocEvents;
            }
            turnedOff = true;
        }

        private static void AttachDocEvents(Document doc)
        {
            doc.ContentControlOnExitEvent += Doc_ContentControlOnExitEvent;
        }

        internal static void Doc_ContentControlOnExitEvent(ContentControl contentControl, ref bool cancel)
        {
            // With screen updating off the add-in itself is editing; nothing is checked then.
            if (turnedOff || (wordApp != null && !wordApp.ScreenUpdating))
            {
                return;
            }
            try
            {
                var doc = contentControl.Range.Document;
                var context = DocumentContext.GetContext(doc);
                if (context == null || !context.IsReport)
                {
                    return;
                }
                var xbrlMapping = new XbrlMapping(doc);
                var mapping = xbrlMapping.FindMappingByCC(contentControl.ID) as ItemMapping;
                var type = contentControl.Type;
                using (new TurnOffContentControlAddFobidden())
                {
                    if (mapping != null && type == WdContentControlType.wdContentControlText
                        && !contentControl.ShowingPlaceholderText && context.XbrlTaxonomy != null)
                    {
                        string text = contentControl.Range.Text;
                        string formatted;
                        try
                        {
                            formatted = FormateValue(mapping.EleName, text, context.XbrlTaxonomy, mapping.Decimals, mapping.Format);
                        }
                        catch (FormatException)
                        {
                            MessageBoxHelper.Show("输入数据错误！");
                            cancel = true;
                            return;
                        }
                        if (formatted != text)
                        {
                            XbrlUtils.SetCCValue(contentControl, formatted);
                        }
                    }
                    // The context has a taxonomy only with a configuration, which also makes the
                    // document a report of the add-in's own: its choices and relations are the
                    // add-in's to handle.
                    if (DocumentInfo.Get(doc).IsReport)
                    {
                        return;
                    }
                    if (type == WdContentControlType.wdContentControlDropdownList || type == WdContentControlType.wdContentControlComboBox
                        || type == WdContentControlType.wdContentControlCheckBox)
                    {
                        SwitchOptionParaFunc.UpdateLinkPara(contentControl, true, true, null);
                    }
                    if (mapping != null && ContentControlRelationFunc.IsContentControlRelation(doc))
                    {
                        ContentControlRelationFunc.SyncRelated(doc, xbrlMapping, contentControl);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "检查输入内容出错");
            }
        }

        /// <summary>
        /// The text a numeric element shows: thousands separators, and with a format containing
        /// "四舍五入" the value rounded to decimals (a negative decimals rounds to tens, hundreds, …).
        /// Without rounding, the typed decimal places are kept. "(123)" and "（123）" are negative.
        /// Non-numeric elements, or elements the taxonomy does not know, keep the text; blank text
        /// gives "". Text that is not a number throws FormatException.
        /// </summary>
        public static string FormateValue(string eleName, string content, XbrlTaxonomy xbrlTaxonomy, int? decimals, string format)
        {
            var element = xbrlTaxonomy == null ? null : xbrlTaxonomy.GetElement(eleName);
            if (element == null || !element.IsNumeric() || content == null)
            {
                return content;
            }
            string s = content.Trim().Replace(",", "").Replace("，", "").Replace(" ", "");
            if (s == "")
            {
                return "";
            }
            bool negative = false;
            if ((s.StartsWith("(") && s.EndsWith(")")) || (s.StartsWith("（") && s.EndsWith("）")))
            {
                negative = true;
                s = s.Substring(1, s.Length - 2);
            }
            decimal value = decimal.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            if (negative)
            {
                value = -value;
            }
            int places;
            if (format != null && format.Contains(RoundFormat) && decimals.HasValue)
            {
                if (decimals.Value >= 0)
                {
                    value = Math.Round(value, decimals.Value, MidpointRounding.AwayFromZero);
                    places = decimals.Value;
                }
                else
                {
                    decimal factor = (decimal)Math.Pow(10, -decimals.Value);
                    value = Math.Round(value / factor, 0, MidpointRounding.AwayFromZero) * factor;
                    places = 0;
                }
            }
            else
            {
                int point = s.IndexOf('.');
                places = point < 0 ? 0 : s.Length - point - 1;
            }
            return value.ToString("N" + places, CultureInfo.InvariantCulture);
        }
    }
}
