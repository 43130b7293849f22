using System.Linq;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The content-control relation of a context report (文档设置 "关联"): while it is on, the
    /// controls that show the same fact (same element and context) keep the same value. The
    /// switch is the document variable VariableName ("true" when on).
    /// </summary>
    public static class ContentControlRelationFunc
    {
        public const string VariableName = "ContentControlRelation";

        public static bool IsContentControlRelation(Document wordDoc)
        {
            using (var variables = wordDoc.Variables)
            {
                var variable = variables.FirstOrDefault(v => v.Name == VariableName);
                return variable != null && variable.Value == "true";
            }
        }

        /// <summary>
        /// Switches the relation. Switching it on brings related controls in line: each takes the
        /// value of the first of them (in mapping order) that holds one.
        /// </summary>
        public static void Update(Document wordDoc, bool isRelation)
        {
            using (var variables = wordDoc.Variables)
            {
                var variable = variables.FirstOrDefault(v => v.Name == VariableName);
                string value = isRelation ? "true" : "false";
                if (variable != null)
                {
                    variable.Value = value;
                }
                else
                {
                    variables.Add(VariableName, value);
                }
            }
            if (!isRelation)
            {
                return;
            }
            var xbrlMapping = new XbrlMapping(wordDoc);
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            using (new TurnOffContentControlAddFobidden())
            {
                foreach (var group in xbrlMapping.ItemMappings.Where(m => ccs.ContainsKey(m.CCid)).GroupBy(m => m.EleName + "|" + (m.ContextId ?? "")))
                {
                    var source = group.Select(m => ccs[m.CCid]).FirstOrDefault(cc => XbrlUtils.GetCCValue(cc) != "");
                    if (source != null)
                    {
                        Sync(source, group.Select(m => ccs[m.CCid]));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the control's value to the other controls of the same fact.
        /// </summary>
        internal static void SyncRelated(Document wordDoc, XbrlMapping xbrlMapping, ContentControl source)
        {
            var mapping = xbrlMapping.FindMappingByCC(source.ID) as ItemMapping;
            if (mapping == null)
            {
                return;
            }
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            var related = xbrlMapping.ItemMappings
                .Where(m => m.EleName == mapping.EleName && m.ContextId == mapping.ContextId && ccs.ContainsKey(m.CCid))
                .Select(m => ccs[m.CCid]);
            Sync(source, related);
        }

        private static void Sync(ContentControl source, System.Collections.Generic.IEnumerable<ContentControl> targets)
        {
            string value = XbrlUtils.GetCCValue(source);
            foreach (var cc in targets)
            {
                if (cc.ID != source.ID && XbrlUtils.GetCCValue(cc) != value)
                {
                    XbrlUtils.SetCCValue(cc, value);
                }
            }
        }
    }
}
