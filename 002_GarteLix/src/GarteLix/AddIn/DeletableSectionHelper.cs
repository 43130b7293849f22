/*
 * Deletes and restores optional report sections in a Word document that is bound to an XBRL-style
 * mapping. A section is a content control tagged with its mapping id. Each section is driven by a
 * check box, drop-down or combo box whose mapping item lists the sections it controls in LinkTo.
 * SetLinkToControl reads the state of such a switch control and dispatches to RecoverSection or to
 * the Item-based DelSection. RecoverSection uses GetRecoverRange, which walks the document's
 * flattened header list backwards to find where a missing section belongs, then inserts the
 * section's building block from the template file. The Section-based DelSection and
 * RecoverSectionOrTuple do the reverse direction: they change the section and then write True or
 * False into every switch control linked to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.CompilerServices;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common;

#region COM接口引用

using NetOffice.WordApi;
using PRILATO.Common.Utils;
using System.IO;

#endregion


namespace GarteLix.Addin
{
    /// <summary>
    /// Keeps no fields; every method works only from its arguments and the Word document and
    /// mapping those arguments reach.
    /// </summary>
    class DeletableSectionHelper
    {

        /// <summary>
        /// A new list is built on each read, so no caller can change the set; these three control
        /// types are the only ones SetLinkToControl reacts to, and DelSection and
        /// RecoverSectionOrTuple test the same three types inline.
        /// </summary>
        private static List<WdContentControlType> SourceCCTypes
        {
            get
            {
                return new List<WdContentControlType>()
                {
                    WdContentControlType.wdContentControlCheckBox, 
                    WdContentControlType.wdContentControlDropdownList, 
                    WdContentControlType.wdContentControlComboBox
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkFromCCSuitable(ContentControl fromCC, bool suitable)
        {
            // bool.ToString yields "True" or "False", so the control receives one of those two
            // strings; the Section-based DelSection passes false and RecoverSectionOrTuple passes
            // true.
            WordHelper.SetContentControlValue(fromCC, suitable.ToString());
        }

        /// <summary>
        /// Decides from the current state of a switch control whether its linked sections must be
        /// restored or removed. docChanged is set to false first and is then set only by the branch
        /// that runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkToControl(ContentControl sourceControl, PRILATO.Common.XbrlMapping.Item sourceMapping,
            PRILATO.Common.XbrlMapping.Mapping mapping, out bool docChanged)
        {
            using (new ProxyCountLogger("DeletableSectionHelper.SetLinkToControl", ProxyCountLogger.Option.WhenCountIncreased))
            {
                // The type is read once and reused for the membership test and the branch choice
                // below.
                WdContentControlType sourceCCType = sourceControl.Type;
                docChanged = false;

                // Any other control type leaves the document alone and returns with docChanged
                // false.
                if (!SourceCCTypes.Contains(sourceCCType))
                {
                    return;
                }

                bool processRecover = false;
                // A control still showing its placeholder text always leads to recovery, whatever
                // its type.
                if (sourceControl.ShowingPlaceholderText)
                {
                    processRecover = true;
                }
                else if (sourceCCType == WdContentControlType.wdContentControlDropdownList ||
                    sourceCCType == WdContentControlType.wdContentControlComboBox)
                {
                    // For lists, the displayed text is compared against the values that count as
                    // no real choice.
                    string sourceCCText = sourceControl.Range.Text;
                    if (string.IsNullOrEmpty(sourceCCText) ||
                        string.IsNullOrEmpty(sourceCCText.Trim()) ||
                        sourceCCText == "#" ||
                        sourceCCText == "（请在此选择。）" ||
                        sourceCCText == sourceControl.DropdownListEntries[1].Text)
                    {
                        processRecover = true;
                    }
                    else
                    {
                        // Any other selection means the linked sections are deleted.
                        processRecover = false;
                    }
                }
                else if (sourceControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    // A ticked check box restores the linked sections and an unticked one deletes
                    // them.
                    if (sourceControl.Checked) processRecover = true;
                    else processRecover = false;
                }

                // Any exception from either branch is logged and swallowed, so callers never see a
                // failure; docChanged then keeps whatever value the branch had set before it
                // threw.
                try
                {
                    if (processRecover)
                    {
                        RecoverSection(sourceMapping, sourceControl, out docChanged);
                    }
                    else
                    {
                        DelSection(sourceMapping, sourceControl, mapping, out docChanged);
                    }
                }
                catch (Exception ex)
                {
                    // 处理异常
                    LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Inserts, from building blocks, each section named in the item's LinkTo that is not
        /// already present. When the item lies inside a repeating tuple, presence is checked only
        /// inside the tuple instance that holds the source control, so each tuple copy gets its own
        /// sections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecoverSection(PRILATO.Common.XbrlMapping.Item sourceItemMapping, ContentControl sourceControl, out bool docChanged)
        {
            using (new TurnOffContentControlAddFobidden())
            {
                using (new ProxyCountLogger("DeletableSectionHelper.RecoverSection", ProxyCountLogger.Option.WhenCountIncreased))
                {
                    // Null when the item has no ancestor tuple; the search below is then skipped
                    // and the whole document is the scope.
                    PRILATO.Common.XbrlMapping.Tuple ancestorTuple = sourceItemMapping.TryGetAncestorTuple();
                    docChanged = false;

                    using (new CustomRecord("RecoverSectionByBB"))
                    {

                        using (var sourceControlRange = sourceControl.Range)
                        {
                            // The document is taken from the range so all tag lookups below run
                            // against the same document as the source control.
                            var sourceWordDoc = sourceControlRange.Document;

                            Range ancestorTupleCCRange = null;
                            ContentControl ancestorTupleCC = null;

                            Range recoverRange = null;

                            if (ancestorTuple != null)
                            {
                                // Several tuple copies can share one tag; the first one whose
                                // range contains the source control is chosen.
                                ContentControls tupleContentControls = sourceWordDoc.SelectContentControlsByTag(ancestorTuple.Id);
                                foreach (ContentControl cc in tupleContentControls)
                                {
                                    Range tupleRange = cc.Range;
                                    if (sourceControlRange.InRange(tupleRange))
                                    {
                                        ancestorTupleCC = cc;
                                        ancestorTupleCCRange = cc.Range;
                                        break;
                                    }
                                }
                            }

                            int recoveredSectionCount = 0;
                            // Each LinkTo id is handled on its own, and an id that is already
                            // present is skipped, so running this twice in a row inserts nothing
                            // the second time.
                            foreach (var sectionId in sourceItemMapping.LinkTo)
                            {
                                // The item's own parent is excluded, because the switch sits
                                // inside it and it is therefore already present.
                                if (sourceItemMapping.Parent != null && sourceItemMapping.Parent.Id == sectionId)
                                {
                                    continue;
                                }

                                if (ancestorTupleCCRange == null)
                                {
                                    // With no tuple scope, any control anywhere with this tag
                                    // counts as present.
                                    if (sourceWordDoc.SelectContentControlsByTag(sectionId).Any())
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // Without a tuple, GetRecoverRange gets no bounding
                                        // control and searches the whole document.
                                        recoverRange = GetRecoverRange(sectionId, sourceControl);
                                    }
                                }
                                else
                                {
                                    // Within a tuple, only a copy of the section inside this tuple
                                    // instance counts; copies in other tuple instances are
                                    // ignored.
                                    ContentControls tagOccurrences = sourceWordDoc.SelectContentControlsByTag(sectionId);
                                    ContentControl tagOccurrenceInAncestorTuple = null;
                                    foreach (ContentControl tagOccurrence in tagOccurrences)
                                    {
                                        if (tagOccurrence.Range.InRange(ancestorTupleCCRange))
                                        {
                                            tagOccurrenceInAncestorTuple = tagOccurrence;
                                            break;
                                        }
                                    }

                                    if (tagOccurrenceInAncestorTuple != null)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // The tuple control is passed so the insertion point is
                                        // looked up only inside this tuple instance.
                                        recoverRange = GetRecoverRange(sectionId, sourceControl, ancestorTupleCC);
                                    }
                                }

                                // GetRecoverRange returns null when the section has no mapping or
                                // no header entry; no insert is made then.
                                if (recoverRange != null)
                                {
                                    BuildingBlock bb = GetBuildingBlockByMappingId(sourceWordDoc, sectionId);
                                    if (bb != null)
                                    {
                                        try
                                        {
                                            // The second argument asks Word to insert the block as
                                            // rich text. The inserted range is then handed to
                                            // CheckBoxHandler.AddMap.
                                            var recoveredRange = bb.Insert(recoverRange, true);
                                            // docChanged becomes true only after an insert has
                                            // returned without error.
                                            docChanged = true;
                                            CheckBoxHandler.AddMap(recoveredRange);
                                        }
                                        catch { }

                                        recoveredSectionCount++;
                                    }
                                }
                            }
                        } //using sourceControlRange
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            // Every "#" is removed. Ids containing "Template" keep only the part after the last
            // dot, e.g. "#A.Template.B" becomes "A.Template.B" and then "B". That final text is
            // the building block name.
            mappingId = mappingId.Replace("#", "");
            if (mappingId.Contains("Template"))
            {
                mappingId = mappingId.Split('.').Last();
            }

            ReportConfig config = DocumentInfo.Get(wordDoc).Config;
            // The template path is the add-in DLL folder, then a "Templates" subfolder, then the
            // file name from the document's ReportConfig. The block is looked up through that file
            // as well as through the document.
            string dotFile = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Templates", config.WordTemplateFileName);

            return WordHelper.GetBuildingBlock(wordDoc, mappingId, dotFile);
        }

        /// <summary>
        /// 通过“向上对齐、向下对齐”获得可供恢复段落的插入位置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Range GetRecoverRange(string targetSectionId, ContentControl sourceControl, ContentControl parentTupleCC = null)
        {
            // Works out where a missing section must be inserted. It walks back through the
            // headers that come before the target header, anchors on the nearest one found in the
            // document, and returns a collapsed range just after it. Null means the target has no
            // mapping or no header entry.
            using (var sourceControlRange = sourceControl.Range)
            {
                var sourceWordDoc = sourceControlRange.Document;
                DocumentInfo docInfo = DocumentInfo.Get(sourceWordDoc);
                PRILATO.Common.XbrlMapping.Mapping mapping = docInfo.Mapping;
                DocumentMapInfo documentMap = docInfo.DocumentMap;

                // 得到被疏解的章节对应的示例XBRLItem
                PRILATO.Common.XbrlMapping.MappingElementBase targetSection = mapping.GetMappingById(targetSectionId);
                // An id unknown to the mapping gives no insertion point, and the caller then
                // inserts nothing.
                if (targetSection == null)
                {
                    return null;
                }

                #region 通过段落定位 得到插入点

                // The headers come in document-outline order, since GetFlattedHeaders adds each
                // header before its sub-headers.
                var allHeaders = GetHeaders(sourceWordDoc);
                var targetHeader = allHeaders.FirstOrDefault(h => h.MappingId == targetSectionId);
                // A section with no header entry cannot be positioned, so null is returned.
                if (targetHeader == null)
                {
                    return null;
                }

                var targetHeaderIndex = allHeaders.IndexOf(targetHeader);

                Range lowerRange = null;
                // When a tuple control is given, every anchor found below must lie inside its
                // range. This keeps the insert inside the same tuple instance.
                if (parentTupleCC != null)
                {
                    lowerRange = parentTupleCC.Range;
                }

                ContentControl tagOccurrence = null;
                Range titleOccurence = null;
                // Goes from the header just before the target back to the first header, and stops
                // at the first one that is found in the document. Earlier sections that are
                // themselves deleted are skipped this way.
                for (int index = targetHeaderIndex - 1; index >= 0; index--)
                {
                    var previousHeader = allHeaders[index];
                    // Headers with a mapping id are found by content-control tag, and headers
                    // without one are found by searching for their title text.
                    if (!string.IsNullOrEmpty(previousHeader.MappingId))
                    {
                        using (ContentControls tagOccurrences = sourceWordDoc.SelectContentControlsByTag(previousHeader.MappingId))
                        {
                            foreach (ContentControl cc in tagOccurrences)
                            {
                                // Takes the first control with this tag, or the first one inside
                                // the tuple range when there is one; if none qualifies, the outer
                                // loop moves to an earlier header.
                                if (lowerRange != null)
                                {
                                    if (cc.Range.InRange(lowerRange))
                                    {
                                        tagOccurrence = cc;
                                        break;
                                    }
                                    else
                                        continue;
                                }
                                else
                                {
                                    tagOccurrence = cc;
                                    break;
                                }
                            }

                            if (tagOccurrence != null)
                            {
                                // Climbs from the found control through its parent controls,
                                // looking for an ancestor whose mapping parent is the same as the
                                // target section's parent. That ancestor is a sibling of the
                                // target, so inserting after it keeps the sibling order.
                                ContentControl parentCC = tagOccurrence.ParentContentControl;
                                while (parentCC != null)
                                {
                                    if (lowerRange != null)
                                    {
                                        // With a tuple bound, ancestors outside the tuple range
                                        // are passed over. The climb goes on upward and never uses
                                        // them as the anchor.
                                        if (!parentCC.Range.InRange(lowerRange))
                                        {
                                            parentCC = parentCC.ParentContentControl;
                                            continue;
                                        }
                                        else
                                        {
                                            string parentCCTag = parentCC.Tag;
                                            // Untagged parent controls carry no mapping and are
                                            // skipped.
                                            if (string.IsNullOrEmpty(parentCCTag))
                                            {
                                                parentCC = parentCC.ParentContentControl;
                                                continue;
                                            }
                                            else
                                            {
                                                MappingElementBase parentCCMappingElem = mapping.GetMappingById(parentCCTag);
                                                // Parents with an unknown tag or a different mapping
                                                // parent are not siblings of the target, so the
                                                // climb continues; if no ancestor matches, the
                                                // control found first stays the anchor.
                                                if (parentCCMappingElem == null || parentCCMappingElem.Parent != targetSection.Parent)
                                                {
                                                    parentCC = parentCC.ParentContentControl;
                                                    continue;
                                                }
                                                else
                                                {
                                                    tagOccurrence = parentCC;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string parentCCTag = parentCC.Tag;
                                        if (string.IsNullOrEmpty(parentCCTag))
                                        {
                                            parentCC = parentCC.ParentContentControl;
                                            continue;
                                        }
                                        else
                                        {
                                            MappingElementBase parentCCMappingElem = mapping.GetMappingById(parentCCTag);
                                            if (parentCCMappingElem == null || parentCCMappingElem.Parent != targetSection.Parent)
                                            {
                                                parentCC = parentCC.ParentContentControl;
                                                continue;
                                            }
                                            else
                                            {
                                                tagOccurrence = parentCC;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // The anchor is passed to WordHelper.ResetParentObject together
                                // with the source control's range before the search ends.
                                WordHelper.ResetParentObject(tagOccurrence, sourceControlRange); // preceding header tag
                                // Ends the backward walk, because an anchor has been found.
                                break;
                            }
                        }
                    }
                    else // 段落标题 header must be non-leaf
                    {
                        // The title search starts at the end of the source control and runs
                        // forward to the end of the document without wrapping, so titles above the
                        // switch are not found here.
                        Range findRange = sourceWordDoc.Range(sourceControlRange.End);
                        Find finder = findRange.Find;
                        finder.ClearFormatting();
                        // Formatting is ignored, and only the literal title text is matched.
                        finder.Text = previousHeader.Title;
                        finder.Wrap = WdFindWrap.wdFindStop;
                        finder.Forward = true;
                        finder.Format = false;

                        // Each hit moves findRange onto the match; the whole paragraph around it
                        // is copied so that later changes to findRange do not move it.
                        while (finder.Execute())
                        {
                            Range headerParagraph = findRange.Paragraphs[1].Range.Duplicate;
                            // Only paragraphs with outline levels 1 to 3 count as headings; body
                            // text with the same words is passed over and the search continues.
                            if (headerParagraph.ParagraphFormat.OutlineLevel < WdOutlineLevel.wdOutlineLevel4)
                            {
                                if (lowerRange != null)
                                {
                                    // A hit outside the tuple range is skipped, and the search
                                    // goes on with the next occurrence.
                                    if (!headerParagraph.InRange(lowerRange))
                                        continue;
                                    else
                                    {
                                        titleOccurence = headerParagraph;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Without a tuple, the first heading hit that starts at or
                                    // after the source control is taken.
                                    if (headerParagraph.Start >= sourceControlRange.Start)
                                    {
                                        titleOccurence = headerParagraph;
                                        break;
                                    }
                                }
                            }
                        }

                        // If the title was not found, the outer loop falls back to the header
                        // before it.
                        if (titleOccurence != null)
                        {
                            WordHelper.ResetParentObject(titleOccurence, sourceControlRange);   // preceding header text
                            break;
                        }
                    }
                }

                Range ret = null;
                // headingStart and contentEnd are used only in the debug log below.
                int headingStart = 0;
                int contentEnd = 0;
                if (tagOccurrence != null)
                {
                    Range preHeaderRange = tagOccurrence.Range;
                    // The anchor is widened to whole paragraphs so the insert point falls after
                    // the anchor's last paragraph, not inside it.
                    preHeaderRange.Expand(WdUnits.wdParagraph);

                    // If a table begins inside the anchor and runs past its end, the range is
                    // moved to the table's end, so the new section does not split the table.
                    AdjustRange(preHeaderRange);

                    ret = preHeaderRange.Duplicate;

                    contentEnd = preHeaderRange.End;
                    // The result starts as a collapsed point one character past the anchor's end.
                    // For example, an anchor that ends at 500 gives the point 501.
                    ret.SetRange(preHeaderRange.End + 1, preHeaderRange.End + 1);

                    bool isInTable = false;
                    // A parent control at that point means the point sits inside an enclosing
                    // control, such as a tuple or table control.
                    ContentControl retCC = ret.ParentContentControl;
                    if (retCC != null)
                    {
                        isInTable = true;

                        // If that point is exactly the start of the enclosing control, it is moved
                        // back one character, which keeps it out of that control.
                        if (retCC.Range.Start == ret.Start)
                        {
                            ret.SetRange(ret.End - 1, ret.End - 1);
                        }
                    }

                    // A new empty paragraph is added so the building block gets a paragraph of its
                    // own.
                    ret.InsertParagraphAfter();

                    if (retCC != null)
                    {
                        headingStart = retCC.Range.Start;
                    }

                    if (isInTable)
                    {
                        // Inside an enclosing control, the insert point is the start of the last
                        // paragraph of ret, which is the new empty paragraph.
                        int start = ret.Paragraphs.Last.Range.Start;

                        ret.SetRange(start, start);  // insert content control into left parrent
                    }
                    else
                    {
                        // Outside any control, the point is the end of the paragraph that follows
                        // the widened anchor.
                        ret = preHeaderRange.Next(WdUnits.wdParagraph);
                        ret.SetRange(ret.End, ret.End);   // insert content control into left parrent
                    }

                    LogHelper.LogDebugMsg("DeletableSectionHelper.GetRecoverRange tag headingStart({0}) contentEnd({1}) retCCHeaderStart({2}) tagOccurrenceTag({3})",
                        ret.Start, contentEnd, headingStart, tagOccurrence.Tag);
                }
                else if (titleOccurence != null)
                {
                    // For a title anchor, the point is the start of the paragraph right after the
                    // heading paragraph, which puts the section directly under that heading.
                    Paragraph headerParagraph = titleOccurence.Paragraphs.Last.Next();
                    ret = sourceWordDoc.Range(headerParagraph.Range.Start, headerParagraph.Range.Start);// insert content control into left titlebar
                }
                else
                {
                    // a child of a Fixed root
                    ContentControl rootCC = null;
                    // With no anchor, the first control tagged with the target's parent id is used
                    // as the container.
                    if (targetSection.Parent != null)
                    {
                        using (ContentControls ccs = sourceWordDoc.SelectContentControlsByTag(targetSection.Parent.Id))
                        {
                            rootCC = ccs.FirstOrDefault();
                            if (rootCC != null)
                                WordHelper.ResetParentObject(rootCC, sourceControlRange);
                        }
                    }

                    if (rootCC != null)
                    {
                        ret = rootCC.Range;
                        // Start + 1 places the point just inside the start of the container, so
                        // the section becomes its first child.
                        ret.SetRange(ret.Start + 1, ret.Start + 1);
                    }
                    else
                    {
                        // it is checkbox, plain area
                        if ((bool)sourceControlRange.Information(WdInformation.wdWithInTable))
                        {
                            // When the switch is in a table, the range is widened to the whole
                            // table. The section then goes at the start of the paragraph after the
                            // table.
                            sourceControlRange.Expand(WdUnits.wdTable);
                            ret = sourceControlRange.Next(WdUnits.wdParagraph);
                            ret.SetRange(ret.Start, ret.Start);
                        }
                        else
                        {
                            // it is checkbox, plain paragraph
                            sourceControlRange.Expand(WdUnits.wdParagraph);
                            // Otherwise the section goes at the start of the paragraph that
                            // follows the switch's own paragraph.
                            ret = sourceControlRange.Next(WdUnits.wdParagraph);
                            ret.SetRange(ret.Start, ret.Start);
                        }
                    }
                }

                // The result is passed to WordHelper.ResetParentObject with the source control
                // before it is returned.
                WordHelper.ResetParentObject(ret, sourceControl);

                #endregion

                return ret;
            }
        }

        /// <summary>
        /// 文档标题列表
        /// </summary>		
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DocumentHeader> GetHeaders(Document wordDoc)
        {
            // Returns a fresh list each time, built from the DocumentMap of the document's cached
            // DocumentInfo.
            List<DocumentHeader> flattedHeaders = new List<DocumentHeader>();

            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            #pragma warning disable 219
            PRILATO.Common.XbrlMapping.Mapping mapping = docInfo.Mapping;
            #pragma warning restore 219
            DocumentMapInfo documentMap = docInfo.DocumentMap;

            GetFlattedHeaders(documentMap.Headers, flattedHeaders);
            return flattedHeaders;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetFlattedHeaders(IList<DocumentHeader> headers, List<DocumentHeader> flattedHeaders)
        {
            // Adds headers depth-first with each parent before its children. For example, headers
            // A, with children A1 and A2, and B give the order A, A1, A2, B. GetRecoverRange
            // relies on this order when it walks backwards.
            foreach (DocumentHeader h in headers)
            {
                flattedHeaders.Add(h);

                // A null SubHeaders list marks a leaf and ends the recursion for that branch.
                if (h.SubHeaders != null)
                {
                    GetFlattedHeaders(h.SubHeaders, flattedHeaders);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelSection(ContentControl sectionControl, PRILATO.Common.XbrlMapping.Section sectionMapping, bool updateSwitcher = true, bool delBindingBrothers = true)
        {
            using (new ProxyCountLogger("DeletableSectionHelper.DelSection", ProxyCountLogger.Option.WhenCountIncreased))
            {
                // Removes a section control and sets every switch linked to it to False. It can
                // also remove the other sections that those switches control, when they lie in the
                // same tuple scope.
                string sectionId = sectionMapping.Id;

                using (new CustomRecord("DelSectionByMenu"))
                {
                    using (var sectionControlRange = sectionControl.Range)
                    {
                        List<ContentControl> linkedControls = new List<ContentControl>();
                        var sectionWordDoc = sectionControlRange.Document;

                        // Items whose LinkTo contains this section id are the switches bound to
                        // it; when there are none, only the section itself is deleted.
                        List<PRILATO.Common.XbrlMapping.Item> bindingSourceControlMappings = DocumentInfo.Get(sectionWordDoc).Mapping.GetMappingsByLinkTo(sectionId);
                        if (bindingSourceControlMappings != null)
                        {
                            PRILATO.Common.XbrlMapping.Tuple sectionAncestorTuple = sectionMapping.TryGetAncestorTuple();
                            Range sectionAncestorTupleRange = null;

                            if (sectionAncestorTuple != null)
                            {
                                using (ContentControls tupleContentControls = sectionWordDoc.SelectContentControlsByTag(sectionAncestorTuple.Id))
                                {
                                    foreach (ContentControl cc in tupleContentControls)
                                    {
                                        // As in RecoverSection, the tuple copy that contains the
                                        // section sets the scope; later lookups ignore controls
                                        // outside it.
                                        if (sectionControlRange.InRange(cc.Range))
                                        {
                                            ContentControl tupleCC = cc;
                                            sectionAncestorTupleRange = tupleCC.Range;
                                            WordHelper.ResetParentObject(tupleCC, sectionControlRange); // for bindingSourceControlMappings.. loop
                                            break;
                                        }
                                    }
                                }
                            }

                            foreach (PRILATO.Common.XbrlMapping.Item bindingSourceItemMapping in bindingSourceControlMappings)
                            {
                                // A switch that lives inside the section itself is left alone,
                                // because it is removed together with the section.
                                if (bindingSourceItemMapping.Parent != sectionMapping)
                                {
                                    using (ContentControls bindingSourceControls = sectionWordDoc.SelectContentControlsByTag(bindingSourceItemMapping.Id))
                                    {
                                        foreach (ContentControl bindingSourceControl in bindingSourceControls)
                                        {
                                            // Copies of the switch in other tuple instances are
                                            // not touched.
                                            if (sectionAncestorTupleRange != null && (!bindingSourceControl.Range.InRange(sectionAncestorTupleRange)))
                                                continue;

                                            var ccType = bindingSourceControl.Type;
                                            // Only check boxes, drop-downs and combo boxes hold a
                                            // switch value; other control types that share the tag
                                            // are skipped.
                                            if (ccType != WdContentControlType.wdContentControlCheckBox &&
                                                ccType != WdContentControlType.wdContentControlDropdownList &&
                                                ccType != WdContentControlType.wdContentControlComboBox)
                                            {
                                                continue;
                                            }

                                            // With updateSwitcher false the switches keep their
                                            // values and only deletions happen.
                                            if (updateSwitcher)
                                                SetLinkFromCCSuitable(bindingSourceControl, false);
                                        }
                                    }

                                    // A switch that controls more than one section gives all of
                                    // its other targets as "brothers" of this section. A switch
                                    // with a single target adds nothing here.
                                    if (bindingSourceItemMapping.LinkTo.Count > 1)
                                    {
                                        foreach (var bindingSourceItemLinkTo in bindingSourceItemMapping.LinkTo)
                                        {
                                            if (bindingSourceItemLinkTo != sectionId)
                                            {
                                                using (ContentControls bindingTargetControls = sectionWordDoc.SelectContentControlsByTag(bindingSourceItemLinkTo))
                                                {
                                                    foreach (ContentControl bindingTargetControl in bindingTargetControls)
                                                    {
                                                        if (sectionAncestorTupleRange != null && (!bindingTargetControl.Range.InRange(sectionAncestorTupleRange)))
                                                            continue;

                                                        // Each brother is passed to
                                                        // WordHelper.ResetParentObject with the section
                                                        // range before it is collected.
                                                        WordHelper.ResetParentObject(bindingTargetControl, sectionControlRange); // for binding control content control's updating switcher value and flattening

                                                        // Brothers are only collected here; they are deleted
                                                        // after the section itself.
                                                        linkedControls.Add(bindingTargetControl);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // 先更改绑定绑定控件的状态，再把自己删掉
                        WordHelper.DeleteContentControl(sectionControl);
                        // Brothers are deleted only when delBindingBrothers is true; otherwise
                        // they stay, even though their switches may already read False.
                        if (delBindingBrothers)
                        {
                            foreach (ContentControl brother in linkedControls)
                            {
                                WordHelper.DeleteContentControl(brother);
                            }
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecoverSectionOrTuple(string mappingId, Range recoverRange, bool updateSwitcher = true, bool delBindingBrothers = true)
        {
            // Restores a section, or a tuple, by mapping id at the given range. The section case
            // can also bring back every other section linked through the same switches, and it
            // sets those switches to True.
            using (var recoverRangeDoc = recoverRange.Document)
            {
                PRILATO.Common.XbrlMapping.Mapping mappingCtx = DocumentInfo.Get(recoverRangeDoc).Mapping;
                // An id that is neither a Section nor a Tuple, or is unknown, makes both type
                // checks below fail, so nothing happens.
                PRILATO.Common.XbrlMapping.MappingElementBase m = mappingCtx.GetMappingById(mappingId);

                List<string> toBeRecoveredMappingIds = new List<string>();

                PRILATO.Common.XbrlMapping.Section s = m as PRILATO.Common.XbrlMapping.Section;
                if (s != null)
                {
                    ContentControl ancestorTupleCC = null;
                    Range ancestorTupleCCRange = null;

                    PRILATO.Common.XbrlMapping.Tuple m2 = s.TryGetAncestorTuple();
                    if (m2 != null)
                    {
                        using (ContentControls csTupleContentControls = recoverRangeDoc.SelectContentControlsByTag(m2.Id))
                        {
                            foreach (ContentControl cc in csTupleContentControls)
                            {
                                // The tuple copy that contains the recover range sets the scope
                                // for the presence checks and switch updates.
                                if (recoverRange.InRange(cc.Range))
                                {
                                    ancestorTupleCC = cc;
                                    ancestorTupleCCRange = ancestorTupleCC.Range;
                                    WordHelper.ResetParentObject(ancestorTupleCC, recoverRange); // for sectionOrTupleRecoverRange
                                    break;
                                }
                            }
                        }
                    }

                    // Non-deletable sections, and deletable ones that no switch links to, restore
                    // only themselves.
                    if (s.Deletable)
                    {
                        List<PRILATO.Common.XbrlMapping.Item> bindingSourceMappings = mappingCtx.GetMappingsByLinkTo(mappingId);
                        if (bindingSourceMappings != null && bindingSourceMappings.Count > 0)
                        {
                            foreach (PRILATO.Common.XbrlMapping.Item bindingSourceMapping in bindingSourceMappings)
                            {
                                // As in DelSection, switches inside the section itself are
                                // skipped.
                                if (bindingSourceMapping.Parent != s)
                                {
                                    using (ContentControls bindingSourceControls = recoverRangeDoc.SelectContentControlsByTag(bindingSourceMapping.Id))
                                    {
                                        foreach (ContentControl bindingSourceControl in bindingSourceControls)
                                        {
                                            // 被疏通兄弟在tuple内部的，作为bindingSource，其所关联的bindingTarget不能在tuple外在；
                                            // 即bindingSource有一个从属父tuple，其关联的bindingTarget必须被包含在父tuple内部
                                            if (ancestorTupleCC != null && (!bindingSourceControl.Range.InRange(ancestorTupleCCRange)))
                                                continue;

                                            var ccType = bindingSourceControl.Type;
                                            if (ccType != WdContentControlType.wdContentControlCheckBox &&
                                                ccType != WdContentControlType.wdContentControlDropdownList &&
                                                ccType != WdContentControlType.wdContentControlComboBox)
                                            {
                                                continue;
                                            }

                                            // Switches are set to True before any block is
                                            // inserted, so they read True even when an insert
                                            // later throws.
                                            if (updateSwitcher)
                                                SetLinkFromCCSuitable(bindingSourceControl, true);
                                        }
                                    }

                                    if (bindingSourceMapping.LinkTo.Count > 0)
                                    {
                                        foreach (string bindingTargetMappingId in bindingSourceMapping.LinkTo)
                                        {
                                            // Every target of each switch is queued, including
                                            // mappingId itself. A target shared by two switches is
                                            // queued twice, and the presence check below keeps the
                                            // second copy from being inserted.
                                            toBeRecoveredMappingIds.Add(bindingTargetMappingId);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            toBeRecoveredMappingIds.Add(mappingId);
                        }
                    }
                    else
                    {
                        toBeRecoveredMappingIds.Add(mappingId);
                    }

                    foreach (string toBeRecoveredId in toBeRecoveredMappingIds)
                    {
                        bool sectionOccurrenceAlreadyExists = false;
                        using (ContentControls csContentControlsWithSameTag = recoverRangeDoc.SelectContentControlsByTag(toBeRecoveredId))
                        {
                            // Presence is checked in the tuple instance when there is one, and in
                            // the whole document otherwise.
                            if (ancestorTupleCCRange != null)
                            {
                                if (csContentControlsWithSameTag.Any(c => c.Range.InRange(ancestorTupleCCRange)))
                                {
                                    sectionOccurrenceAlreadyExists = true;
                                }
                            }
                            else if (csContentControlsWithSameTag.Any())
                            {
                                sectionOccurrenceAlreadyExists = true;
                            }
                        }

                        if (!sectionOccurrenceAlreadyExists)
                        {
                            // Each insert returns the new content, and that content becomes the
                            // base for the next one. Later sections are therefore placed after
                            // earlier ones in queue order.
                            recoverRange = Recover(toBeRecoveredId, recoverRange);

                            // This compares by value against the last queued id. When the last id
                            // also appears earlier in the queue, the point is not moved after that
                            // earlier occurrence.
                            if (toBeRecoveredId != toBeRecoveredMappingIds.Last())
                            {
                                // The next point is the start of the paragraph after the last
                                // paragraph of what was just inserted.
                                int next = recoverRange.Paragraphs[recoverRange.Paragraphs.Count].Next().Range.Start;

                                recoverRange.SetRange(next, next);
                            }
                        }
                    }
                }
                else // t is a Tuple
                {
                    PRILATO.Common.XbrlMapping.Tuple t = m as PRILATO.Common.XbrlMapping.Tuple;
                    if (t != null)
                    {
                        // A tuple is inserted as one block, with no presence check and no switch
                        // updates.
                        Recover(t.Id, recoverRange);
                    }
                }
            }
        }

        /// <summary>
        /// 插入映射对应的构建基块。
        /// </summary>
        /// <param name="secId"></param>
        /// <param name="recoverTo"></param>
        /// <returns>疏解出来的内容</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Range Recover(string secId, Range recoverTo)
        {
            // Inserts the named building block at recoverTo and returns the inserted content,
            // which RecoverSectionOrTuple uses to place the next section.
            try
            {
                BuildingBlock bb = GetBuildingBlockByMappingId(recoverTo.Document, secId);

                if (bb != null)
                {
                    using (new TurnOffContentControlAddFobidden())
                    {
                        // The inserted range is registered with CheckBoxHandler.AddMap before it
                        // is returned.
                        Range recoveredRange = bb.Insert(recoverTo, true);
                        CheckBoxHandler.AddMap(recoveredRange);
                        return recoveredRange;
                    }
                }
                else
                {
                    LogHelper.LogErrMsg("no building block for mapping id {0}", secId);
                    // A missing block is logged and then thrown as a plain Exception, unlike
                    // RecoverSection, which skips missing blocks without an error.
                    throw new Exception("Building block not found error.");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the one just thrown, is logged here and then thrown
                // again to the caller.
                LogHelper.LogErrMsg(e);
                throw e;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelSection(PRILATO.Common.XbrlMapping.Item sourceItemMapping, NetOffice.WordApi.ContentControl sourceControl, PRILATO.Common.XbrlMapping.Mapping mapping, out bool docChanged)
        {
            // docChanged is set to false and never changed here, even when controls are deleted.
            docChanged = false;

            // TryGetLinkedCCs finds, through the mapping, the controls linked to this switch. Each
            // of them is deleted, and no switch value is written.
            List<ContentControl> targetControls = sourceControl.TryGetLinkedCCs(mapping);

            foreach (ContentControl tc in targetControls)
            {
                WordHelper.DeleteContentControl(tc);
            }
        }

        #region IRequest

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustRange(Range range)
        {
            // Moves a range past a table that starts inside it and runs past its end. With no such
            // table, the range is left unchanged.
            using (Tables tablesInRange = range.Tables)
            {
                if (tablesInRange.Any())
                {
                    foreach (Table table in tablesInRange)
                    {
                        #region 避免只删掉开头部分，或者章节开头有个表格的情况

                        // Example: range 100–150 and table 120–200 match, because 120 >= 100 and
                        // 200 > 150. The range ends up as the collapsed point 200. A table that
                        // ends inside the range does not match.
                        if (table.Range.Start >= range.Start && table.Range.End > range.End)
                        {
                            range.End = table.Range.End;
                            range.SetRange(table.Range.End, table.Range.End);

                            // Only the first matching table is used.
                            return;
                        }

                        #endregion
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteSection(ContentControl sectionControl)
        {
            // Deletes the section control alone, with no switch updates and no brother deletion,
            // under the same record name as the Section-based DelSection.
            using (new CustomRecord("DelSectionByMenu"))
            {
                WordHelper.DeleteContentControl(sectionControl);
            }
        }

        #endregion
    }
}
