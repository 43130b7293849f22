/*
 * Builds a summary supplement from an open report when its ribbon button is pressed. Generate
 * exports the report's XBRL instance through its mapping, creates a new document from the
 * configured template, and copies the format settings into it. It then imports the instance,
 * increments the carried-over number and fills blanks. Last, it deletes the content controls.
 * GetEnabled offers the button only for reports with content controls and a configured template
 * name.
 */
using Logger = PRILATO.Common.Utils.Logger;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using XBRLKernel;

namespace GarteLix.Addin.RibbonHandlers
{
    class GenerateSummary : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get { return new[] { "reviewBtn" }; }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("Report32");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (Document wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null) return;

                Generate(wordDoc);
            }
        }

        /// <summary>
        /// Only the template name is checked here; Generate checks that the file exists and shows a
        /// message if it is missing.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (Document wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null) return false;

                DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
                if (!docInfo.IsReport) return false;
                if (!wordDoc.ContentControls.Any()) return false;

                return CanGenerateSummary(wordDoc);
            }
        }

        public static void Generate(Document wordDoc)
        {
            // Without a configuration the method returns silently, with no message.
            var config = DocumentInfo.Get(wordDoc).Config;
            if (config == null) return;

            string template = config.SummaryTemplateFileName;
            // The template is looked up in a Template folder beside the add-in DLL, so the name
            // "a.dotx" resolves to <dll folder>\Template\a.dotx.
            template = Path.Combine(DllPathHelper.GetDllLocation(), "Template", template);
            if (!File.Exists(template))
            {
                MessageBoxHelper.Show("尚未配置概述补充模版。");
                return;
            }

            // The timer wraps the whole generation for logging. Exceptions inside the try are
            // logged and reported rather than thrown to the ribbon.
            using (new ProcessTimer(typeof(Logger.LogHelper), "生成概述补充。"))
            {
                try
                {
                    DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
                    var xbrlInfo = docInfo.XbrlInfo;
                    Mapping mapping = docInfo.Mapping;
                    if (mapping == null) return;

                    // The instance is taken from the source report and imported into the new
                    // document, so the summary carries the report's current values.
                    XbrlInstance xbrlInstance = ExportReport.Export(wordDoc, mapping, true, false, false, null, null);

                    // The new document is based on the template. It is activated at the end and is
                    // not saved or closed here.
                    using (Document summaryDoc = WordAddinBase.Instance.Application.Documents.Add(template))
                    {
                        CustomFormatSettings formatSettings = docInfo.FormatSettings;
                        CustomFormatSettings.WriteToDoc(summaryDoc, formatSettings);

                        ImportXbrl.ImportToSummary(summaryDoc, xbrlInstance);

                        // The controls are collected after the import but deleted only once the
                        // number reset and blank filling have run, while they are still present.
                        List<ContentControl> allCC = WordHelper.GetAllContentControls(summaryDoc);

                        ResetReportSN(summaryDoc);

                        FillBlank.Fill(summaryDoc, "概述补充");

                        WordHelper.DeleteContentControls(allCC, summaryDoc);

                        summaryDoc.Activate();
                        MessageBoxHelper.Show("生成概述补充成功。");
                        // Makes the ribbon query this button's state again.
                        WordAddinBase.Instance.RibbonUI.InvalidateControl("reviewBtn");
                    }
                }
                catch (System.Exception e)
                {
                    Logger.LogHelper.LogErrMsg(e, "生成概述补充失败。");
                    MessageBoxHelper.Show("生成概述补充失败。");
                }
            }
        }

        /// <summary>
        /// This reads and saves the XBRL info of the new supplement, not of the source report. The
        /// import has put the report's number into it, through the control bound to its number.
        /// </summary>
        private static void ResetReportSN(Document wordDoc)
        {
            DocumentInfo.Get(wordDoc).ReloadXbrlInfo();
            XbrlInfo xbrlInfo = DocumentInfo.Get(wordDoc).XbrlInfo;
            string s = xbrlInfo.GongGaoBianHao;
            // An empty or missing number is left as it is, and nothing is saved.
            if (!string.IsNullOrEmpty(s))
            {
                MatchEvaluator evaluator = ReplaceReportSN;
                // The last digit run in the number is raised by one: "2025-009" becomes "2025-010".
                xbrlInfo.GongGaoBianHao = Regex.Replace(s, @"\d+(?=\D*$)", evaluator);
                xbrlInfo.SaveToWord(wordDoc);
            }
        }

        private static string ReplaceReportSN(Match match)
        {
            // The format string has as many zeros as the matched digits, so leading zeros are
            // kept: "009" gives "000", and 9+1 prints as "010". A carry past the width grows the
            // run, so "999" becomes "1000". A run too large for int makes int.Parse throw, and
            // Generate's catch reports that as a failure.
            return (int.Parse(match.Value) + 1).ToString("0".PadRight(match.Length, '0'));
        }

        public static bool CanGenerateSummary(Document wordDoc)
        {
            var config = DocumentInfo.Get(wordDoc).Config;
            if (config == null) return false;

            if (!string.IsNullOrEmpty(config.SummaryTemplateFileName)) return true;

            return false;
        }
    }
}
