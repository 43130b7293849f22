/*
 * Replaces bookmarked placeholders and switchable sections of a Word document with building blocks
 * from the add-in's template. It also merges the document maps and mappings of external parts into
 * those of the main document. Each external bookmark lists cases keyed by a "FinacialStatement"
 * condition, and the first case equal to the document's selected statement names the part to use.
 * Switch edits the document and then reloads its mapping and document map, while MergeDocumentMap
 * and MergeMapping only rewrite in-memory structures. SwitchableSectionHelper replaces one content
 * control with a building block and then sets linked checkbox or list controls to match the chosen
 * option.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using static PRILATO.Common.XbrlMapping.ExtDocParts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    class ExtDocPartHelper
    {
        #region SwitchExternalPart

        /// <summary>
        /// Needs a selected statement and a mapping that declares external bookmarks; without them
        /// it logs an error and leaves the document unchanged. Every document bookmark whose name
        /// appears in the list is emptied first, so a bookmark with no matching case, or whose part
        /// can't be found, is left empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Switch(NetOffice.WordApi.Document wordDoc)
        {
            DocumentInfo xbrlDoc = DocumentInfo.Get(wordDoc);
            string fs = xbrlDoc.XbrlInfo.FinacialStatement;
            if (string.IsNullOrEmpty(fs))
            {
                Logger.LogHelper.LogErrMsg("当前xbrl模板尚未选择财报，转换外部块失败。");
                return;
            }

            Mapping mappingBean = DocumentInfo.Get(wordDoc).Mapping;

            if (mappingBean == null || mappingBean.ExtDocParts == null || mappingBean.ExtDocParts.BookmarkList == null)
            {
                Logger.LogHelper.LogErrMsg("当前xbrl模板未实现可转换块，转换外部块失败。");
                return;
            }

            // The four scopes wrap all edits and are disposed in reverse order when the block
            // exits, even on an exception; the two reloads run after every bookmark is handled but
            // still inside them.
            using (new TurnOffContentControlAddFobidden())
            using (new WordAppLockScreen())
            using (new TurnoffTrackVersion(wordDoc))
            using (new CustomRecord("替换外部章节"))
            {
                ReportConfig config = xbrlDoc.Config;
                config.GetExtDir();
                using (NetOffice.WordApi.Bookmarks ncb2 = wordDoc.Bookmarks)
                {
                    // A snapshot list is walked because inserting building blocks can change the
                    // live bookmarks collection.
                    foreach (NetOffice.WordApi.Bookmark bm in ncb2.ToList())
                    {
                        XBookmark extBookMark = mappingBean.ExtDocParts.BookmarkList.FirstOrDefault(b => b.Name == bm.Name);

                        if (extBookMark == null)
                        {
                            continue;
                        }

                        ClearBookmarkRange(bm);

                        // Only the first case whose condition equals the selected statement is
                        // acted on: every branch below ends in break, whether the insert succeeds,
                        // throws or finds no block.
                        foreach (Case c in extBookMark.CaseList)
                        {
                            if (c.ConditionList.TryGetValue("FinacialStatement", out string condition) &&
                                condition == fs)
                            {
                                // The template is looked up in a Template folder beside the
                                // add-in's DLL, under the file name from the report config.
                                string wordTemplateFullPath = Path.Combine(DllPathHelper.GetDllLocation(), "Template", config.WordTemplateFileName);
                                var bb = WordHelper.GetBuildingBlock(wordDoc, c.PartName, wordTemplateFullPath);
                                if (bb != null)
                                {

                                    // The range is captured before the bookmark is widened by one
                                    // character, so content inserted at that range falls inside
                                    // the bookmark; the extra character is trimmed off after a
                                    // successful insert.
                                    var range = bm.Range;
                                    bm.End += 1;
                                    try
                                    {
                                        bb.Insert(range);
                                        bm.End -= 1;
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogHelper.LogErrMsg(e);
                                        break;
                                    }
                                }
                                else
                                {
                                    Logger.LogHelper.LogErrMsg($"未发现引用的外部文件:{c.PartName},转换章节失败。");
                                    break;
                                }
                            }
                        }
                    }
                }
                xbrlDoc.ReloadXbrlMapping();
                xbrlDoc.ReloadStandardDocumentMap();
            }


            // Runs after the scopes above have been disposed.
            ConsistenceHelper.ReloadMultiMappingInfo(wordDoc);
        }

        /// <summary>
        /// An already empty bookmark is left alone. Otherwise the range is captured, the bookmark
        /// is collapsed to its start and only then is the captured range deleted, so an empty
        /// bookmark stays at that position for the later insertion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearBookmarkRange(NetOffice.WordApi.Bookmark bookmark)
        {
            if (bookmark.Start == bookmark.End)
            {
                return;
            }
            using (var range = bookmark.Range)
            {
                bookmark.End = bookmark.Start;
                range.DeleteRange();
            }
        }

        /// <summary>
        /// Uses the same widen-by-one-character step as Switch around Range.InsertFile and times
        /// the call; it returns false after logging any exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InsertFile(NetOffice.WordApi.Bookmark bookmark, string fileName)
        {
            bool result = true;
            var range = bookmark.Range;
            bookmark.End += 1;
            try
            {
                using (new ProcessTimer(typeof(Logger.LogHelper), "InsertFile", 0))
                {
                    range.InsertFile(fileName);
                }

                bookmark.End -= 1;
            }
            catch (Exception e)
            {
                Logger.LogHelper.LogErrMsg(e);
                result = false;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// 将外部子文档的文档地图合并到主文档的文档地图中
        /// </summary>
        /// <param name="mainDocMap"></param>
        /// <param name="mainDocMapping"></param>
        /// <param name="reportConfig"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeDocumentMap(DocumentMapInfo mainDocMap, Mapping mainDocMapping, ReportConfig reportConfig, XbrlInfo xbrlInfo)
        {
            // Returns without change when no external bookmarks are declared, no statement is
            // selected or reportConfig is null. For each external bookmark found anywhere in the
            // header tree, the first matching case that has a document map keyed by its PartName
            // replaces that header. A matching case without such a map falls through to the next
            // case, and an exception in one case is logged before the loop continues.
            if (mainDocMapping.ExtDocParts == null ||
                        mainDocMapping.ExtDocParts.BookmarkList == null
                        ||
                        mainDocMapping.ExtDocParts.BookmarkList.Count == 0)
            {
                return;
            }

            if (xbrlInfo == null || string.IsNullOrEmpty(xbrlInfo.FinacialStatement))
            {
                return;
            }
            var fs = xbrlInfo.FinacialStatement;

            if (reportConfig == null)
            {
                return;
            }

            foreach (XBookmark extBookMark in mainDocMapping.ExtDocParts.BookmarkList)
            {
                var header = GetBookmark(extBookMark.Name, mainDocMap.Headers);
                if (header == null)
                {
                    continue;
                }

                foreach (Case c in extBookMark.CaseList)
                {
                    if (c.ConditionList.TryGetValue("FinacialStatement", out string condition) &&
                        condition == fs)
                    {
                        try
                        {

                            var extMap = mainDocMap.ExtPartDocumentMaps.FirstOrDefault(m => m.Key == c.PartName);
                            if (extMap != null)
                            {
                                Replace(mainDocMap, header, extMap);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogHelper.LogErrMsg(e);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// All headers in a collection are checked before any SubHeaders, and then each header's
        /// SubHeaders are searched recursively in order. For example, with top-level [A (child B),
        /// B], the top-level B is returned, not A's child. A null collection, such as a header with
        /// no SubHeaders list, yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DocumentHeader GetBookmark(string bookmarkName, IEnumerable<DocumentHeader> collection)
        {
            if (collection == null)
            {
                return null;
            }

            DocumentHeader result = collection.FirstOrDefault(h => h.BookmarkName == bookmarkName);
            if (result != null)
            {
                return result;
            }

            foreach (DocumentHeader h in collection)
            {
                result = GetBookmark(bookmarkName, h.SubHeaders);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Splices the part's top-level headers into the list that holds the header, at its
        /// position, and removes the header. For example, [X, H, Y] with part headers [S1, S2]
        /// becomes [X, S1, S2, Y]. The inserted headers take the replaced header's Parent, which is
        /// null at top level. They are the same objects held in the part's map, so the Parent
        /// change is visible there too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Replace(DocumentMapInfo mainDocMap, DocumentHeader bookmark, DocumentMapInfo subDocMap)
        {
            var hostingCollection = GetHostingCollection(bookmark, mainDocMap);
            int index = hostingCollection.IndexOf(bookmark);
            hostingCollection.InsertRange(index, subDocMap.Headers);
            hostingCollection.Remove(bookmark);
            foreach (var item in subDocMap.Headers)
            {
                item.Parent = bookmark.Parent;
            }
        }

        /// <summary>
        /// Top-level headers have no Parent and live in the map's Headers list; nested ones live in
        /// their parent's SubHeaders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DocumentHeader> GetHostingCollection(DocumentHeader header, DocumentMapInfo docMap)
        {
            if (header.Parent != null)
            {
                return header.Parent.SubHeaders;
            }
            else
            {
                return docMap.Headers;
            }
        }

        /// <summary>
        /// Uses the same guards and case selection as MergeDocumentMap but does no header lookup.
        /// For each external bookmark, the hierarchical mappings of the first matching case's part
        /// are appended to the main mapping. Nothing checks for entries already present, so a
        /// second call appends them again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeMapping(Mapping mainDocMapping, ReportConfig reportConfig, XbrlInfo xbrlInfo)
        {
            if (mainDocMapping.ExtDocParts == null ||
                mainDocMapping.ExtDocParts.BookmarkList == null
                ||
                mainDocMapping.ExtDocParts.BookmarkList.Count == 0)
            {
                return;
            }

            if (xbrlInfo == null || string.IsNullOrEmpty(xbrlInfo.FinacialStatement))
            {
                return;
            }
            var fs = xbrlInfo.FinacialStatement;

            if (reportConfig == null)
            {
                return;
            }

            foreach (XBookmark extBookMark in mainDocMapping.ExtDocParts.BookmarkList)
            {
                foreach (Case c in extBookMark.CaseList)
                {
                    if (c.ConditionList.TryGetValue("FinacialStatement", out string condition) &&
                        condition == fs)
                    {
                        try
                        {
                            var extMapping = mainDocMapping.ExtPartMappings.FirstOrDefault(m => m.Key == c.PartName);
                            if (extMapping != null)
                            {
                                mainDocMapping.HierarchicalMappings.AddRange(extMapping.HierarchicalMappings);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogHelper.LogErrMsg(e);
                        }
                    }
                }
            }

        }
    }

    class SwitchableSectionHelper
    {
        /// <summary>
        /// Throws after logging if no building block matches switchTo's Id, before the document is
        /// touched. Otherwise the control is deleted and the block is inserted into the range it
        /// covered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Switch(NetOffice.WordApi.ContentControl currentControl, MappingElementBase switchTo, bool updateSwitcher = true)
        {
            using (new TurnOffContentControlAddFobidden())
            using (var currentRange = currentControl.Range)
            {
                var mappingId = switchTo.Id;
                var bb = GetBuildingBlockByMappingId(currentRange.Document, mappingId);
                if (bb == null)
                {
                    Logger.LogHelper.LogErrMsg("转换替换章节：模板{0}中未找到相应的子块", mappingId);
                    throw new Exception("转换替换章节：当前模板中未找到相应的子块。");
                }

                using (new CustomRecord("替换章节"))
                {
                    WordHelper.DeleteContentControl(currentControl);
                    bb.Insert(currentRange);

                }
                // With updateSwitcher set, controls whose mappings link to switchTo are updated to
                // reflect the choice; if no mappings link to it, the method returns here.
                if (updateSwitcher)
                {
                    using (var wordDoc = WordHelper.DuplicateDocProxy(currentRange.Document))
                    {
                        var switcherMappings = DocumentInfo.Get(wordDoc).Mapping.GetMappingsByLinkTo(switchTo.Id);

                        if (switcherMappings == null)
                            return;

                        // When switchTo sits inside a tuple, the tuple control whose range
                        // contains the replaced range is found, and the updates below are limited
                        // to controls within that tuple instance.
                        var ancestorTuple = switchTo.TryGetAncestorTuple();
                        NetOffice.WordApi.Range tupleRange = null;
                        if (ancestorTuple != null)
                        {
                            using (var ccs = wordDoc.SelectContentControlsByTag(ancestorTuple.Id))
                            {
                                foreach (var cc in ccs)
                                {
                                    if (currentRange.InRange(cc.Range))
                                    {
                                        tupleRange = cc.Range;
                                        cc.ResetParentObject(currentRange);
                                        break;
                                    }
                                }
                            }
                        }

                        foreach (var item in switcherMappings)
                        {

                            // A switcher with exactly two links is treated as a yes/no choice:
                            // switchTo as the first option gives true, as the second gives false,
                            // and otherwise the value is null. Mappings whose parent is switchTo
                            // itself are skipped.
                            if (item.Parent != switchTo && item.LinkTo.Count == 2)
                            {
                                var option1 = item.LinkTo[0];
                                var option2 = item.LinkTo[1];

                                bool? newValue = null;
                                if (switchTo.Id == option1)
                                {
                                    newValue = true;
                                }
                                else if (switchTo.Id == option2)
                                {
                                    newValue = false;
                                }

                                using (var ccs = wordDoc.SelectContentControlsByTag(item.Id))
                                {
                                    foreach (var cc in ccs)
                                    {
                                        if (tupleRange != null && !cc.Range.InRange(tupleRange))
                                        {
                                            continue;
                                        }
                                        if (cc.Type == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlCheckBox ||
                                            cc.Type == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlDropdownList ||
                                            cc.Type == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlComboBox)
                                        {
                                            // The value is written as text: "True", "False", or an
                                            // empty string when newValue is null. Only checkbox,
                                            // dropdown and combo box controls are set.
                                            cc.SetContentControlValue(newValue.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

           
        }

        /// <summary>
        /// Every "XBRL." is removed from the mapping id, and an id containing "ExtDocPart." keeps
        /// only its last dot-separated segment. For example, "XBRL.ExtDocPart.Notes" gives "Notes",
        /// while "XBRL.Sec.A" gives "Sec.A". The block is then looked up using the template in the
        /// add-in's Template folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NetOffice.WordApi.BuildingBlock GetBuildingBlockByMappingId(NetOffice.WordApi.Document wordDoc, string mappingId)
        {
            var bbName = mappingId.Replace("XBRL.", "");
            if (bbName.Contains("ExtDocPart."))
            {
                bbName = bbName.Split('.').Last();
            }

            var config = DocumentInfo.Get(wordDoc).Config;
            string wordTemplateFullPath = Path.Combine(DllPathHelper.GetDllLocation(), "Template", config.WordTemplateFileName);
            var bb = WordHelper.GetBuildingBlock(wordDoc, bbName, wordTemplateFullPath);
            return bb;
        }
    }

}
