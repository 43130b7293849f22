/*
 * Checks whether an open Word report is older than the report template shipped in the add-in's
 * Data folder and, if the user agrees, builds an upgraded copy under a new numbered file name,
 * leaving the open document in place. The document's XbrlInfo version is compared with the version
 * stored in the template's custom XML. A different major version rebuilds the whole report: it
 * exports the full XBRL instance, creates a new document from the template and imports the
 * instance into it. Otherwise it opens a temporary copy, diffs the two mappings section by section
 * and replaces only the changed sections with the template's building blocks, carrying their data
 * across. The static flags DocSavingHandler.IsSavingDoc and OpenOrNewDocumentHandler.SkipProcess
 * are raised around the save and the open and are reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using System.Windows;
using System.IO;
using System.Windows.Forms;
using PRILATO.Common.WordAddin;
using System.Runtime.CompilerServices;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin
{
    class VersionHelper
    {
        /// <summary>
        /// 检查版本，如果是新版本，根据指定的方式进行升级
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckAndUpgrade(Document wordDoc)
        {
            var docInfo = DocumentInfo.Get(wordDoc);
            // A null or false IsReport both end here, so only documents known to be reports are
            // considered.
            if (docInfo.IsReport != true) return;
            var xbrlInfo = docInfo.XbrlInfo;
            Version clientVersion;
            // A missing or unparsable version in the document means nothing can be compared, so
            // the check stops silently.
            if (!Version.TryParse(xbrlInfo.Version, out clientVersion)) return;

            // The latest template is resolved as <add-in dll folder>\Data\<WordTemplateFileName>;
            // if it is absent, no upgrade is offered.
            var latestWordFileFullName = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Data", docInfo.Config.WordTemplateFileName);
            if (!File.Exists(latestWordFileFullName)) return;

            // Reads the template's XbrlInfo straight from the file's custom XML part, without
            // opening it in Word.
            var latestVersionInfo = GetXbrlInfo(latestWordFileFullName);
            string latestReportVersion = latestVersionInfo.Version;
            Version serverVersion;
            if (!Version.TryParse(latestReportVersion, out serverVersion)) return;
            // Only equality ends the check, so any version difference leads on to the prompt.
            if (serverVersion == clientVersion) return;

            // Any answer other than Yes cancels the upgrade.
            if (MessageBoxHelper.Show("检测到该定期报告有新的版本，是否升级？\r\n（若选择“是”，会快速完成升级，请根据定期报告指引、监管规则制度和公司实际情况完善升级后的定期报告。）", "版本更新提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // Computed once before the branch, so both upgrade paths save to the same fresh
            // sibling path of the original document.
            var oldFileName = GetNewFileName(wordDoc);

            // For example, 1.x to 2.x takes the full rebuild; 2.1 to 2.3 takes the per-section
            // path below.
            if (serverVersion.Major != clientVersion.Major)//大版本更新
            {
                var tempFile = System.IO.Path.GetTempPath() + "NeedDelete_";
                // The file name combines security code, report code, a timestamp and a GUID, so
                // repeated or parallel exports do not collide.
                string xbrlInstanceFile = string.Format(tempFile + "{0}_{1}_{2}_{3}.xml", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, DateTime.Now.ToString("yyyyMMddHHmmss"), Guid.NewGuid().ToString());
                // The complete report is exported with the current mapping while the old document
                // is still intact; this in-memory instance is what gets imported at the end.
                var xbrlInstance = RibbonHandlers.ExportReport.Export(wordDoc, docInfo.Mapping, keepEmptyFact: true);
                xbrlInstance.ToXml().Save(xbrlInstanceFile);

                var latestVersionFile = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Data", docInfo.Config.WordTemplateFileName);

                var wordApp = wordDoc.Application;

                // The lock screen stays on for the whole rebuild, from document creation through
                // saving.
                using (var lockScreen = new WordAppLockScreen { })
                {
                    using (var opts = wordApp.Options)
                    {
                        // As-you-type spelling and grammar checking are switched off before the
                        // large generated document is created and filled.
                        opts.CheckSpellingAsYouType = false;
                        opts.CheckGrammarAsYouType = false;
                    }
                    // The new document is based on the latest template, so it starts with the new
                    // layout and sections.
                    var newDocment = wordApp.Documents.Add(latestVersionFile);
                    // The old XbrlInfo is written first so report identity such as security and
                    // report code carries over; it also writes the old version, which is why the
                    // version is overwritten after reloading.
                    docInfo.XbrlInfo.SaveToWord(newDocment);
                    //记录生成新模板时的版本号（因为XbrlIInfo中记录的是最新版本号，这里修改为记录生成该版本的模板时的版本号）
                    var newDocInfo = DocumentInfo.Get(newDocment);
                    newDocInfo.ReloadXbrlInfo();
                    newDocInfo.XbrlInfo.Version = latestReportVersion;
                    newDocInfo.XbrlInfo.SaveToWord(newDocment);

                    // Binding XbrlInfo to content controls and switching the extension parts
                    // happen before import, so the imported facts land in a fully prepared
                    // document.
                    XbrlInfoBinding.BindXbrlInfoToCC(newDocment);
                    ExtDocPartHelper.Switch(newDocment);
                    RibbonHandlers.ImportXbrl.ImportToCurrentDoc(xbrlInstance, newDocment, false);
                    newDocment.Activate();
                    try
                    {
                        // IsSavingDoc is true only while SaveAs2 runs; the finally resets it even
                        // when saving throws, and a failed save is ignored, leaving the new
                        // document open and unsaved.
                        DocSavingHandler.IsSavingDoc = true;
                        newDocment.SaveAs2(oldFileName);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        DocSavingHandler.IsSavingDoc = false;
                    }
                }
            }
            else //小版本，只更新每个section
            {
                try
                {
                    //先读取对应的映射文件
                    Mapping latestVersionMapping = null;
                    // For a template named Report.docx and latest version 2.1, this looks for
                    // Report_v2.1.rptmap in the report's extension directory.
                    var extFile = Path.Combine(PRILATO.Common.ReportConfigExt.GetExtDir(docInfo.Config), string.Format("{0}_v{1}.rptmap", Path.GetFileNameWithoutExtension(docInfo.Config.WordTemplateFileName), latestReportVersion));
                    if (File.Exists(extFile))
                    {
                        Mapping.TryParseFile(extFile, out latestVersionMapping);
                        // The merge runs only after a successful parse; if TryParseFile fails, the
                        // mapping stays null and the check below ends the upgrade.
                        ExtDocPartHelper.MergeMapping(latestVersionMapping, docInfo.Config, docInfo.XbrlInfo);
                    }
                    if (latestVersionMapping == null)
                    {
                        LogHelper.LogErrMsg(string.Format("找不到对应的映射文件{0}", extFile));
                        // Returning here still runs the outer finally, so SkipProcess is reset.
                        return;
                    }

                    using (var lockScreen = new WordAppLockScreen { })
                    {
                        //新打开一个副本
                        var tempFile = System.IO.Path.GetTempFileName();
                        // File.Copy copies the saved file on disk, so edits to the open document
                        // that have not been saved are not in the copy that gets upgraded.
                        System.IO.File.Copy(wordDoc.FullName, tempFile, true);

                        var wordApp = wordDoc.Application;
                        // Raised before Open so the open-document handler leaves the temporary
                        // copy alone; the outer finally clears it.
                        OpenOrNewDocumentHandler.SkipProcess = true;
                        var newDocment = wordApp.Documents.Open((object)tempFile);

                        var currentVersionMapping = docInfo.Mapping;
                        List<Section> changedSections, addedSections, removedSections;
                        // Sections are matched by Id and compared by their Version property.
                        GetDiffSections(currentVersionMapping, latestVersionMapping, out changedSections, out addedSections, out removedSections);

                        // Both scopes stay active while content controls in the copy are deleted
                        // and reinserted, and are undone on dispose.
                        using (new TurnOffContentControlAddFobidden())
                        using (new PRILATO.Common.WordAddin.TurnoffTrackVersion(newDocment))
                        {
                            //1. 删除已经发生变更的section
                            foreach (var changedSection in changedSections)
                            {
                                using (var ccs = newDocment.SelectContentControlsByTag(changedSection.Id))
                                {
                                    // Each content control tagged with the section id is handled
                                    // on its own, with its own fresh XBRL instance.
                                    foreach (ContentControl cc in ccs)
                                    {
                                        var cache = new RibbonHandlers.PlaceholderInfoCache(wordDoc);
                                        var context = new RibbonHandlers.ExportReport.ExportContext()
                                        {
                                            XbrlInstance = MappingUtils.GenerateXbrlInstance(currentVersionMapping),
                                            WordDoc = newDocment,
                                            Mapping = currentVersionMapping,
                                            PlaceholderInfoCache = cache,
                                            TupleIdSeq = 0,
                                        };

                                        // Exports only this one control's facts, using the current
                                        // mapping, into the empty instance built from that
                                        // mapping.
                                        RibbonHandlers.ExportReport.ExportSectionToXbrl(context, changedSection,
                                            new List<ContentControl>() { cc }, context.XbrlInstance.Facts);

                                        // The start of the control's first paragraph is taken
                                        // before deletion, so the replacement block is inserted
                                        // where the old section began.
                                        var start = cc.Range.Paragraphs[1].Range.Start;

                                        PRILATO.Common.WordAddin.WordHelper.DeleteContentControl(cc);

                                        var buildingBlockName = changedSection.Id.Replace(PRILATO.Common.Constants.SectionPrefix, "");
                                        // The building block name is the section id without the
                                        // section prefix, keeping only the last dot-separated
                                        // segment: for example, <prefix>Part1.Income becomes
                                        // Income.
                                        if (buildingBlockName.Contains(".")) buildingBlockName = buildingBlockName.Split('.').Last();
                                        var config = docInfo.Config;
                                        var wordTemplateFileName = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Data", config.WordTemplateFileName);

                                        // When no building block is found, the old section stays
                                        // deleted and nothing is inserted in its place.
                                        var bb = PRILATO.Common.WordAddin.WordHelper.GetBuildingBlock(newDocment, buildingBlockName, wordTemplateFileName);
                                        if (bb != null)
                                        {
                                            try
                                            {
                                                // Inserted at a collapsed range at the saved start;
                                                // the inserted control carrying the same section tag
                                                // is the import target.
                                                var newCc = bb.Insert(newDocment.Range(start, start)).ContentControls.FirstOrDefault(c => c.Tag == changedSection.Id);
                                                //重新导入xbrl片段
                                                var importContext = new RibbonHandlers.ImportXbrl.ImportingContext { KeepExistingData = false, WordDoc = newDocment, XbrlInstance = context.XbrlInstance, Mapping = latestVersionMapping };
                                                // The facts exported from the old control are
                                                // imported into the new one using the latest
                                                // mapping, without keeping data already in the
                                                // block.
                                                RibbonHandlers.ImportXbrl.ImportSectionToDoc(importContext, changedSection, new List<ContentControl>() { newCc }, context.XbrlInstance.Facts);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure in one section is logged and the loop
                                                // goes on with the remaining controls.
                                                LogHelper.LogErrMsg(ex);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        try
                        {
                            // The upgraded copy is saved under the new name; a save failure is
                            // ignored.
                            newDocment.SaveAs2(oldFileName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure during the section upgrade is logged instead of being
                    // raised to the caller.
                    PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                }
                finally
                {
                    OpenOrNewDocumentHandler.SkipProcess = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetNewFileName(Document wordDoc)
        {
            var filename = wordDoc.FullName;
            var dir = System.IO.Path.GetDirectoryName(filename);
            var filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filename);
            var ext = System.IO.Path.GetExtension(filename);
            int i = 1;
            // Tries counters from 1 upward: for C:\r\report.docx it returns C:\r\report_升级1.docx,
            // or report_升级2.docx if that file already exists, and so on.
            string candidate = System.IO.Path.Combine(dir, string.Format("{0}_升级{1}{2}", filenameWithoutExtension, i, ext));
            while (File.Exists(candidate))
            {
                i++;
                candidate = System.IO.Path.Combine(dir, string.Format("{0}_升级{1}{2}", filenameWithoutExtension, i, ext));
            }
            return candidate;
        }

      
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PRILATO.Common.XbrlInfo GetXbrlInfo(string file)
        {
            // The document file is read directly for its XbrlInfo custom XML part.
            var xml = PRILATO.Common.WordAddin.CustomXmlHelper.LoadFromDoc(file, PRILATO.Common.Constants.CustomXmlKeys.XbrlInfo, false);
            PRILATO.Common.XbrlInfo xbrlInfo;
            if (xml != null)
            {
                try
                {
                    xbrlInfo = new PRILATO.Common.XbrlInfo(xml);
                }
                catch
                {
                    // A part that cannot be turned into an XbrlInfo is treated the same as a
                    // missing one, and null is returned.
                    xbrlInfo = null;
                }
            }
            else
            {
                return null;
            }
            return xbrlInfo;
        }

        /// <summary>
        /// 找出所有新增的或者内容发生了变化的section
        /// </summary>
        /// <param name="currentVersionMapping"></param>
        /// <param name="latestVersionMapping"></param>
        /// <param name="changed"></param>
        /// <param name="added"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetDiffSections(Mapping currentVersionMapping, Mapping latestVersionMapping, out List<Section> changed, out List<Section> added, out List<Section> removed)
        {
            // The lists are filled as follows: changed holds latest-mapping sections whose Id
            // exists in both mappings with a different Version; added holds sections found only in
            // the latest mapping; removed holds sections found only in the current mapping.
            // Entries that are not Section are ignored.
            changed = new List<Section>();
            added = new List<Section>();
            removed = new List<Section>();

            foreach (var m in latestVersionMapping.HierarchicalMappings)
            {
                var section = m as Section;
                if (section != null)
                {
                    // When several entries share an Id, only the first one is compared.
                    var currentSection = currentVersionMapping.HierarchicalMappings.FirstOrDefault(mm => mm.Id == m.Id) as Section;
                    if (currentSection != null)
                    {
                        if (currentSection.Version != section.Version)
                        {
                            changed.Add(section);
                        }
                    }
                    else
                    {
                        added.Add(section);
                    }
                }
            }

            foreach (var m in currentVersionMapping.HierarchicalMappings)
            {
                var section = m as Section;
                if (section != null)
                {
                    // A removed section is one whose Id has no Section counterpart in the latest
                    // mapping.
                    if (latestVersionMapping.HierarchicalMappings.FirstOrDefault(mm => mm.Id == m.Id) as Section == null)
                    {
                        removed.Add(section);
                    }
                }
            }
        }
    }
}
