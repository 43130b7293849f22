using System;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Configuration, taxonomy and control-value helpers of the context reports.
    /// </summary>
    static class XbrlUtils
    {
        /// <summary>
        /// The configuration of a report code; with several configurations for one code the one
        /// whose Word template matches templateName (the same rule as for DocumentInfo reports).
        /// </summary>
        public static ReportConfig GetConfig(string reportCode, string templateName)
        {
            return GarteLix.Addin.DocumentInfo.GetConfig(reportCode, templateName);
        }

        /// <summary>
        /// Loads the taxonomy that the template's SchemaRef names; null when it names none.
        /// </summary>
        public static XbrlTaxonomy GetXbrlTaxonomy(XbrlTemplate xbrlTemplate)
        {
            if (xbrlTemplate == null || string.IsNullOrEmpty(xbrlTemplate.SchemaRef))
            {
                return null;
            }
            return XbrlTaxonomy.GetXbrlTaxonomy(new[] { xbrlTemplate.SchemaRef });
        }

        /// <summary>
        /// Empties a control so that it shows its placeholder again (a check box is unticked), or,
        /// with defaultText, sets that text instead. A content lock is lifted for the change and put
        /// back.
        /// </summary>
        public static void ClearCCValue(ContentControl cc, string defaultText)
        {
            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
            {
                cc.Checked = false;
                return;
            }
            bool locked = cc.LockContents;
            cc.LockContents = false;
            try
            {
                cc.Range.Text = defaultText ?? "";
            }
            finally
            {
                cc.LockContents = locked;
            }
        }

        /// <summary>
        /// Writes a fact value into a control. A dropdown takes the entry whose text or value
        /// equals it and is cleared when none does; a check box is ticked for "true", "1" or "是";
        /// other controls take the text. An empty value clears the control.
        /// </summary>
        public static void SetCCValue(ContentControl cc, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                ClearCCValue(cc, null);
                return;
            }
            var type = cc.Type;
            if (type == WdContentControlType.wdContentControlCheckBox)
            {
                cc.Checked = value == "1" || value == "是" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                return;
            }
            if (type == WdContentControlType.wdContentControlDropdownList)
            {
                var entry = cc.DropdownListEntries.FirstOrDefault(e => e.Text == value || e.Value == value);
                if (entry != null)
                {
                    entry.Select();
                }
                else
                {
                    ClearCCValue(cc, null);
                }
                return;
            }
            bool locked = cc.LockContents;
            cc.LockContents = false;
            try
            {
                cc.Range.Text = value;
            }
            finally
            {
                cc.LockContents = locked;
            }
        }

        /// <summary>
        /// The value a control holds: "" while it shows its placeholder, "true"/"false" for a
        /// check box, its text otherwise.
        /// </summary>
        public static string GetCCValue(ContentControl cc)
        {
            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
            {
                return cc.Checked ? "true" : "false";
            }
            if (cc.ShowingPlaceholderText)
            {
                return "";
            }
            return cc.Range.Text ?? "";
        }
    }
}
