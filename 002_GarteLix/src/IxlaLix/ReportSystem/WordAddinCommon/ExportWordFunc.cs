/*
 * Produces a clean Word copy of a saved report. Export saves pending edits if the user agrees,
 * asks for a target, and refuses the report's own file. ExportTo copies the file, then edits only
 * the copy through Open XML. ExportToCleanDoc first removes content controls and custom XML. The
 * remaining custom XML parts that belong to the report are then deleted, along with every document
 * variable except the kept ones. If that first pass left any content controls, each is unwrapped
 * so its contents stay.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GarteLix.Addin.RibbonHandlers;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using Document = NetOffice.WordApi.Document;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Exports a context report as a clean Word copy: no content controls (their contents stay),
    /// no data bindings, none of the report's custom XML parts, no document variables.
    /// </summary>
    public static class ExportWordFunc
    {
        /// <summary>
        /// Namespaces of the parts a report keeps in the document (XbrlInfo, mapping, rules,
        /// prompts, check boxes, comments, deleted paragraphs).
        /// </summary>
        public const string ReportNamespacePrefix = "http://wwww.quanevio.com/xbrl/";

        /// <summary>
        /// Word's own variables, which a clean copy keeps.
        /// </summary>
        static readonly string[] keptVariables = { "COMPATIBILITY_LSDException", "MEN_LIST_ENCODINGS" };

        public static void Export(Document wordDoc)
        {
            // The copy is taken from the file, so unsaved edits are saved first.
            if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName) || !wordDoc.Saved)
            {
                // Declining cancels the export; accepting saves the document to its current file.
                if (MessageBoxHelper.Show("文档尚未保存，是否保存并继续导出？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                wordDoc.Save();
            }
            string target = ExportPDFFunc.AskTargetPath(wordDoc, "Word文档|*.docx", ".docx");
            if (target == null)
            {
                return;
            }
            // ExportTo strips the target in place, so exporting onto the source would strip the
            // report itself. Full paths are compared case-insensitively.
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(wordDoc.FullName), StringComparison.OrdinalIgnoreCase))
            {
                MessageBoxHelper.Show("保存目标和文档目标一致");
                return;
            }
            try
            {
                ExportTo(wordDoc.FullName, target);
                ExportPDFFunc.OpenFolder(target);
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "导出Word出错");
                MessageBoxHelper.Show(string.Format("导出过程中出现错误。{0}", ex.Message));
            }
        }

        /// <summary>
        /// Copies the saved document to target and cleans the copy.
        /// </summary>
        internal static void ExportTo(string sourceFile, string target)
        {
            // Any existing file at the target is overwritten.
            File.Copy(sourceFile, target, true);
            bool allCCDeleted;
            // allCCDeleted reports whether that pass removed every content control; it decides
            // whether the unwrapping step further down runs.
            ExportToCleanDoc.ClearCCsAndCustomXmls_OpenXml(target, out allCCDeleted);
            using (var doc = WordprocessingDocument.Open(target, true))
            {
                var main = doc.MainDocumentPart;
                // Materialized because parts are deleted while iterating.
                foreach (var part in main.CustomXmlParts.ToList())
                {
                    var props = part.CustomXmlPropertiesPart;
                    // A part counts as the report's when its properties declare a schema reference
                    // uri starting with the prefix. Otherwise its raw XML is searched for the
                    // prefix.
                    bool ours = props != null && props.DataStoreItem != null && props.DataStoreItem.SchemaReferences != null
                        && props.DataStoreItem.SchemaReferences.Descendants().Any(r => r.GetAttributes().Any(a => a.LocalName == "uri" && a.Value.StartsWith(ReportNamespacePrefix)));
                    if (!ours)
                    {
                        using (var reader = new StreamReader(part.GetStream()))
                        {
                            ours = reader.ReadToEnd().Contains(ReportNamespacePrefix);
                        }
                    }
                    if (ours)
                    {
                        main.DeletePart(part);
                    }
                }
                var settings = main.DocumentSettingsPart;
                if (settings != null && settings.Settings != null)
                {
                    // Materialized because variables are removed while iterating.
                    foreach (var variable in settings.Settings.Descendants<DocumentVariable>().ToList())
                    {
                        if (!keptVariables.Contains(variable.Name.Value))
                        {
                            variable.Remove();
                        }
                    }
                    settings.Settings.Save();
                }
                if (!allCCDeleted)
                {
                    // Reversed document order unwraps inner controls before outer ones. Outer
                    // contents are cloned afterwards, so the clones already lack nested controls;
                    // in forward order, cloned inner controls would survive.
                    foreach (var sdt in main.Document.Descendants<SdtElement>().Reverse().ToList())
                    {
                        // Found by local name because block, run and cell controls use different
                        // content element types.
                        var content = sdt.Elements().FirstOrDefault(e => e.LocalName == "sdtContent");
                        if (content != null)
                        {
                            foreach (var child in content.ChildElements.ToList())
                            {
                                // Inserting each child before the control, in order, keeps the
                                // original sequence.
                                sdt.InsertBeforeSelf(child.CloneNode(true));
                            }
                        }
                        // A control without a content element is removed entirely.
                        sdt.Remove();
                    }
                    main.Document.Save();
                }
            }
        }
    }
}
