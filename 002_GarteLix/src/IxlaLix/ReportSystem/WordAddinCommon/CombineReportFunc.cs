using System;
using System.Collections.Generic;
using System.Linq;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Merges a second context report into the current one: a fact (element and context) that the
    /// current report leaves empty takes the second report's value. For the parts of the report
    /// configuration whose option is false, the second report's values replace the current ones.
    /// </summary>
    public static class CombineReportFunc
    {
        public static void Combine(Document mainDoc, string subFilePath, List<bool> customizedCombineOptions)
        {
            try
            {
                using (var app = mainDoc.Application)
                {
                    // Opened read-only, without a window and without a recent-file entry; closed
                    // unsaved.
                    Document subDoc = app.Documents.Open(subFilePath, true, true, false, Type.Missing, Type.Missing, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, false, true);
                    try
                    {
                        Combine(mainDoc, subDoc, customizedCombineOptions);
                    }
                    finally
                    {
                        subDoc.Close(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Returns how many controls of the main report were written.
        /// </summary>
        internal static int Combine(Document mainDoc, Document subDoc, List<bool> customizedCombineOptions)
        {
            var subValues = new Dictionary<string, string>();
            var subCCs = WordHelper.GetAllContentControlsDic(subDoc);
            foreach (var m in new XbrlMapping(subDoc).ItemMappings)
            {
                ContentControl cc;
                string key = Key(m);
                if (!subValues.ContainsKey(key) && subCCs.TryGetValue(m.CCid, out cc))
                {
                    string value = XbrlUtils.GetCCValue(cc);
                    if (value != "")
                    {
                        subValues.Add(key, value);
                    }
                }
            }
            var replaced = GetReplacedElements(mainDoc, customizedCombineOptions);
            var mainCCs = WordHelper.GetAllContentControlsDic(mainDoc);
            int count = 0;
            using (new TurnOffContentControlAddFobidden())
            {
                foreach (var m in new XbrlMapping(mainDoc).ItemMappings)
                {
                    ContentControl cc;
                    string value;
                    if (!mainCCs.TryGetValue(m.CCid, out cc) || !subValues.TryGetValue(Key(m), out value))
                    {
                        continue;
                    }
                    string current = XbrlUtils.GetCCValue(cc);
                    if ((current == "" || replaced.Contains(m.EleName)) && current != value)
                    {
                        XbrlUtils.SetCCValue(cc, value);
                        count++;
                    }
                }
            }
            return count;
        }

        private static string Key(ItemMapping m)
        {
            return m.EleName + "|" + (m.ContextId ?? "");
        }

        /// <summary>
        /// The elements shown by the presentation links of the configuration parts whose option
        /// is false (an option's index is the part's index).
        /// </summary>
        private static HashSet<string> GetReplacedElements(Document mainDoc, List<bool> options)
        {
            var result = new HashSet<string>();
            var context = DocumentContext.GetContext(mainDoc);
            if (options == null || options.Count == 0 || context == null || context.XbrlTaxonomy == null || context.ReportConfig == null || context.ReportConfig.Parts == null)
            {
                return result;
            }
            var parts = context.ReportConfig.Parts;
            var taxonomy = context.XbrlTaxonomy;
            foreach (var link in taxonomy.Linkbase.PrsentationLinks)
            {
                int partIndex = parts.FindIndex(p => p.Links.Any(l => l.Role == link.Role));
                if (partIndex < 0 || partIndex >= options.Count || options[partIndex])
                {
                    continue;
                }
                foreach (var arc in link.PresentationArcs)
                {
                    foreach (var element in new[] { taxonomy.LocateElement(link.FilePath, arc.FromLocator), taxonomy.LocateElement(link.FilePath, arc.ToLocator) })
                    {
                        if (element != null)
                        {
                            result.Add(element.Name);
                        }
                    }
                }
            }
            return result;
        }
    }
}
