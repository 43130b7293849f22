using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Document and range steps that the floating menu takes after it changed a context report.
    /// </summary>
    public static class ContextReportExtensions
    {
        /// <summary>
        /// Locks the controls of the range again after an edit unlocked them: every control with
        /// a mapping or a rule cannot be deleted, and the parts of a selector cannot be edited
        /// either (the menu recognises a part by that double lock).
        /// </summary>
        public static void RestoreRangeControlLock(this Range range)
        {
            var doc = range.Document;
            var xbrlMapping = new XbrlMapping(doc);
            var xbrlRule = new XbrlRule(doc);
            foreach (ContentControl cc in range.ContentControls)
            {
                var lockInfo = GetLockInfo(cc.ID, xbrlMapping, xbrlRule);
                if (lockInfo != null)
                {
                    cc.LockContentControl = lockInfo.LockContentControl;
                    cc.LockContents = lockInfo.LockContents;
                }
            }
        }

        /// <summary>
        /// The locks a control of the report should carry; null for a control the report does not
        /// govern.
        /// </summary>
        internal static ContentControlLockInfo GetLockInfo(string ccId, XbrlMapping xbrlMapping, XbrlRule xbrlRule)
        {
            if (xbrlRule.RulerSelects.Any(s => s.Parts.Any(p => p.CC == ccId)))
            {
                return new ContentControlLockInfo { LockContentControl = true, LockContents = true };
            }
            if (xbrlMapping.FindMappingByCC(ccId) != null
                || xbrlRule.RulerGroups.Any(r => r.CC == ccId)
                || xbrlRule.RulerOptions.Any(r => r.CC == ccId)
                || xbrlRule.RulerSuits.Any(r => r.CC == ccId)
                || xbrlRule.RulerSelects.Any(r => r.CC == ccId)
                || xbrlRule.RulerLinks.Any(r => r.ToCC == ccId))
            {
                return new ContentControlLockInfo { LockContentControl = true, LockContents = false };
            }
            return null;
        }

        /// <summary>
        /// After template content was inserted, adds the mappings that the report's Word template
        /// holds for controls now in the document but not yet in its mapping store. A template
        /// mapping keeps its id when that id is free, and the fields of a renumbered tuple follow
        /// it.
        /// </summary>
        public static void MergeMissingMappingFromTemplate(this Document wordDoc)
        {
            var context = DocumentContext.GetContext(wordDoc);
            if (context == null || context.ReportConfig == null)
            {
                return;
            }
            string templatePath = new XbrlTemplate(context.ReportConfig).WordTemplatePath;
            if (!File.Exists(templatePath))
            {
                return;
            }
            string xml = CustomXmlHelper.LoadFromDoc(templatePath, XbrlMapping.SchemNamespace, false);
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }
            var templateMapping = new XbrlMapping(XElement.Parse(xml));
            var docMapping = new XbrlMapping(wordDoc);
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            var renamed = new System.Collections.Generic.Dictionary<string, string>();
            var added = new System.Collections.Generic.List<Mapping>();
            foreach (var m in templateMapping.Mappings)
            {
                if (!ccs.ContainsKey(m.CCid) || docMapping.FindMappingByCC(m.CCid) != null)
                {
                    continue;
                }
                if (docMapping.FindMappingByID(m.Id) == null)
                {
                    docMapping.Mappings.Add(m);
                }
                else
                {
                    string oldId = m.Id;
                    docMapping.Add(m);
                    renamed[oldId] = m.Id;
                }
                added.Add(m);
            }
            if (added.Count == 0)
            {
                return;
            }
            foreach (var m in added)
            {
                string newId;
                if (!string.IsNullOrEmpty(m.TupleId) && renamed.TryGetValue(m.TupleId, out newId))
                {
                    m.TupleId = newId;
                }
            }
            docMapping.SaveToWord(wordDoc);
        }
    }
}
