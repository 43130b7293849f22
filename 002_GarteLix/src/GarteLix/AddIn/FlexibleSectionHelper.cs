/*
 * Turns an optional section of a Word document on or off, driven by a switcher content control
 * that sits inside the section's own content control. GetSwitcherCC finds the switcher through the
 * document's mapping: it takes a child Item whose LinkTo contains the section id, then finds the
 * content control whose tag equals that item's id. SwitchToSuit finds where the section content
 * begins after the switcher and asks TryDetermineCurrentSuitStatus whether content is already
 * there. If not, it inserts a building block found by a hashed mapping code. SwitchToNoSuit
 * deletes from the switcher's following paragraph to the section end, and GetCurrentStatus reuses
 * the same content check without changing anything.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common.ReportLog;
using PRILATO.Common.ReportLog.IOOperationLog;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using GarteLix.Addin.UI.Common;
using Xceed.Wpf.Toolkit.Primitives;
using XBRLKernel.Loaders;

namespace GarteLix.Addin
{
    /// <summary>
    /// 柔性段落处理程序
    /// </summary>
    class FlexibleSectionHelper
    {
        /// <summary>
        /// 切换到可用状态
        /// </summary>
        /// <param name="sectionControl"></param>
        /// <param name="docChanged">是否应该保存文档</param>
        /// <param name="updateSwitcher">是否要更新Switcher的状态</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwitchToSuit(ContentControl sectionControl, out bool docChanged, bool updateSwitcher = true)
        {
            using (ProxyCountLogger countLogger = new ProxyCountLogger(nameof(SwitchToSuit), ProxyCountLogger.Option.WhenCountIncreased))
            {
                // docChanged is an out parameter, so it is set before any early return; it stays
                // false when no switcher is found, when content already exists, when no building
                // block is found, or when an exception is caught before insertion.
                docChanged = false;
                try
                {
                    // Without a switcher the section is not treated as flexible, so nothing is
                    // inserted and no switcher value is written.
                    ContentControl switcherControl = GetSwitcherCC(sectionControl);
                    if (switcherControl == null) return;

                    using (Range sectionRange = sectionControl.Range)
                    {
                        Document wordDoc = sectionRange.Document;

                        // Default anchor: the switcher's first paragraph; section content is taken
                        // to begin at the paragraph after it.
                        Paragraph secondPara = switcherControl.Range.Paragraphs[1];

                        Paragraph afterSecondPara = null;
                        // int.MaxValue marks "no following paragraph"; the check against the
                        // section end below turns it into an empty range at the section end.
                        int afterSecondParaStart = int.MaxValue;

                        //对于基于Choose的Switcher，应该在Choose的最后一个节点的后面开始添加节段
                        if (switcherControl.Type == WdContentControlType.wdContentControlCheckBox)
                        {
                            // A checkbox switcher wrapped in a rich-text control whose tag starts
                            // with "CHOICE-+" (any case) moves the anchor to that control's last
                            // paragraph, so content begins after the whole choice group.
                            ContentControl outerChoiceCC = switcherControl.ParentContentControl;
                            if (outerChoiceCC != null && outerChoiceCC.Type == WdContentControlType.wdContentControlRichText
                                && !string.IsNullOrEmpty(outerChoiceCC.Tag) && outerChoiceCC.Tag.StartsWith("CHOICE-+", StringComparison.OrdinalIgnoreCase))
                            {
                                secondPara = outerChoiceCC.Range.Paragraphs.Last;
                                afterSecondPara = secondPara.Next();
                                if (afterSecondPara != null)
                                {
                                    afterSecondParaStart = afterSecondPara.Range.Start;
                                }

                                // If the next paragraph starts exactly at the choice control's
                                // end, the start is moved one character past it; e.g. a choice
                                // control ending at 200 gives 201.
                                if (afterSecondParaStart == outerChoiceCC.Range.End)
                                {
                                    afterSecondParaStart = afterSecondParaStart + 1;
                                }
                            }
                        }

                        // Also reached in the choice case when its last paragraph has no next
                        // paragraph; secondPara is then still that last paragraph.
                        if (afterSecondPara == null)
                        {
                            afterSecondPara = secondPara.Next();
                            if (afterSecondPara != null)
                            {
                                afterSecondParaStart = afterSecondPara.Range.Start;
                            }
                        }
                        

                        int sectionControlEnd = sectionControl.Range.End;
                        //适配了开始即为结束的场合
                        if (afterSecondParaStart >= sectionControlEnd)
                        {
                            afterSecondParaStart = wordDoc.Range(sectionRange.End, sectionRange.End).End;
                            sectionControlEnd = sectionRange.End;
                        }

                        Range flexibleRange = null;
                        //按实际输入时存在的情况分别处理
                        if (afterSecondParaStart <= sectionControlEnd)
                        {
                            // After the adjustment above, the start never exceeds the end here, so
                            // this range runs from the content start to the section end.
                            flexibleRange = wordDoc.Range(afterSecondParaStart, sectionControlEnd);
                        }
                        else
                        {
                            flexibleRange = wordDoc.Range(sectionControlEnd, sectionControlEnd);
                        }
                        
                        // Insertion happens only when no existing content is detected, so calling
                        // SwitchToSuit on a section that already has its content changes nothing
                        // but the switcher.
                        if (!TryDetermineCurrentSuitStatus(flexibleRange, sectionControl.Tag))
                        {
                            using (new TurnOffContentControlAddFobidden())
                            {
                                var bbReal = GetBuildingBlockByMappingId(wordDoc, sectionControl.Tag);
                                if (bbReal != null)
                                {
                                    //测试结果：直接插入时，曾会使得文档结构出现问题
                                    flexibleRange = wordDoc.Range(sectionControl.Range.End, sectionControl.Range.End);
                                    // The second argument is Word's RichText flag, so the block is
                                    // inserted with its formatting.
                                    bbReal.Insert(flexibleRange, true);
                                    docChanged = true;
                                }
                            }
                        }

                        //更改Switcher的状态
                        if (updateSwitcher)
                        {
                            // The switcher is set to true even when nothing was inserted, such as
                            // when content was already present or no building block matched.
                            SetSwitcherValue(switcherControl, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown; docChanged still reports whether an
                    // insertion finished before the failure.
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// 尝试获取当前的可用情况
        /// </summary>
        /// <param name="flexibleRange">节段内容</param>
        /// <param name="sectionMappingId">其在ReportMapping中对应的ID</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryDetermineCurrentSuitStatus(Range flexibleRange, string sectionMappingId)
        {
            // When the attached template is not a Template, the per-doc-part count is skipped and
            // only the generic check below applies.
            Template attachedTemplate = flexibleRange.Document.AttachedTemplate as Template;
            if (attachedTemplate != null)
            {
                // The mapping id is normalized: every "MAPINS_" is removed, only the last
                // dot-separated segment is kept, and that is MD5-hashed. "MAPINS_a.b.c" becomes
                // the hash of "c". GetBuildingBlockByMappingId uses the same steps, so both
                // methods use the same key.
                string ccCode = sectionMappingId.Replace("MAPINS_", "");
                if (ccCode.Contains("."))
                {
                    ccCode = ccCode.Split('.').Last();
                }
                ccCode = PRILATO.Common.Utils.MD5Helper.GetStrMD5(ccCode);
                       
                // Content counts as present when the range holds at least as many content controls
                // as the cached doc part lists; e.g. 3 cached ids and 2 controls in range gives
                // false.
                var docPartCCIds = DocPartCCIdCache.GetCCIdsInDocPart(attachedTemplate.FullName, ccCode);
                if (docPartCCIds != null && docPartCCIds.Count > 0)
                {
                    if (flexibleRange.ContentControls.Count >= docPartCCIds.Count)
                        return true;
                    else
                        return false;
                }
            }
            
            // Fallback when there is no template or the cache has no ids: any content control in
            // the range counts as existing content.
            if (flexibleRange.ContentControls.Any())
                return true;
            else
                return false;
        }

        /// <summary>
        /// 取一个BuildingBlock，这个BuildingBlock在映射之内，但是和mappingId不相同，其Category和mappingId一样
        /// </summary>
        /// <param name="mappingId">映射ID</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            // Same normalization as TryDetermineCurrentSuitStatus, so the building block key
            // matches the cached doc-part key.
            string ccCode = mappingId.Replace("MAPINS_", "");
            if (ccCode.Contains("."))
            {
                ccCode = ccCode.Split('.').Last();
            }
            ccCode = PRILATO.Common.Utils.MD5Helper.GetStrMD5(ccCode);


            PRILATO.Common.ReportConfig docConfig = DocumentInfo.Get(wordDoc).Config;
            // The template path is the DLL location, the static resource folder and the template
            // file name from the document's config, in that order.
            string wordTemplatePath = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), PRILATO.Common.UFileSystemConst._staticResourceFolderPath, docConfig.WordTemplateFileName);

            // The result may be null; SwitchToSuit then inserts nothing and leaves docChanged
            // false.
            BuildingBlock matchedBB = WordHelper.GetBuildingBlock(wordDoc, ccCode, wordTemplatePath);
            return matchedBB;
        }

        /// <summary>
        /// 切换到不可用状态
        /// </summary>
        /// <param name="sectionControl"></param>
        /// <param name="docChanged">是否应该保存文档</param>
        /// <param name="updateSwitcher">是否要更新Switcher的状态</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwitchToNoSuit(ContentControl sectionControl, out bool docChanged, bool updateSwitcher = true, ContentControl switcherControl = null)
        {
            // A switcher may be passed in to skip the mapping lookup; otherwise it is resolved
            // from the section.
            using (ProxyCountLogger countLogger = new ProxyCountLogger(nameof(SwitchToNoSuit), ProxyCountLogger.Option.WhenCountIncreased))
            {
                docChanged = false;
                using (Range sectionRange = sectionControl.Range)
                {
                    Document wordDoc = sectionRange.Document;
                    try
                    {
                        if (switcherControl == null)
                        {
                            switcherControl = GetSwitcherCC(sectionControl);
                        }

                        if (switcherControl != null)
                        {
                            int startIndex = 0;
                            Range switcherRange = switcherControl.Range;
                            if (switcherControl.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                ContentControl outerChoiceCC = switcherControl.ParentContentControl;
                                if (outerChoiceCC != null && outerChoiceCC.Type == WdContentControlType.wdContentControlRichText
                                    && !string.IsNullOrEmpty(outerChoiceCC.Tag) && outerChoiceCC.Tag.StartsWith("CHOICE-+", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Same choice-control rule as SwitchToSuit: the deletion
                                    // anchor becomes the whole outer choice control.
                                    switcherRange = outerChoiceCC.Range;
                                }
                            }
                            // Expanding to whole paragraphs makes Next(paragraph) return the
                            // paragraph after the switcher, not the rest of its own paragraph.
                            switcherRange.Expand(WdUnits.wdParagraph);
                            // Deletion starts one character before the paragraph after the
                            // switcher (or its outer choice control), so the paragraph mark that
                            // ends that paragraph is removed as well. For example, if the next
                            // paragraph starts at 120, deletion starts at 119.
                            startIndex = switcherRange.Next(WdUnits.wdParagraph).Start - 1;

                            // Deletion runs to the end of the section range taken at the start of
                            // the method, so the section control itself is kept.
                            Range flexibleRange = wordDoc.Range(startIndex, sectionRange.End);
                            
                            // The range is widened before deletion so that a table which starts
                            // inside it but runs past its end is removed whole.
                            AdjustRange(flexibleRange, sectionControl);

                            WordHelper.DeleteRange(flexibleRange);

                            // Set once the delete call returns, even if the range held no content.
                            docChanged = true;

                            if (updateSwitcher)
                            {
                                SetSwitcherValue(switcherControl, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 调整范围，使得类似表格的部分也包含在其中
        /// </summary>
        /// <param name="range"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustRange(Range range, ContentControl sectionCC)
        {
            // The first table that starts at or after the range start and ends past the range end
            // moves range.End to that table's end, then the loop stops. Tables wholly inside the
            // range leave it unchanged. E.g. range 100–500 with a table at 450–520 becomes
            // 100–520.
            using (Tables tables = range.Tables)
            {
                if (tables.Any())
                {
                    foreach (Table table in tables)
                    {
                        if (table.Range.Start >= range.Start && table.Range.End > range.End)
                        {
                            range.End = table.Range.End;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取切换节点状态的ContentControl
        /// </summary>
        /// <param name="sectionControl">待取切换节点状态的ContentControl所在的节段的ContentControl</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetSwitcherCC(ContentControl sectionControl)
        {
            using (ProxyCountLogger countLogger = new ProxyCountLogger(nameof(GetSwitcherCC), ProxyCountLogger.Option.WhenCountIncreased))
            {
                ContentControl destCC = null;
                try
                {
                    using (Range sectionRange = sectionControl.Range)
                    {
                        // With no mapping on the document there is no way to link the section to a
                        // switcher, so null is returned.
                        var mapping = DocumentInfo.Get(sectionRange.Document).Mapping;
                        if (mapping == null)
                        {
                            return null;
                        }
                        // The section control's Tag is used as its mapping id; if the entry is not
                        // a Section, there is no switcher.
                        var sectionMapping = mapping.GetMappingById(sectionControl.Tag) as PRILATO.Common.XbrlMapping.Section;
                        if (sectionMapping == null)
                            return null;
                
                        //内部采用222法则
                        var switcher = sectionMapping.Children.FirstOrDefault(m => {
                            PRILATO.Common.XbrlMapping.Item item = m as PRILATO.Common.XbrlMapping.Item;
                            return item != null && item.LinkTo != null && item.LinkTo.Contains(sectionMapping.Id);
                        });
                        if (switcher == null)
                            return null;
                
                        try
                        {
                            // All content controls in the section range are searched; the first
                            // whose tag equals the switcher item's id is returned.
                            using (ContentControls ccs = sectionRange.ContentControls)
                            {
                                foreach (ContentControl subCC in ccs)
                                {
                                    if (subCC.Tag == switcher.Id)
                                    {
                                        destCC = subCC;
                                        WordHelper.ResetParentObject(destCC, sectionControl);
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex);
                        }
                        return destCC;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetSwitcherValue(ContentControl switcher, bool value)
        {
            // The value is written as the text of bool.ToString(), "True" or "False".
            WordHelper.SetContentControlValue(switcher, value.ToString());
        }

        /// <summary>
        /// 取当前的状态
        /// </summary>
        /// <param name="sectionControl"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetCurrentStatus(ContentControl sectionControl)
        {
            ContentControl switcherControl = GetSwitcherCC(sectionControl);
            // Checked first, so a section without a switcher reports false even if it holds
            // content.
            if (switcherControl == null)
            {
                //没有找到Switcher，可用状态为false
                return false;
            }

            Document wordDoc = sectionControl.Range.Document;

            int flexibleStartIndex = 0;
            if (switcherControl.Type == WdContentControlType.wdContentControlCheckBox)
            {
                // For a checkbox, section content starts at the end of the switcher's first
                // paragraph, or of the last paragraph of its outer choice control. For other
                // types it starts one character past the control's end.
                flexibleStartIndex = switcherControl.Range.Paragraphs[1].Range.End;
                ContentControl outerChoiceCC = switcherControl.ParentContentControl;
                if (outerChoiceCC != null && outerChoiceCC.Type == WdContentControlType.wdContentControlRichText
                    && !string.IsNullOrEmpty(outerChoiceCC.Tag) && outerChoiceCC.Tag.StartsWith("CHOICE-+", StringComparison.OrdinalIgnoreCase))
                {
                    flexibleStartIndex = outerChoiceCC.Range.Paragraphs.Last.Range.End;
                }
            }
            else
            {
                flexibleStartIndex = switcherControl.Range.End + 1;
            }
            
            // If the section ends before the computed start, the range is collapsed to an empty
            // range at the start, which usually makes the check return false.
            int flexibleEndIndex = sectionControl.Range.End;
            if (flexibleEndIndex < flexibleStartIndex)
            {
                flexibleEndIndex = flexibleStartIndex;
            }
            Range flexibleRange = wordDoc.Range(flexibleStartIndex, flexibleEndIndex);
            // The status reflects the content actually present in the document, not the value
            // stored in the switcher.
            return TryDetermineCurrentSuitStatus(flexibleRange, sectionControl.Tag);
        }

    }
}
