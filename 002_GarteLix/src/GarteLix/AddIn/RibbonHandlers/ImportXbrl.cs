/*
 * Imports the facts of an XBRL instance into a Word report, following the XBRL mapping stored with
 * the document. The ribbon action asks for a file and records the report date and consolidated or
 * parent-company statement type. It then passes through layered ImportToCurrentDoc overloads,
 * which turn off version tracking, lock the screen and catch errors. The recursive ImportToDoc
 * walk writes each mapping element: items go into tagged content controls or placeholder-located
 * table cells, tuple instances are copied or deleted until their count matches the facts, and
 * sections in a switch group are chosen by how many facts they match. One ImportingContext per
 * import carries the document, mapping, instance, overwrite policy and two caches shared by every
 * recursive call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using Mapping = PRILATO.Common.XbrlMapping.Mapping;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;
using Application = NetOffice.WordApi.Application;
using Item = PRILATO.Common.XbrlMapping.Item;
using Section = PRILATO.Common.XbrlMapping.Section;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;
using area = PRILATO.Common.WordAddin.WordHelper;
using MsgBoxH = PRILATO.Common.WordAddin.MessageBoxHelper;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ribbon handler for the single control id returned below. The import methods are static, so
    /// the public overloads can also be called directly with a document and a file or an instance.
    /// </summary>
    class ImportXbrl : RibbonHandlerBase
    {
        /// <summary>
        /// Set to true only while the public ImportToCurrentDoc(Document, string, bool, bool)
        /// overload runs, and reset in its finally block. The other import entry points leave it
        /// unchanged.
        /// </summary>
        public static bool IsImportingXbrl;

        public override String[] RibbonIds
        {
            get
            {
                return new String[] { "downloadXbrlInstance" };
            }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("download_red16.png");
        }

        /// <summary>
        /// For documents that DocumentInfo marks as reports, the user picks a file, and its report
        /// date and statement type are saved into the document before the import. Otherwise, if the
        /// document context is a report, the work goes to ImportXbrlFunc with no file dialog.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, Boolean? pressed = null)
        {
            using (Document hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                // A control with no hosting document has nothing to import into.
                if (hostingDoc == null)
                    return;
                var docInfo = DocumentInfo.Get(hostingDoc);
                if (docInfo.IsReport)
                {
                    // A null path means the dialog was cancelled, so nothing is changed.
                    String xbrlInstanceFileToImport = SelectXbrlInstanceFileToImport();
                    if (String.IsNullOrEmpty(xbrlInstanceFileToImport))
                        return;
                    try
                    {
                        // Parsing the file name can throw. The catch below shows that message and
                        // returns before any content is imported.
                        XbrlReportInfo reportInfo = XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFileToImport);
                        docInfo.XbrlInfo.GongGaoRiQi = reportInfo.ReportDate;
                        var p = docInfo.XbrlInfo.FinacialStatement;
                        // Null when the file has no readable consolidation flag. The stored
                        // statement type is then left as it was and no part switch happens.
                        var f = ImportXbrl.GetFinacialStatement(xbrlInstanceFileToImport);
                        bool switchDocPart = false;
                        // Only a non-empty value that differs from the stored one counts as a
                        // change. Re-importing a file of the same kind therefore never switches
                        // document parts.
                        if (!string.IsNullOrEmpty(f) && f != p)
                        {
                            docInfo.XbrlInfo.FinacialStatement = f;
                            switchDocPart = true;
                        }
                        
                        // The updated info is written to the document first. The part switch runs
                        // after it, and only when the statement type changed.
                        docInfo.XbrlInfo.SaveToWord(hostingDoc);
                        if (switchDocPart)
                        {
                            ExtDocPartHelper.Switch(hostingDoc);
                        }
                    }
                    catch (Exception exc)
                    {
                        MsgBoxH.Show(exc.Message);
                        return;
                    }
                    // Called outside the try, so import errors are handled inside
                    // ImportToCurrentDoc, not by the catch above. The arguments choose overwriting
                    // existing data and a success message.
                    ImportToCurrentDoc(hostingDoc, xbrlInstanceFileToImport, false, true);
                }
                else if (DocumentContext.GetContext(hostingDoc).IsReport)
                {
                    ImportXbrlFunc.ImportToCurrentDoc(hostingDoc, false);
                }
            }
        }

        /// <summary>
        /// Reads the instance's IsConsolidatedFinancialStatements value and maps true to the first
        /// fixed label and false to the second. Only the root's direct children are scanned. If a
        /// child's name ends in "_Elements", its own children are searched, the last flag found
        /// there wins, and the scan stops even if none was found. Otherwise a direct child whose
        /// name ends with the flag name is taken, and the scan stops at that first hit.
        /// </summary>
        private static string GetFinacialStatement(string xbrlPath)
        {
            try
            {
                var doc = new XmlDocument();
                // With no resolver, the loader does not fetch external resources such as DTDs or
                // entities that the file refers to.
                doc.XmlResolver = null;
                doc.Load(xbrlPath);
                XmlNode val = null;
                foreach (XmlNode item in doc.DocumentElement.ChildNodes)
                {
                    if (item.Name.EndsWith("_Elements"))
                    {
                        foreach(XmlNode item2 in item.ChildNodes)
                        {
                            if (item2.Name.EndsWith("IsConsolidatedFinancialStatements"))
                            {
                                val = item2;
                            }
                        }
                        // Stops after the first "_Elements" container whether or not it held the
                        // flag.
                        break;
                    }
                    else if (item.Name.EndsWith("IsConsolidatedFinancialStatements"))
                    {
                        val = item;                        
                    }
                    if (val != null)
                    {
                        break;
                    }
                }
                
                // Convert.ToBoolean accepts "true" or "false" in any letter case. Other text such
                // as "1" throws, and so does reading a null val when no flag was found. Both cases
                // reach the catch and return null.
                if (Convert.ToBoolean(val.InnerText))
                {
                    return "合并财务报表";
                }
                return "母公司财务报表";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Enabled when DocumentInfo marks the document as a report and it has at least one content
        /// control. A report with no controls, or a non-report, falls back to the document
        /// context's IsReport.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {         
            using (Document doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null)
                    return false;
                if(DocumentInfo.Get(doc).IsReport && ((Document)doc).ContentControls.Any())
                {
                    return true;
                }
                else
                {
                    return DocumentContext.GetContext(doc).IsReport;
                }
            }
        }

        /// <summary>
        /// Public file-based entry point. It returns whether the import succeeded and shows the
        /// success message only when promptWhenSucceed is true.
        /// </summary>
        public static bool ImportToCurrentDoc(Document doc, string xbrlInstanceFile, bool keepExistingData = false,bool promptWhenSucceed=true)
        {
            bool succ = false;
            // These using blocks restore version tracking and the content-control setting when the
            // import ends, even if it throws.
            using (new TurnoffTrackVersion(doc))
            {
                try
                {
                    // Set inside the try, so the finally clears the flag even when the inner
                    // import throws.
                    IsImportingXbrl = true;
                    using (new TurnOffContentControlAddFobidden())
                    {
                        // The inner overload catches its own exceptions and returns false, so succ
                        // is false on any failure.
                        succ = ImportToCurrentDoc(xbrlInstanceFile,doc,keepExistingData);                       
                    }
                    
                }
                finally
                {
                    IsImportingXbrl = false;
                }
            }
            // Both operands are evaluated, but the message appears only when both are true.
            if(succ&promptWhenSucceed)
            {
                MsgBoxH.Show("导入成功");
            }
            return succ;
        }

        /// <summary>
        /// Middle layer of the import. It validates the file name and sets the status bar. It then
        /// runs the import under a screen lock and turns any exception into a log entry, a message
        /// box and a false result.
        /// </summary>
        private static bool ImportToCurrentDoc(string xbrlInstanceFullFileName,Document wordDoc
            ,bool keepExistingData)
        {
            if (wordDoc == null)
                return false;

            Application app = wordDoc.Application;
            XbrlReportInfo reportInfo = null;
            try
            {
                // The file name must parse before the status bar or the document is touched. A
                // failure shows the message and returns false.
                reportInfo = XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFullFileName);
            }
            catch(Exception exc)
            {
                MsgBoxH.Show(exc.Message);
                return false;
            }
            
            bool succ = false;
            app.StatusBar = "开始导入。。。";
            using (new WordAppLockScreen())
            {
                try
                {
                    ImportToCurrentDoc(xbrlInstanceFullFileName, wordDoc,reportInfo, keepExistingData);
                    // succ becomes true only after the import returns without throwing, so the
                    // finally writes the completion status only on success. On failure the catch
                    // has already cleared the status bar.
                    succ = true;
                }
                catch (Exception exc)
                {
                    LogHelper.LogErrMsg(exc, "导入失败");
                    MsgBoxH.Show(exc.Message);
                    app.StatusBar = "";
                }
                finally
                {
                    if (succ)
                    {
                        app.StatusBar = "导入完成。";
                    }
                }
            }

            return succ;
        }

        /// <summary>
        /// report 级的Xbrl文件导入
        /// </summary>
        /// <param name="xbrlInstanceFullFileName"></param>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlReportInfo"></param>
        /// <param name="keepExistingData"></param>
        private static void ImportToCurrentDoc(string xbrlInstanceFullFileName
            , Document wordDoc
            , XbrlReportInfo xbrlReportInfo
            , bool keepExistingData)
        {

            // Without a loaded mapping this overload returns normally without importing, so its
            // caller treats the call as completed.
            Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
            if (mapping == null)
                return;

            // The instance file is loaded here, so a parse error reaches the caller's catch and is
            // reported there.
            var xbrlInstance = new XbrlInstance(xbrlInstanceFullFileName);
            
            // A new context for each import, so the context-id cache and the processed
            // custom-context set start empty.
            var importingContext = new ImportingContext
            {
                WordDoc = wordDoc,
                Mapping = mapping,
                XbrlInstance = xbrlInstance,
                KeepExistingData = keepExistingData,
            };

            // The four disposables are released in reverse order when ImportToDoc returns or
            // throws. The timer logs the total duration under its label.
            using (new ProcessTimer(typeof(LogHelper), "导入Xbrl总耗时"))
            using (new CustomRecord("导入xbrl"))
            using (new TurnoffTrackVersion(wordDoc))
            using (new WordAppLockScreen())
            {
                ImportToDoc(importingContext);
            }
        }

        /// <summary>
        /// Entry point for an instance that is already loaded. Unlike the file path, it has no
        /// mapping check, no timer, and no tracking or screen-lock wrappers. ImportToDoc reads
        /// Mapping.HierarchicalMappings, so the caller must make sure the document's mapping is
        /// loaded.
        /// </summary>
        public static void ImportToCurrentDoc(XbrlInstance xbrlInstance, Document wordDoc,bool keepExistingData)
        {            
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);

            var importingContext = new ImportingContext
            {
                WordDoc = wordDoc,
                Mapping = docInfo.Mapping,
                XbrlInstance = xbrlInstance,
                KeepExistingData = keepExistingData,
            };
            ImportToDoc(importingContext);
        }

        /// <summary>
        /// 导入 informal summary
        /// </summary>
        /// <param name="summaryDoc"></param>
        /// <param name="instance"></param>
        public static void ImportToSummary(Document summaryDoc, XbrlInstance instance)
        {
            DocumentInfo docInfo = DocumentInfo.Get(summaryDoc);
            var mapping = docInfo.Mapping;
            // Unlike the report path, a missing mapping here is logged and thrown to the caller.
            if (mapping == null)
            {
                LogHelper.LogErrMsg( "The mapping info has not been loaded");
                throw new Exception("The mapping info has not been loaded");
            }

            // Summary documents are always overwritten, so KeepExistingData is false and no
            // existing-content checks happen.
            var importingContext = new ImportingContext
            {
                WordDoc = summaryDoc,
                Mapping = mapping,
                XbrlInstance = instance,
                KeepExistingData = false
            };

            // Same wrappers as the report path, except that the screen is not locked.
            using (new ProcessTimer(typeof(LogHelper), "导入Xbrl总耗时"))
            using (new CustomRecord("导入xbrl"))
            using (new TurnoffTrackVersion(summaryDoc))
            {
                ImportToDoc(importingContext);
            }

            // Clearing the undo stack makes the imported edits impossible to undo. Any exception
            // from UndoClear is swallowed, so a completed import is never reported as a failure.
            try
            {
                //忽略导入时的撤销操作
                summaryDoc.UndoClear();
            }
            catch
            {
            }

        }

        private static void ImportToDoc(ImportingContext importingContext)
        {
            // Starts the recursive walk at the top-level mapping elements with all facts and no
            // parent control, so control lookups cover the whole document.
            ImportToDoc(importingContext, importingContext.Mapping.HierarchicalMappings, importingContext.XbrlInstance.Facts);
        }

        /// <summary>
        /// Recursive walk over one level of the mapping. Items are written by ImportItemToDoc,
        /// tuples are matched to controls tagged with their id, and sections are resolved through
        /// switch groups and then imported. When parentCC is given, every lookup keeps only
        /// controls inside its range, so each instance of a repeated block is filled from its own
        /// facts.
        /// </summary>
        private static void ImportToDoc(ImportingContext importingContext
            , IEnumerable<MappingElementBase> mappingEles
            , List<Fact> facts
            ,ContentControl parentCC=null)
        {
            Range parentCCRange = null;
            if (parentCC != null)
            {
                parentCCRange = parentCC.Range;
            }
            // Snapshot of the document's placeholders. It is rebuilt whenever an item reports a
            // document change, so later items do not use outdated positions.
            var placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
            foreach (var mappingEle in mappingEles)
            {
                if (mappingEle is Item)
                {
                    Item itemMapping = mappingEle as Item;
                    bool processedAnyDocChanged;
                    ImportItemToDoc(parentCCRange, importingContext, itemMapping, 
                                    placeholderInfoCache, facts, out processedAnyDocChanged);
                    if (processedAnyDocChanged)
                        placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                }
                else if (mappingEle is Tuple)
                {
                    Tuple tupleMapping = mappingEle as Tuple;
                    // Controls are found by a tag equal to the mapping id, across the whole
                    // document, and then narrowed to the parent range.
                    var matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(tupleMapping.Id).ToList();
                    if (parentCCRange != null)
                    {
                        matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();

                    }
                    if (matchingCCs != null)
                    {
                        // With KeepExistingData, the tuple's current document content is exported
                        // into a scratch instance first. If any non-blank fact results, the
                        // document already holds data for this tuple and the whole tuple is
                        // skipped, so filled rows are not replaced.
                        if (importingContext.KeepExistingData)
                        {
                            var exportContext = new ExportReport.ExportContext();
                            exportContext.XbrlInstance = 
                                MappingUtils.GenerateXbrlInstance(importingContext.Mapping);
                            exportContext.WordDoc = importingContext.WordDoc;
                            exportContext.Mapping =importingContext.Mapping;
                            exportContext.PlaceholderInfoCache = placeholderInfoCache;
                            exportContext.TupleIdSeq = 0;
                            var tempFacts = new List<Fact>();
                            ExportReport.ExportTupleToXbrl(exportContext, tupleMapping, matchingCCs,tempFacts,parentCC);
                            XbrlInstance.RemoveBlankItems(tempFacts);
                            if (tempFacts.Count > 0)
                                continue;
                                
                        }
                        // ToList passes a copy, so ImportTupleToDoc can add or remove controls in
                        // its list without affecting this one.
                        ImportTupleToDoc(importingContext, tupleMapping, matchingCCs.ToList(), facts);
                    }
                }
                else if (mappingEle is Section)
                {
                    Section sectionMapping = mappingEle as Section;
                    Section matchedSubSection = null;
                    bool resolveConflict = false;
                    // A section with both SwitchGroup and SwitchCase set is one of several
                    // alternative sections in a group. The candidates are the same-group siblings
                    // with a different case, plus this section. The candidates that match the most
                    // facts are the winners.
                    if (!string.IsNullOrEmpty(sectionMapping.SwitchGroup) && !string.IsNullOrEmpty(sectionMapping.SwitchCase))
                    {
                        // GetSubstituteMappings builds a new list, so adding this section does not
                        // change the mapping.
                        var siblingCandidates = GetSubstituteMappings(mappingEles, sectionMapping);
                        siblingCandidates.Add(sectionMapping);
                        var matchedSections = GetMatchedSections(importingContext,siblingCandidates, facts, importingContext.XbrlInstance);
                        // A single best-scoring section is used directly.
                        if (matchedSections != null && matchedSections.Count == 1)
                        {
                            matchedSubSection = matchedSections.First();
                        }
                        else
                        {
                            // When several sections tie, the first tied section that already has a
                            // tagged control in the document wins. If there is a parent control,
                            // that control must be inside its range. If no tied section has a
                            // control, matchedSubSection stays null and this section goes ahead.
                            foreach (var ms in matchedSections)
                            {
                                using (var ccs = importingContext.WordDoc.SelectContentControlsByTag(ms.Id))
                                {
                                    if (parentCCRange != null)
                                    {
                                        if (ccs.Any(cc => cc.Range.InRange(parentCCRange)))
                                        {
                                            matchedSubSection = ms;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (ccs.Any())
                                        {
                                            matchedSubSection = ms;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Another case of the group won, so this section is skipped. Example:
                        // cases A and B match 1 and 3 facts. When A is visited it continues here;
                        // when B is visited, B is matched and imported.
                        if (matchedSubSection != null && matchedSubSection != sectionMapping)
                            continue;

                        // Marks this section as the chosen case, which allows the substitution
                        // below if the document does not contain its controls yet.
                        resolveConflict = true;
                    }

                    var matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id).ToList();
                    if (parentCCRange != null)
                    {
                        matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                    }
                    // The chosen case has no controls in the document. The code looks for a
                    // control of another case in the group, switches it to this section's content,
                    // and then searches again by this section's id.
                    if (matchingCCs.Count == 0&resolveConflict)
                    {
                        //尝试寻找近义的section 的id, 例如：审阅报告，中文和外文截然不同
                        var siblingCandidates = GetSubstituteMappings(mappingEles, sectionMapping);
                        foreach (var candidate in siblingCandidates)
                        {
                            matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(candidate.Id).ToList();
                            if (parentCCRange != null)
                            {
                                matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                            }
                            if (matchingCCs.Count > 0)
                            {
                                // Only the first control of the first candidate that has any is
                                // switched. The loop ends after that candidate.
                                SwitchableSectionHelper.Switch(matchingCCs.FirstOrDefault(), sectionMapping, true);
                                matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id).ToList();
                                if (parentCCRange != null)
                                {
                                    matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                                }
                                break;
                            }
                        }

                    }
                    if (matchingCCs != null)
                    {                       
                        // Each matching control is imported as one instance of the section.
                        ImportSectionToDoc(importingContext, sectionMapping, matchingCCs, facts);
                    }
                }
            }
        }

        /// <summary>
        /// 检查节点内，是否有与Xbrl文件内一致的事实
        /// </summary>
        /// <param name="mappingEle"></param>
        /// <param name="facts"></param>
        /// <returns></returns>
        private static bool HasMatchedFacts(MappingElementBase mappingEle, List<Fact> facts)
        {
            // Returns true as soon as a direct Item or Tuple child's concept equals some fact's
            // qualified name. For a Section child, the method is called on each of that section's
            // children. Only names are compared; contexts and units are not.
            foreach (var it in mappingEle.Children)
            {
                Item itemMapping;
                if ((itemMapping = it as Item) != null)
                    if (facts.Any(f => f.QualifiedName == itemMapping.Concept))
                        return true;
                    else
                        continue;
                Tuple tupleMapping;
                if ((tupleMapping = it as Tuple) != null)
                    if (facts.Any(f => f.QualifiedName == tupleMapping.Concept))
                        return true;
                    else
                        continue;
                Section secMapping;
                if ((secMapping = it as Section) != null)
                    foreach (var ch in secMapping.Children)
                        if (HasMatchedFacts(ch, facts))
                            return true;
            }
            return false;
        }


        /// <summary>
        /// 获取相近的节点
        /// </summary>
        /// <param name="mappingCollection"></param>
        /// <param name="sectionOrTupleMapping"></param>
        /// <returns></returns>
        private static List<MappingElementBase> GetSubstituteMappings(IEnumerable<MappingElementBase> mappingCollection
            ,MappingElementBase sectionOrTupleMapping) 
        {
            // Finds the other alternatives in the same switch group within the given collection
            // only. They must be the same kind (Tuple or Section), with an equal SwitchGroup and a
            // different SwitchCase. The element itself is excluded, and any other kind of element
            // gives null.
            Tuple tupleMapping;
            if ((tupleMapping = sectionOrTupleMapping as Tuple) != null)
            return mappingCollection.Where(m =>
                                m is Tuple &&
                                ((Tuple)m).SwitchGroup == tupleMapping.SwitchGroup &&
                                ((Tuple)m).SwitchCase != tupleMapping.SwitchCase).ToList();
            Section sectionMapping;
            if((sectionMapping = sectionOrTupleMapping as Section)!= null)
                return mappingCollection.Where(m =>
                                m is Section &&
                                ((Section)m).SwitchGroup == sectionMapping.SwitchGroup &&
                                ((Section)m).SwitchCase != sectionMapping.SwitchCase
                                ).ToList();
            return null;
        }

        /// <summary>
        /// Scores each candidate section by how many facts match its nested item mappings by
        /// concept, resolved context and unit. It returns the highest scorer; the earliest
        /// candidate wins ties because only a strictly greater score replaces it. It returns null
        /// when no candidate scores above zero.
        /// </summary>
        private static Section GetMatchedSection(ImportingContext importingContext
            , IEnumerable<MappingElementBase> candidates, List<Fact> facts, XbrlInstance xbrlInstance)
        {
            Section finalMatchedSection = null;
            int maxFactCount = 0;
            foreach (var c in candidates)
            {
                Section candidateSection = c as Section;
                var candidateItems = GetItemMappings(candidateSection);
                int currMatched = 0;
                foreach (var im in candidateItems)
                {
                    var el = xbrlInstance.Taxonomy.GetElement(im.Concept);
                    var ctxRef = im.ContextRef;
                    string newRef;
                    // The mapping's context id is translated once to an instance context id and
                    // cached in ContextIdMapping. If the translation fails, the mapping id is used
                    // as it is and nothing is cached, so the translation is tried again next time.
                    if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out newRef))
                    {
                        ctxRef = newRef;
                    }
                    else
                    {
                        DateTime beginning, ending;
                        if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping,
                            ctxRef, null, null, out beginning, out ending, out newRef))
                        {
                            importingContext.ContextIdMapping[ctxRef] = newRef;
                            ctxRef = newRef;
                        }
                    }

                    // Context and unit are compared by reference to the instance's own objects.
                    // When none is found, both are null, and only facts whose ContextRef or
                    // UnitRef is also null match.
                    var context = xbrlInstance.Contexts.FirstOrDefault(c1 => c1.Id == ctxRef);
                    var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);
                    currMatched += facts.Count(f => f is XBRLKernel.Item && f.QualifiedName == el.QName
                        && ((XBRLKernel.Item)f).ContextRef == context
                        && ((XBRLKernel.Item)f).UnitRef == unit);
                }
                if (currMatched > maxFactCount)
                {
                    finalMatchedSection = candidateSection;
                    maxFactCount = currMatched;
                }
            }
            return finalMatchedSection;
        }

        /// <summary>
        /// Same scoring as GetMatchedSection, but items whose concept is not in the taxonomy are
        /// skipped, and every candidate tied for the top score is returned. Example: scores A=2,
        /// B=2, C=0 give A and B. If every score is 0, every candidate is returned.
        /// </summary>
        private static List<Section> GetMatchedSections(ImportingContext importingContext
            , IEnumerable<MappingElementBase> candidates, List<Fact> facts, XbrlInstance xbrlInstance)
        {
            List<Section> finalMatchedSections = new List<Section>() ;
            Dictionary<PRILATO.Common.XbrlMapping.Section, int> sections_results = new Dictionary<Section, int>();

            foreach (var c in candidates)
            {
                Section candidateSection = c as Section;
                var candidateItems = GetItemMappings(candidateSection);
                int currMatched = 0;
                foreach (Item im in candidateItems)
                {
                    var schemaElement = xbrlInstance.Taxonomy.GetElement(im.Concept);
                    if (schemaElement == null)
                        continue;
                    var ctxRef = im.ContextRef;
                    string newRef;
                    // Uses the same context-id cache as item import, so a mapping id is translated
                    // at most once per import when translation succeeds.
                    if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out newRef))
                    {
                        ctxRef = newRef;
                    }
                    else
                    {
                        DateTime beginning, ending;
                        if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping,
                            ctxRef, null, null, out beginning, out ending, out newRef))
                        {
                            importingContext.ContextIdMapping[ctxRef] = newRef;
                            ctxRef = newRef;
                        }
                    }

                    var context = xbrlInstance.Contexts.FirstOrDefault(c1 => c1.Id == ctxRef);
                    var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);
                    currMatched += facts.Count(f => f is XBRLKernel.Item && f.QualifiedName == schemaElement.QName
                        && ((XBRLKernel.Item)f).ContextRef == context
                        && ((XBRLKernel.Item)f).UnitRef == unit);
                }

                // Keyed by the section object, so a candidate listed twice keeps only its last
                // score.
                sections_results[candidateSection] = currMatched;
            }


            int maxFactCount = sections_results.Values.Max();

            finalMatchedSections.AddRange(sections_results.Where(kv => kv.Value == maxFactCount).Select(kv => kv.Key));


            return finalMatchedSections;
        }

        /// <summary>
        /// Collects every Item at any depth below the element, not the element itself, in
        /// depth-first pre-order.
        /// </summary>
        private static List<Item> GetItemMappings(MappingElementBase mappingEle)
        {
            List<Item> itemMappings = new List<Item>();
            GetItemMappings(mappingEle, itemMappings);
            return itemMappings;
        }

        private static void GetItemMappings(MappingElementBase mappingEle, List<Item> itemMappings)
        {
            // A null Children list marks a leaf. The recursion also descends into Items, so items
            // nested under items are collected too.
            if (mappingEle.Children != null)
            {
                foreach (var im in mappingEle.Children)
                {
                    Item itemMapping;
                    if ((itemMapping = im as Item) != null)
                    {
                        itemMappings.Add(itemMapping);
                    }
                    GetItemMappings(im, itemMappings);
                }
            }
        }

        /// <summary>
        /// Each control is one instance of the section. Its children are imported with lookups
        /// limited to that control's range, and every instance uses the same facts.
        /// </summary>
        internal static void ImportSectionToDoc(ImportingContext importingContext, Section sectionMapping, IEnumerable<ContentControl> matchingCCs, List<Fact> facts)
        {
            foreach (var cc in matchingCCs)
            {
                ImportToDoc(importingContext,sectionMapping.Children, facts, cc);
            }
        }

        /// <summary>
        /// Writes one item mapping's value. It resolves the schema element, context and unit, finds
        /// the matching fact, formats it, and then writes by one of three routes: bound controls
        /// tagged with the item id, a table cell located through X/Y placeholders, or a cell in the
        /// given tuple row. With no fact, the formatted value stays null and targets are written
        /// with null, unless a KeepExistingData rule skips them.
        /// </summary>
        private static void ImportItemToDoc(Range processingRange
            , ImportingContext importingContext, Item itemMapping,PlaceholderInfoCache placeholderInfoCache
            , List<Fact> facts, out bool docChanged
            ,ContentControl tupleCC=null)
        {
            docChanged = false;
            // A null list, passed when a tuple has no facts, becomes empty, so no fact is found
            // and every target gets a null value.
            if (facts == null)
                facts = new List<Fact>();

            Range tupleCCRange = null;
            Table hostingTable = null;
            if (tupleCC != null)
            {
                tupleCCRange = tupleCC.Range;
                // For table tuples the whole row holding the control is the scope. Expanding to
                // wdRow lets the cell searches below see every cell in that row. The cast expects
                // the item's parent to be a Tuple whenever tupleCC is given.
                if (((Tuple)itemMapping.Parent).Type == TupleType.Table)
                {
                    tupleCCRange.Expand(WdUnits.wdRow);
                    hostingTable = tupleCCRange.Tables.FirstOrDefault();
                }
            }

            var xbrlInstance = importingContext.XbrlInstance;
            var schemaEle = xbrlInstance.Taxonomy.GetElement(itemMapping.Concept);
            // Concepts not in the instance's taxonomy are skipped without touching the document.
            if (schemaEle == null)
                return;
            string ctxRef = itemMapping.ContextRef;
            string newRef;
            if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out newRef))
            {
                ctxRef = newRef;
            }
            else
            {
                DateTime beginning, ending;
                if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping,
                    ctxRef, null, null, out beginning, out ending, out newRef))
                {
                    importingContext.ContextIdMapping[ctxRef] = newRef;
                    ctxRef = newRef;
                }
            }
            var context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ctxRef);
            //切换了Xbrl后，旧的Xbrl线索中的一些上下文可能丢失了。
            var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == itemMapping.UnitRef);
            // Unit ids can differ between the mapping and the instance. The mapping's unit
            // definition is used to find an instance unit with the same structure.
            if (unit == null)
            {
                if (!string.IsNullOrEmpty(itemMapping.UnitRef))
                {
                    var unitMapping = importingContext.Mapping.Units.FirstOrDefault(u => u.Id == itemMapping.UnitRef);
                    if (unitMapping != null)
                    {
                        unit = xbrlInstance.Units.FirstOrDefault(u => Unit.StructureEquals(u,unitMapping));
                    }
                }
            }


            // The first fact with the same qualified name and the same context and unit objects is
            // used.
            var fact = facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == schemaEle.QName
                         && ((XBRLKernel.Item)f).ContextRef == context
                         && ((XBRLKernel.Item)f).UnitRef == unit) as XBRLKernel.Item;
            // With KeepExistingData, outside tuples, an item with no fact leaves the document
            // unchanged. Inside tuples, targets are written even without a fact.
            if (fact == null &&importingContext.KeepExistingData && tupleCC == null)
            {
                //没有实体填写数据，且设置了KeepExistingData,则忽略该线索
                return;
            }
            string factValueFormatted = null;
            if (fact != null)
            {
                var cpFormatSettings = DocumentInfo.Get(importingContext.WordDoc).FormatSettings;
                //根据企业设置，重新设置小数与单位
                int? decimals;
                ItemFormat? itemFormat;
                ItemUnit? itemUnit;                  
                // Decimals, display format and unit come from the item mapping, the schema element
                // and the document's format settings before the value is formatted.
                ItemFormatHelper.GetDecimalsAndFormat(itemMapping, schemaEle, cpFormatSettings, out decimals, out itemFormat, out itemUnit);

                factValueFormatted = ItemFormatHelper.FormatFactValueToDisplay(fact, xbrlInstance.Taxonomy, decimals, itemFormat, itemUnit);
                // Custom-context year controls are updated only when a fact exists.
                ProcessCustomContext(importingContext,itemMapping, fact);
            }

            if (itemMapping.IsDirectBinding)
            {
                // Direct binding: every control tagged with the item id, narrowed to the
                // processing range and, in a tuple, to the tuple row.
                var contentControlsToImport = importingContext.WordDoc.SelectContentControlsByTag(itemMapping.Id).ToList();
                if (processingRange != null)
                    contentControlsToImport = contentControlsToImport.Where(c => c.Range.InRange(processingRange)).ToList();
                if (contentControlsToImport != null)
                {
                    foreach (var cc in contentControlsToImport)
                    {
                        var ccRange = cc.Range;
                        if (tupleCC != null)
                        {
                            //检查是否在range中
                            if (!ccRange.InRange(tupleCCRange))
                            {
                                continue;
                            }
                        }

                        // Under KeepExistingData outside tuples, a checkbox is set only when
                        // neither it nor any paired checkbox is checked. Other controls are set
                        // only while they still show placeholder text. In every other case the
                        // value overwrites.
                        if (importingContext.KeepExistingData && tupleCC == null)
                        {
                            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                var peers = cc.GetPairedCheckboxs();
                                if (peers == null || peers.All(p => !p.Checked))
                                {
                                    WordHelper.SetContentControlValue(cc, factValueFormatted);
                                }
                            }
                            else if (cc.ShowingPlaceholderText)
                            {
                                WordHelper.SetContentControlValue(cc, factValueFormatted);
                            }
                        }
                        else
                        {
                            WordHelper.SetContentControlValue(cc, factValueFormatted);
                        }
                        

                        //如果设置了LinkTo属性，且该文本框里的值与checkbox的值对应，处理其隐藏显示节点                        
                        if (itemMapping.LinkTo != null && itemMapping.LinkTo.Count > 0)
                        {
                            // bool.TryParse accepts "true" or "false" in any case. That value is
                            // passed to the linked switch, and any other text, including empty,
                            // passes null.
                            bool? boolVal = null;
                            bool boolVal2;
                            if (!string.IsNullOrEmpty(factValueFormatted) && bool.TryParse(factValueFormatted, out boolVal2))
                                boolVal = boolVal2;
                            cc.OnSwitcherValueChanged(boolVal);
                        }
                    }
                }
                else
                {
                    LogHelper.LogErrMsg("No content control with tag {0} was found.", itemMapping.Id);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(itemMapping.PlaceholderX))
            {
                // Placeholder route: the X placeholder gives the row, and the optional Y
                // placeholder gives the column.
                var placeHolderInfosX = placeholderInfoCache.Get(itemMapping.PlaceholderX);
                bool bothXAndYSpecified = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                List<PlaceholderInfoCache.PlaceholderInfo> placeHolderInfosY = null;
                if (bothXAndYSpecified)
                {
                    placeHolderInfosY = placeholderInfoCache.Get(itemMapping.PlaceholderY);
                    // If Y is named but not found, nothing is written for this item.
                    if (placeHolderInfosY == null || placeHolderInfosY.Count == 0)
                    {
                        return;
                    }
                    foreach (var pY in placeHolderInfosY)
                    {
                        // Refreshes the stored table positions before comparing them with X's.
                        pY.ReFetchHostingTableRange();
                    }
                }
                foreach (var pX in placeHolderInfosX)
                {
                    pX.ReFetchHostingTableRange();
                    if (tupleCC != null)
                    {
                        if (!pX.HostingTable.Range.InRange(tupleCCRange))
                        {
                            continue;
                        }
                    }
                    if (pX.HostingTable != null)
                    {
                        PlaceholderInfoCache.PlaceholderInfo pHoldY = null;
                        if (bothXAndYSpecified)
                        {
                            // Y must be in the same table as X, recognised by identical start and
                            // end positions of the hosting table range.
                            pHoldY = placeHolderInfosY.FirstOrDefault(p => p.HostingTableRangeStart == pX.HostingTableRangeStart
                                && p.HostingTableRangeEnd == pX.HostingTableRangeEnd);
                            if (pHoldY == null)
                            {
                                continue;
                            }
                        }

                        // The column is Y's adjusted column index when Y is given; otherwise it is
                        // the column just after X. Example: X in column 2 with no Y writes to
                        // column 3.
                        int rowIndex = pX.RowIndex;
                        int colIndex = 1;
                        if (pHoldY != null)
                        {
                            colIndex = pHoldY.AdjustedColIndex;
                        }
                        else
                            colIndex = pX.ColIndex + 1;

                        Cell targetCell = null;
                        var cellsRange = pX.Cell.Range;
                        cellsRange.Expand(WdUnits.wdRow);
                        foreach (Cell c in cellsRange.Cells)
                        {
                            int adj = c.ColumnIndex;
                            // In tables with uneven rows, which have a TableCache, each cell's
                            // physical column is converted to the adjusted index so it can be
                            // compared with Y's. A conversion failure ends the whole item, and any
                            // placeholders not yet handled stay unwritten.
                            if (pX.TableCache != null && pHoldY != null)
                            {
                                //此处Y的RowIndex应与X的一致
                                try
                                {
                                    adj = pX.TableCache.GetAdjColIndex(rowIndex, adj);
                                }
                                catch
                                {
                                    return;
                                }
                            }
                            // There is no break, so if several cells map to the same index, the
                            // last one is used.
                            if (adj == colIndex)
                            {
                                targetCell = c;
                            }
                        }
                        if (targetCell != null)
                        {
                            if (importingContext.KeepExistingData && tupleCC == null)
                            {
                                // Word cell text ends with an end-of-cell mark made of '\r' and
                                // '\x0007'. Trimming those and whitespace shows whether the cell
                                // is really empty, and only empty cells are filled under
                                // KeepExistingData.
                                var existingValueInCell = targetCell.Range.Text;
                                if (!string.IsNullOrEmpty(existingValueInCell))
                                {
                                    existingValueInCell = existingValueInCell.Trim(new char[] { '\r', '\x0007' }).Trim();
                                }
                                if (string.IsNullOrEmpty(existingValueInCell))
                                {
                                    //临时权宜之計
                                    area.SetCellValue(targetCell, factValueFormatted, true, true);
                                }
                            }
                            else
                            {
                                area.SetCellValue(targetCell, factValueFormatted, true, true);
                            }

                        }
                    }
                }
            }
            else if (tupleCC != null)
            {
                //并列型或拆分型
                bool bothXAndYSpecified = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                // Only table tuples set hostingTable, so a section tuple whose item has no direct
                // binding or placeholder writes nothing here.
                if (hostingTable != null)
                {
                    int colIndex = 0;
                    Cell targetCell = null;
                    if (bothXAndYSpecified)
                    {
                        List<PlaceholderInfoCache.PlaceholderInfo> placeHolderInfosY = placeholderInfoCache.Get(itemMapping.PlaceholderY);
                        if (placeHolderInfosY == null || placeHolderInfosY.Count == 0)
                        {
                            return;
                        }
                        foreach (var pY in placeHolderInfosY)
                        {
                            pY.ReFetchHostingTableRange();
                        }
                        var hostingTableRange = hostingTable.Range;
                        int hostingTableRangeStart = hostingTableRange.Start;
                        int hostingTableRangeEnd = hostingTableRange.End;
                        // The Y placeholder must be in the same table as the tuple row, compared
                        // by table range start and end.
                        var phY = placeHolderInfosY.FirstOrDefault(p => p.HostingTableRangeStart == hostingTableRangeStart
                                      && p.HostingTableRangeEnd == hostingTableRangeEnd);
                        if (phY == null)
                        {
                            return;
                        }
                        colIndex = phY.AdjustedColIndex;
                        if (phY.TableCache == null)
                        {
                            // In a regular table the physical column index matches Y's index. In
                            // an uneven table each cell in the row is converted through the
                            // document's table cache, and the last cell that matches wins.
                            targetCell = tupleCCRange.Cells.FirstOrDefault(c => c.ColumnIndex == colIndex);
                        }
                        else
                        {
                            var tableCache = UnuniformedTableCache.Get(importingContext.WordDoc).GetTableCache(phY.HostingTable);
                            foreach (var c in tupleCCRange.Cells)
                            {
                                if (tableCache.GetAdjColIndex(c.RowIndex, c.ColumnIndex) == colIndex)
                                    targetCell = c;
                            }
                        }
                    }
                    else
                    {
                        // Without Y, the first cell of the tuple row is the target.
                        targetCell = tupleCCRange.Cells.FirstOrDefault();
                    }

                    if (targetCell != null)
                    {
                        if (importingContext.KeepExistingData && tupleCC == null)
                        {
                            var existingValueInCell = targetCell.Range.Text;
                            if (!string.IsNullOrEmpty(existingValueInCell))
                            {
                                existingValueInCell = existingValueInCell.Trim(new char[] { '\r', '\x0007' }).Trim();
                            }
                            if (string.IsNullOrEmpty(existingValueInCell))
                            {
                                //临时权宜之計
                                area.SetCellValue(targetCell, factValueFormatted, true, true);
                                return;
                            }
                        }
                        else
                        {
                            area.SetCellValue(targetCell, factValueFormatted, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For items whose mapping context id matches the pattern below, writes the fact's period
        /// year into the controls of the CustomContext mapping with that context id. This happens
        /// once per context id per import. The year is the start-date year for duration periods,
        /// the instant year for instant periods, and 0 otherwise.
        /// </summary>
        private static void ProcessCustomContext(ImportingContext importingContext,Item itemMapping,XBRLKernel.Item item)
        {
            var contextId = itemMapping.ContextRef;
            // The set lives in the shared ImportingContext, so the check holds across the whole
            // recursive import.
            if (importingContext.CustomContextProcessed.Contains(contextId))
                return;
            // Matches ids that end with Y, M or D, then '4', any one character, "_Dur" and the
            // current year's digits. The pattern is built from the clock at each call.
            if (System.Text.RegularExpressions.Regex.IsMatch(contextId,
                            @"[YMD]4._Dur" + DateTime.Now.Year.ToString() + "$"))
            {
                var customContextMapping = importingContext.Mapping.GetMappingElements<CustomContext>()
                    .FirstOrDefault(cm => cm.ContextRef == contextId);
                // When no CustomContext mapping exists, the id is not recorded, so it is checked
                // again for every later item with that context.
                if (customContextMapping != null)
                {
                    var period = item.ContextRef.Period;
                    int year = 0;
                    if (period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                    {
                        year = period.StartDate.Year;
                    }
                    else if (period.Type == XBRLKernel.Enums.ContextPeriodType.Instant)
                    {
                        year = period.InstantDate.Year;
                    }
                    using (var ccs = importingContext.WordDoc.SelectContentControlsByTag(customContextMapping.Id))
                    {
                        foreach (var cc in ccs)
                        {
                            try
                            {
                                // The control is unlocked so its text can be replaced. A failure
                                // on one control is logged and the rest are still written.
                                cc.LockContents = false;
                                cc.Range.Text = year.ToString();
                            }
                            catch (Exception exc)
                            {
                                LogHelper.LogErrMsg(exc);
                            }
                        }
                    }
                    importingContext.CustomContextProcessed.Add(contextId);
                    return;
                }
            }
            else
            {
                // Non-matching ids are recorded so the pattern is not tested again for them.
                importingContext.CustomContextProcessed.Add(contextId);
            }

        }

        /// <summary>
        /// Makes the number of tuple instances in the document equal the number of tuple facts,
        /// then fills instance i from fact i's child facts in document order. Growing copies the
        /// last instance: rows for table tuples, paragraphs otherwise. If a switch-group section
        /// tuple has no instance, a sibling case's instance is copied instead. Shrinking deletes
        /// the extra instances.
        /// </summary>
        private static void ImportTupleToDoc(ImportingContext importingContext
            , Tuple tupleMapping
            , List<ContentControl> matchingCCs, List<Fact> facts,ContentControl parentCC=null)
        {
            var parentCCRange = parentCC!=null?parentCC.Range:null;
            var xbrlInstance = importingContext.XbrlInstance;            
            var schemaEle = xbrlInstance.Taxonomy.GetElement(tupleMapping.Concept);
            // Tuple facts are selected by exact string equality between each fact's qualified name
            // and the mapping concept.
            var factsFilterByCurrTuple = facts.Where(f => f.QualifiedName == tupleMapping.Concept).ToList();

            // Records the IDs of existing instances so newly copied controls can be told apart
            // from them.
            var identifyTupleCCs = new Dictionary<string, ContentControl>();

            foreach (var cc in matchingCCs)
                identifyTupleCCs[cc.ID] = cc;


            // The timer's using statement covers only the if/else chain that follows.
            using (new ProcessTimer(typeof(LogHelper), "ImportTupleToDoc-[调整复制各线索]"))
            if (matchingCCs.Count < factsFilterByCurrTuple.Count)
            {
                // How many more instances are needed. Example: 2 controls and 5 facts need 3
                // copies.
                int namps = factsFilterByCurrTuple.Count - matchingCCs.Count;
                var lastCcInMapping = matchingCCs.LastOrDefault();
                if (lastCcInMapping == null)
                {
                    //第一次出现的事实 例如：报表中的关联方1、关联方 2、关联方 3

                    if (tupleMapping.Type == TupleType.Section &&
                        !string.IsNullOrEmpty(tupleMapping.SwitchGroup) && !string.IsNullOrEmpty(tupleMapping.SwitchCase)
                        )
                    {
                        //SwitchingGroup的情况
                        var idsByGroup=TupleHelper.GetSubstituteTupleIds(tupleMapping.SwitchGroup, tupleMapping.SwitchCase
                            ,importingContext.Mapping);
                        // With no existing instance, the first other case in the group that has
                        // controls (inside the parent range, if any) supplies its last control by
                        // position as the copy source.
                        ContentControl siblingCCMapping = null;
                        foreach (var id in idsByGroup)
                        {
                            var ccs = importingContext.WordDoc.SelectContentControlsByTag(id).ToList();
                            if (parentCCRange != null)
                            {
                                ccs = ccs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                            }
                            ccs = ccs.OrderBy(c => c.Range.Start).ToList();
                            siblingCCMapping = ccs.LastOrDefault();

                            if (siblingCCMapping != null)
                                break;
                        }

                        if (siblingCCMapping != null)
                        {
                            var wordDoc = importingContext.WordDoc;

                            // Where the copies land is worked out from how much the document grew.
                            // The copy goes just below the source, so it spans from the source's
                            // old end to that end plus the growth. Example: source ends at 500 and
                            // the document end moves from 2000 to 2300, so 500 to 800 is scanned.
                            int secStart = siblingCCMapping.Range.End;

                            int docEnd = wordDoc.Range().End;

                            // All facts are copied here, because no instance of this tuple exists
                            // yet.
                            TupleHelper.DuplicateSubstituteTupleParas(siblingCCMapping, tupleMapping.Id, DuplicateBlockPosition.Below, factsFilterByCurrTuple.Count);

                            int offset = wordDoc.Range().End - docEnd;

                            int secEnd = secStart + offset;

                            var newlyCopieds = wordDoc.Range(secStart, secEnd).ContentControls;
                            foreach (ContentControl c in newlyCopieds)
                            {
                                // Only controls tagged with this tuple's id and not already known
                                // are kept as new instances. Each is then re-parented before being
                                // added.
                                if (c.Tag == tupleMapping.Id &&
                                    !identifyTupleCCs.ContainsKey(c.ID))
                                {
                                    WordHelper.ResetParentObject(c, importingContext.WordDoc);
                                    matchingCCs.Add(c);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //在原先的事实表格中，尝试自动克隆

                    if (tupleMapping.Type == TupleType.Table)
                    {
                        int secStart;
                        int docEnd;

                        secStart = lastCcInMapping.Range.End;
                        docEnd = importingContext.WordDoc.Range().End;

                        // Table tuples copy rows below the last instance. The same growth
                        // calculation then finds the new controls.
                        TupleHelper.DuplicateTupleRows(lastCcInMapping, DuplicateBlockPosition.Below, namps);

                        int offset = importingContext.WordDoc.Range().End - docEnd;

                        int secEnd = secStart + offset;
                        using (var r = importingContext.WordDoc.Range(secStart, secEnd))
                        {
                            foreach (ContentControl c in r.ContentControls)
                            {
                                if (c.Tag == tupleMapping.Id &&
                                    !identifyTupleCCs.ContainsKey(c.ID))
                                {
                                    WordHelper.ResetParentObject(c, lastCcInMapping);
                                    matchingCCs.Add(c);
                                }
                            }
                                               
                        }
                    }
                    else
                    {
                        using (var lastMappingCCRange = lastCcInMapping.Range)
                        {
                            int secStart;
                            int docEnd;
                            var doc = lastMappingCCRange.Document;

                            secStart = lastMappingCCRange.End;
                            docEnd = doc.Range().End;

                            // Non-table tuples copy paragraphs below the last instance, found the
                            // same way.
                            TupleHelper.DuplicateTupleParas(lastCcInMapping, DuplicateBlockPosition.Below, namps);

                            int offset = doc.Range().End - docEnd;

                            int secEnd = secStart + offset;

                            foreach (ContentControl c in doc.Range(secStart, secEnd).ContentControls)
                            {
                                if (c.Tag == tupleMapping.Id &&
                                    !identifyTupleCCs.ContainsKey(c.ID))
                                {
                                    WordHelper.ResetParentObject(c, lastCcInMapping);
                                    matchingCCs.Add(c);
                                }
                            }
                        }
                    }
                }
                
            }
            else if (matchingCCs.Count > factsFilterByCurrTuple.Count)
            {
                var ccsToDel = new List<ContentControl>();
                // Deletion starts at max(fact count, 1), so at least the first instance always
                // stays as a template. Example: 4 instances and 2 facts delete indexes 2 and 3;
                // with 0 facts, indexes 1 to 3 are deleted. The list is still in lookup order
                // here, not yet sorted.
                for (int i = Math.Max(factsFilterByCurrTuple.Count, 1); i < matchingCCs.Count; i++)
                {
                    try
                    {
                        TupleHelper.DeleteTuple(matchingCCs[i], tupleMapping.Type);
                        // A control is queued for removal only after DeleteTuple succeeds. A
                        // failed deletion is logged and the control stays in the list.
                        ccsToDel.Add(matchingCCs[i]);
                    }
                    catch (Exception exc)
                    {
                        LogHelper.LogErrMsg(exc);
                    }
                }
                foreach (var ccToDel in ccsToDel)
                {
                    matchingCCs.Remove(ccToDel);
                }
            }

            // Rebuilt because copying or deleting instances moved the placeholders.
            var placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);

            // With no facts, the remaining first instance has only its item children written, with
            // null values. Nested tuples and sections are left untouched.
            if (factsFilterByCurrTuple.Count == 0)
            {
                var ccMapping = matchingCCs.FirstOrDefault();
                if (ccMapping == null)
                    return;
                foreach (MappingElementBase child in tupleMapping.Children)
                {
                    if (child is Item)
                    {
                        var itemMapping = child as Item;
                        bool processedAnyDocChanged;
                        ImportItemToDoc(parentCCRange, importingContext,itemMapping
                            , placeholderInfoCache, null, out processedAnyDocChanged,ccMapping);
                        if(processedAnyDocChanged)
                            placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                    }
                }

                
            }
            else
            {             
                // Sorting by position sends the i-th fact to the i-th instance in document order.
                matchingCCs = matchingCCs.OrderBy(c => c.Range.Start).ToList();

                for (int i = 0; i < factsFilterByCurrTuple.Count; i++)
                {
                    var actualTuple = factsFilterByCurrTuple[i] as XBRLKernel.Tuple;
                    ContentControl correspondingCC = null;
                    try
                    {
                        // An index past the end throws and is caught, leaving null. Facts beyond
                        // the available instances are then dropped by the break.
                        correspondingCC = matchingCCs[i];
                    }
                    catch (Exception)
                    { }
                    if (correspondingCC == null)
                        break;


                    foreach (MappingElementBase child in tupleMapping.Children)
                    {
                        if (child is Item)
                        {
                            var itemMapping = child as Item;
                            bool processedAnyDocChanged;
                            // Items inside the instance are written from this instance's own child
                            // facts.
                            ImportItemToDoc(parentCCRange, importingContext, itemMapping
                                , placeholderInfoCache, actualTuple.Facts, out processedAnyDocChanged,correspondingCC);
                            if (processedAnyDocChanged)
                                placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                        }
                        else if (child is Tuple)
                        {
                            var subTupleMapping = child as Tuple;

                            var subTupleCCs = importingContext.WordDoc.SelectContentControlsByTag(subTupleMapping.Id);
                            var tupleCCRange = correspondingCC.Range;
                            // Nested tuple controls are limited to those inside this instance's
                            // range.
                            var ccsInsubTuple = subTupleCCs.Where(c => c.Range.InRange(tupleCCRange)).ToList();

                            // The same skip-if-already-filled check as at the top level, applied
                            // to each nested tuple.
                            if (importingContext.KeepExistingData)
                            {
                                var exportContext = new ExportReport.ExportContext();
                                exportContext.XbrlInstance =
                                    MappingUtils.GenerateXbrlInstance(importingContext.Mapping);
                                exportContext.WordDoc = importingContext.WordDoc;
                                exportContext.Mapping = importingContext.Mapping;
                                exportContext.PlaceholderInfoCache = placeholderInfoCache;
                                exportContext.TupleIdSeq = 0;
                                var tempFacts = new List<Fact>();
                                ExportReport.ExportTupleToXbrl(exportContext, subTupleMapping, ccsInsubTuple, tempFacts,parentCC);
                                XbrlInstance.RemoveBlankItems(tempFacts);
                                if (tempFacts.Count > 0)
                                    continue;
                            }

                            // Recurses with this instance's child facts, and this instance as the
                            // parent that limits lookups.
                            ImportTupleToDoc(importingContext, subTupleMapping,ccsInsubTuple
                                ,actualTuple.Facts,correspondingCC);
                        }
                        else if (child is Section)
                        {
                            var subSectionMapping = child as Section;

                            var matchingCCs_subSection = importingContext.WordDoc.SelectContentControlsByTag(subSectionMapping.Id);
                            var tupleCCRange = correspondingCC.Range;
                            var ccsInsubSection = matchingCCs_subSection.Where(c => c.Range.InRange(tupleCCRange)).ToList();

                            // Nested sections are exported and skipped in the same way when they
                            // already hold data.
                            if (importingContext.KeepExistingData)
                            {
                                var exportContext = new ExportReport.ExportContext();
                                exportContext.XbrlInstance =
                                     MappingUtils.GenerateXbrlInstance(importingContext.Mapping);
                                exportContext.WordDoc = importingContext.WordDoc;
                                exportContext.Mapping = importingContext.Mapping;
                                exportContext.PlaceholderInfoCache = placeholderInfoCache;
                                exportContext.TupleIdSeq = 0;
                                var tempFacts = new List<Fact>();
                                ExportReport.ExportSectionToXbrl(exportContext, subSectionMapping, ccsInsubSection
                                    , tempFacts);
                                XbrlInstance.RemoveBlankItems(tempFacts);
                                if (tempFacts.Count > 0)
                                    continue;
                            }
                            

                            // Imports the nested section's controls inside this instance using the
                            // instance's child facts.
                            ImportSectionToDoc(importingContext, subSectionMapping, ccsInsubSection, actualTuple.Facts);
                        }
                    }



                }
               
            }            
        }

        /// <summary>
        /// 选择 xbrlInstance 文件
        /// </summary>
        /// <returns></returns>
        private static string SelectXbrlInstanceFileToImport()
        {
            // Single-file dialog that shows .xbrl files by default, with an all-files option.
            // CheckFileExists rejects names of files that do not exist. Returns null when the
            // dialog is cancelled.
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                Filter = "XBRL文件 (*.xbrl)|*.xbrl|All files (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true
            };
            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                return openFileDlg.FileName;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Per-import state passed to every recursive call, so the caches below are shared across
        /// the whole walk.
        /// </summary>
        internal class ImportingContext
        {
            public Document WordDoc;
            public Mapping Mapping;
            public XbrlInstance XbrlInstance;
            public bool KeepExistingData;
            /// <summary>
            /// Maps mapping context ids to resolved instance context ids. Entries are added only
            /// when resolution succeeds.
            /// </summary>
            public Dictionary<string, string> ContextIdMapping=new Dictionary<string, string>();
            /// <summary>
            /// Context ids already handled by ProcessCustomContext in this import.
            /// </summary>
            public HashSet<string> CustomContextProcessed = new HashSet<string>();
        }
    }
}
