/*
 * Builds a nested outline of a Word document for a mapping. Paragraphs found by outline level,
 * content controls whose tags equal mapping element ids, and chosen bookmarks are first collected
 * as flat HeaderBase items. They are then sorted by start position and nested into
 * HierarchicalHeaderInfo trees by level. Headings that fall inside a section's range are folded
 * into that section, lending it their level and list numbering, and sections whose mapping has
 * children are searched again for nested sections while the tree is built. When a standard
 * DocumentMapInfo is given, mapping elements with no content control in the document are added
 * back as Deleted placeholders, placed by their sibling order in that standard map.
 */
using Logger = PRILATO.Common.Utils.Logger;
namespace PRILATO.Common.WordAddin
{
    using PRILATO.Common.WordAddin.Properties;
    using PRILATO.Common.XbrlMapping;
    using PRILATO.Common.Utils;
    using NetOffice.WordApi;
    // Word's System object must not hide the System namespace in the names written out in full below.
    using System = global::System;
    using NetOffice.WordApi.Enums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Section = PRILATO.Common.XbrlMapping.Section;
    using Tuple = PRILATO.Common.XbrlMapping.Tuple;

    /// <summary>
    /// Static helpers plus nested result types; every entry point ends in the private
    /// GetHierarchicalHeaders, which relies on MergeAndSort to fold and order its input first.
    /// </summary>
    internal class DocumentMap
    {
        /// <summary>
        /// Collects headings of levels 1 to maxLevel, sections for the top-level hierarchical
        /// mappings at level maxLevel + 1, and optionally bookmarks, then nests them. With the
        /// default maxLevel of 3, sections start at level 4, so a section nests under the nearest
        /// preceding heading unless MergeAndSort lowers its level to that of a heading inside it.
        /// bookmarkNames and standardMap may be null; the placeholder merge runs only when
        /// standardMap is given.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static List<HierarchicalHeaderInfo> GetHierarchicalHeadersAndSections(Document wordDoc, Mapping mapping, List<string> bookmarkNames = null, DocumentMapInfo standardMap = null, int maxLevel = 3)
        {
            List<HeaderInfo> headers = new List<HeaderInfo>();
            for (int i = 1; i <= maxLevel; i++)
            {
                // Each level is a separate Find pass, so this list is grouped by level rather than
                // by position; MergeAndSort reorders it later.
                headers.AddRange(GetCertainLevelHeaders(wordDoc, i));
            }
            List<SectionInfo> sections = GetSections(wordDoc, mapping.HierarchicalMappings, maxLevel + 1);
            List<HeaderBase> allHeadersAndSections = new List<HeaderBase>();
            allHeadersAndSections.AddRange(headers);
            allHeadersAndSections.AddRange(sections);

            // add bookmarks
            if (bookmarkNames != null)
            {
                var bookmarksInfo = GetBookmarks(wordDoc, bookmarkNames);
                allHeadersAndSections.AddRange(bookmarksInfo);
            }

            // Nesting happens before the placeholder merge, because the merge looks up existing
            // sections in the finished tree and inserts into its child lists.
            var hierarchicalHeaders = GetHierarchicalHeaders(allHeadersAndSections, wordDoc);

            if (standardMap != null)
            {
                // merge headers and sections not founded
                MergeDeletedSections(hierarchicalHeaders, mapping.HierarchicalMappings, standardMap);
                // Runs after the mapping-wide merge, so tuples added there as Deleted are skipped
                // here and only tuples present in the document receive missing child sections.
                MergeDeletedSectionsInTuple(hierarchicalHeaders, mapping, standardMap);
            }

            return hierarchicalHeaders;
        }


        /// <summary>
        /// Returns headings of levels 1 to maxLevel. Without sort the result is grouped by level
        /// (all level 1 first, then level 2, and so on); with sort it is in document order, with
        /// headings outside the main story first because their sort key is 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static List<HeaderInfo> GetHeaders(Document wordDoc, int maxLevel = 3, bool sort = false)
        {
            var headers = new List<HeaderInfo>();
            for (int i = 1; i <= maxLevel; i++)
            {
                headers.AddRange(GetCertainLevelHeaders(wordDoc, i));
            }
            if (sort)
            {
                headers = headers.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();
            }

            return headers;
        }

        /// <summary>
        /// Heading-only tree with no sections or bookmarks; the unsorted GetHeaders result is
        /// enough because MergeAndSort sorts it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static List<HierarchicalHeaderInfo> GetHierarchicalHeaders(Document wordDoc, int maxLevel = 3)
        {
            var flattedHeaders = GetHeaders(wordDoc, maxLevel);
            var allHeadersAndSections = new List<HeaderBase>();
            allHeadersAndSections.AddRange(flattedHeaders);
            
            return GetHierarchicalHeaders(allHeadersAndSections, wordDoc);
        }

        /// <summary>
        /// Walks the whole document content with Word's Find, stopping at the end instead of
        /// wrapping, and turns each matched paragraph into a HeaderInfo whose Range is its own
        /// duplicate. Paragraphs whose text is empty once whitespace is stripped are dropped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<HeaderInfo> GetCertainLevelHeaders(Document wordDoc, int level)
        {
            // Each successful Execute moves this range onto the match, which is how the while loop
            // advances through the document.
            Range range = wordDoc.Content;
            List<HeaderInfo> headers = new List<HeaderInfo>();
            Find find = range.Find;
            find.ClearFormatting();
            // An empty text with Format on finds paragraphs by their outline level alone.
            find.Text = "";
            find.ParagraphFormat.OutlineLevel = (WdOutlineLevel)level;
            find.Wrap = WdFindWrap.wdFindStop;
            find.Forward = true;
            find.Format = true;
            string strtiandinggmsg = @"went to find headers of level.in part GetCertainLevelHeaders";
            using (new ProcessTimer(typeof(Logger.LogHelper), strtiandinggmsg))
            {
                while (find.Execute())
                {
                    Range tempRange = range.Paragraphs[1].Range.Duplicate;//有个坑，上面代码run过之后， range本身的范围会随着find的范围变化，所以必须自己先做一次副本，否则转到range对象就有问题
                    WordHelper.ResetParentObject(tempRange, wordDoc);
                    // Level is read back from the matched range rather than taken from the level
                    // argument, and Text is the full paragraph text as Word returns it, including
                    // its trailing paragraph mark.
                    var h = new HeaderInfo
                    {
                        Range = tempRange,
                        Level = (int)range.ParagraphFormat.OutlineLevel,
                        RangeStart = tempRange.Start,
                        RangeEnd = tempRange.End,
                        Text = range.Paragraphs[1].Range.Text,
                        InMainStory = tempRange.StoryType == WdStoryType.wdMainTextStory
                    };

                    // \s+ also removes the trailing paragraph mark, so a paragraph holding only
                    // that mark and its numbering counts as empty.
                    if (string.IsNullOrEmpty(Regex.Replace(h.Text, @"\s+", "")))//如我们刚加入文档的标题, 里面设置过outlineLevel, 而且有编号列表,但是没有字符
                    {
                        tempRange.Dispose();//不释放，tempRange会引用body移动的范围，可能会出现问题
                    }
                    else
                    {
                    // Only non-blank headings are kept; their ranges are not disposed because the
                    // HeaderInfo goes on holding them.
                    headers.Add(h);
                }
            }
            }
            return headers;
        }

        /// <summary>
        /// Turns a flat list into a forest by level: each item takes as children every following
        /// item with a greater Level, up to the next item whose Level is equal or lower, and those
        /// children are nested by calling this method again. Sections whose mapping has children
        /// also get their nested sections, searched in the document at the section's level + 1.
        /// Example with levels 1, 2, 3, 1: the first item gets children [2, 3], which recurse into
        /// 2 with child [3], and the last 1 becomes a second root.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<HierarchicalHeaderInfo> GetHierarchicalHeaders(List<HeaderBase> flattedHeaders, Document wordDoc)
        {
            var headers = new List<HierarchicalHeaderInfo>();

            // Runs again on each recursive call, where the child list may now include inner
            // sections found by GetSections, so folding and sorting apply at every depth.
            flattedHeaders = MergeAndSort(flattedHeaders);

            // Recursive to get sub-headers in range
            for (int i = 0; i < flattedHeaders.Count;)
            {
                HeaderBase currentHeader = flattedHeaders[i];
                HierarchicalHeaderInfo newHeader = new HierarchicalHeaderInfo() { Header = currentHeader };
                // The last item has no followers, so only its nested sections can give it
                // children; that case is handled in the else branch.
                if (i != flattedHeaders.Count - 1)
                {
                    List<HeaderBase> subHeaders = new List<HeaderBase>();

                    // if there are headers in the range from current header, create as sub-headers
                    for (int j = i + 1; j < flattedHeaders.Count; j++)
                    {
                        HeaderBase anotherHeader = flattedHeaders[j];
                        // i marks where the outer loop resumes: on break it stays at the first
                        // item of equal or lower level, which becomes the next sibling; when the
                        // inner loop runs out, the i++ below leaves it at Count and ends the outer
                        // loop.
                        i = j;
                        if (anotherHeader.Level <= currentHeader.Level)
                        {
                            break;
                        }

                        subHeaders.Add(anotherHeader);
                        i++;
                    }

                    // The first GetSections call only looked up the top-level mappings, so a
                    // mapped section with children is searched again for those children here.
                    if (currentHeader is DocumentMap.SectionInfo section && (section).Mapping.Children != null)//如果一个section内嵌套了子节, 取子节
                    {
                        List<SectionInfo> innerSections = GetSections(wordDoc, section.Mapping.Children, section.Level + 1);
                        if (innerSections != null && innerSections.Count > 0)
                        {
                            //区分可删除tuple中的占位section和tuple重复出现两种情况, 删除占位section
                            if ((section.Type & SectionType.Tuple) > 0)
                            {
                                // SelectContentControlsByTag searches the whole document, so
                                // without this filter a tuple repeated several times would give
                                // every instance the child sections of all instances; keeping only
                                // those inside this instance's range ties children to their own
                                // copy.
                                innerSections = innerSections.Where(ss => ss.Range.InRange(section.Range)).ToList();
                            }
                            subHeaders.AddRange(innerSections);
                            // Inner sections were appended after the deeper items, so the combined
                            // list is sorted by position again before it is nested.
                            subHeaders = subHeaders.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();
                        }
                    }

                    if (subHeaders.Count > 0)
                    {
                        // SubHeaders stays null when there are no children; later code tests for
                        // null rather than for an empty list.
                        newHeader.SubHeaders = GetHierarchicalHeaders(subHeaders, wordDoc);
                    }
                }
                else// if current is the last one
                {
                    // Same nested-section lookup as above for the final item, which has no
                    // following items to combine with.
                    if (currentHeader is DocumentMap.SectionInfo && ((DocumentMap.SectionInfo)currentHeader).Mapping.Children != null)
                    {
                        var section = (DocumentMap.SectionInfo)currentHeader;
                        List<SectionInfo> innerSections = GetSections(wordDoc, section.Mapping.Children, section.Level + 1);
                        if (innerSections != null && innerSections.Count > 0)
                        {
                            //区分可删除tuple中的占位section和tuple重复出现两种情况, 删除占位section
                            if ((section.Type & SectionType.Tuple) > 0)
                            {
                                innerSections = innerSections.Where(ss => ss.Range.InRange(section.Range)).ToList();
                            }
                            innerSections = innerSections.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();
                            if (innerSections.Count > 0)
                            {
                                List<HeaderBase> innserSectionsList = new List<HeaderBase>(innerSections);
                                newHeader.SubHeaders = GetHierarchicalHeaders(innserSectionsList, wordDoc);
                            }
                        }
                    }
                    // The final item needs its own step because the inner loop that normally moves
                    // i did not run.
                    i++;
                }

                headers.Add(newHeader);
            }

            return headers;
        }

        /// <summary>
        /// Splits the input by runtime type and rebuilds it. A main-story heading lying within the
        /// range of a main-story section is dropped, and the first such section in input order
        /// takes the heading's level when that is lower and, if it has none yet, the heading's list
        /// numbering. Main-story headings outside every section are kept, headings outside the main
        /// story are not kept at all, and every section and bookmark is kept. Example: a level-2
        /// heading at 120–140 inside a level-4 section at 100–300 makes the section level 2 and
        /// removes the heading.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<HeaderBase> MergeAndSort(List<HeaderBase> allHeadersAndSections)
        {
            // These are lazy queries over the input; sectionInfos is enumerated after the loop has
            // changed section levels, and since it yields the same objects the added sections
            // carry the adjusted values.
            IEnumerable<HeaderInfo> headerInfos = allHeadersAndSections.Where(h => h is HeaderInfo).Select(h => h as HeaderInfo);
            IEnumerable<SectionInfo> sectionInfos = allHeadersAndSections.Where(h => h is SectionInfo).Select(h => h as SectionInfo);
            IEnumerable<BookmarkInfo> bookmarksInfo = allHeadersAndSections.Where(h => h is BookmarkInfo).Select(h => h as BookmarkInfo);

            List<HeaderBase> allFlattedHeadersAndSections = new List<HeaderBase>();

            //判断处于SectionInfo范围内的HeaderInfo应和section属于同一等级 比如开始前声明是属于小节
            //如果HeaderInfo不在sectionInfos范围内,也需要保留
            foreach (HeaderInfo h in headerInfos)
            {
                if (h.InMainStory)
                {
                // Containment uses the stored start and end positions with equal edges allowed;
                // when sections overlap, the first in input order wins.
                SectionInfo sectionInfo = sectionInfos.FirstOrDefault(s => s.InMainStory && s.RangeStart <= h.RangeStart && s.RangeEnd >= h.RangeEnd);//找到刚好处于section范围内的标题
                if (sectionInfo != null)
                {
                    // Keeps the lowest level among all headings inside the section, so a later,
                    // deeper heading never raises it back.
                    if (sectionInfo.Level > h.Level)
                    {
                        sectionInfo.Level = h.Level;//取小节或特殊段落编号级别 如开始声明处于小节里的标题等级
                    }

                    if (string.IsNullOrEmpty(sectionInfo.ListFormat))
                    {
                        // Reads the live Word list numbering of the heading paragraph;
                        // SectionInfo.FormatedTitle later puts it in front of the section title.
                        sectionInfo.ListFormat = h.Range.ListFormat.ListString;
                    }
                }
                else
                {
                        allFlattedHeadersAndSections.Add(h);//如果标题整个都位于Section外侧,那么保留
                    }
                }
            }

            allFlattedHeadersAndSections.AddRange(sectionInfos);
            allFlattedHeadersAndSections.AddRange(bookmarksInfo);
            // order by Start
            allFlattedHeadersAndSections = allFlattedHeadersAndSections.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();
            return allFlattedHeadersAndSections;
        }

        /// <summary>
        /// For each mapping element, finds every content control tagged with the element's id and
        /// makes a SectionInfo at the given level. Only Section elements and tuples of type Section
        /// are handled; any other element yields nothing. An id used by several controls yields one
        /// SectionInfo per control, for example one per repeated tuple instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<SectionInfo> GetSections(Document wordDoc, List<MappingElementBase> mappings, int level)
        {
            List<SectionInfo> infos = new List<SectionInfo>();

            foreach (var element in mappings)
            {
                string id = element.Id;
                Section section;
                if ((section = element as Section) != null)
                {
                    // The collection wrapper is disposed after the loop; each control's ID is
                    // copied when it is assigned to SectionInfo.ContentControl, before that
                    // disposal.
                    using (var contentControls = wordDoc.SelectContentControlsByTag(id))
                    {
                    foreach (ContentControl cc in contentControls)
                    {
                        WordHelper.ResetParentObject(cc, wordDoc);
                        Range range = cc.Range;
                        // The control's range is widened to whole paragraphs, from the start of
                        // its first paragraph to the end of its last, so a control covering part
                        // of a paragraph still spans all of it; RangeStart and RangeEnd keep these
                        // widened bounds.
                        int rngStart = range.Paragraphs[1].Range.Start, rngEnd = Enumerable.Last(range.Paragraphs).Range.End;
                        range.SetRange(rngStart, rngEnd);//需要剔除同节点下内嵌的子节点区域的内容，如果不区分主文本域和页眉页脚域，会影响页眉页脚域中的书签等内容

                        var info = new SectionInfo
                        {
                            Mapping = element,
                            Range = range,
                            RangeStart = rngStart,
                            RangeEnd = rngEnd,
                            Level = level,
                            ContentControl = cc,
                            InMainStory = range.StoryType == WdStoryType.wdMainTextStory
                        };

                        //设定标记
                        if (section.Deletable && section.Flexible)
                        {
                            // The same four-way mapping from Deletable and Flexible to flags is
                            // repeated in MergeDeletedSectionsInTuple and InsertDeletedSection, so
                            // a change here has to be matched there.
                            info.Type = SectionType.Flexible | SectionType.Deletable;
                        }
                        else if (section.Deletable)
                        {
                            info.Type = SectionType.Deletable;
                        }
                        else if (section.Flexible)
                        {
                            info.Type = SectionType.Flexible;
                        }
                        else
                        {
                            info.Type = SectionType.Normal;
                        }

                        infos.Add(info);
                    }
                    }
                    // A Section element is never also tested as a tuple.
                    continue;
                }

                Tuple tuple = element as Tuple;
                // The null-conditional lets non-tuple elements fall through with no result; only
                // tuples whose Type is Section are looked up.
                if (tuple?.Type == TupleType.Section)
                {
                    using (var contentControls = wordDoc.SelectContentControlsByTag(id))
                    {
                    foreach (ContentControl cc in contentControls)
                    {
                        WordHelper.ResetParentObject(cc, wordDoc);
                        Range range = cc.Range;
                        int rngStart = range.Paragraphs[1].Range.Start, rngEnd = Enumerable.Last(range.Paragraphs).Range.End;
                        range.SetRange(rngStart, rngEnd);//需要剔除同节点下内嵌的子节点区域的内容，如果不区分主文本域和页眉页脚域，会影响页眉页脚域中的书签等内容

                        var info = new SectionInfo
                        {
                            Mapping = element,
                            Range = range,
                            RangeStart = rngStart,
                            RangeEnd = rngEnd,
                            Level = level,
                            Type = SectionType.Tuple,
                            ContentControl = cc,
                            InMainStory = range.StoryType == WdStoryType.wdMainTextStory
                        };

                        // Tuples carry no Flexible flag here; Deletable is added on top of Tuple.
                        if (tuple.Deletable)
                        {
                            info.Type = SectionType.Deletable | SectionType.Tuple;
                        }

                        infos.Add(info);
                    }
                    }
                    continue;
                }
            }

            return infos;
        }

        /// <summary>
        /// Walks the mapping tree depth first and, for each Element or section-type tuple whose id
        /// matches no SectionInfo anywhere in the current tree, inserts a Deleted placeholder
        /// through InsertDeletedSection. The flattened list is taken once per call, so placeholders
        /// added during a call are not seen by that call's own checks, while recursive calls for
        /// children flatten again and do see them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void MergeDeletedSections(List<HierarchicalHeaderInfo> headers, List<MappingElementBase> mappings, DocumentMapInfo standardMap)
        {
            var sectionInfos = GetFlattedHeaders(headers).Where(h => h.Header is SectionInfo).ToList();

            foreach (var m in mappings)
            {
                if (m.ElementType == TaxonomyElementType.Element || (m as Tuple)?.Type == TupleType.Section)
                {
                    if (!sectionInfos.Any(s => ((SectionInfo)s.Header).Mapping.Id == m.Id))
                    {
                        InsertDeletedSection(headers, m, standardMap);
                    }
                }

                if (m.Children != null)
                {
                    // Children are checked even when their parent was present, so a missing nested
                    // element is still restored.
                    MergeDeletedSections(headers, m.Children, standardMap);
                }
            }
        }

        /// <summary>
        /// For every tuple section in the tree that is not Deleted, adds a Deleted placeholder for
        /// each child Section of the tuple mapping that no SectionInfo under that tuple instance
        /// matches by id. Matching is per instance, so with repeated tuples each copy is filled on
        /// its own. The placeholder's position among the tuple's SubHeaders follows the child's
        /// index among its siblings in the standard map, the same rule Insert uses.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void MergeDeletedSectionsInTuple(List<HierarchicalHeaderInfo> headers, Mapping mapping, DocumentMapInfo standardMap)
        {
            foreach (var h in headers)
            {
                if (h.Header is SectionInfo s)
                {
                    if ((s.Type & SectionType.Tuple) == SectionType.Tuple && !s.Deleted)//如果tuple表格没找到，则整个tuple都不会找到，不处理
                    {
                        var tuple = s.Mapping as Tuple;
                        if (tuple.Children != null)
                        {
                            // Searches the whole subtree under this instance, not only its direct
                            // children.
                            var innerHeaders = GetFlattedHeaders(h.SubHeaders).Where(d => d.Header is DocumentMap.SectionInfo).ToList();
                            foreach (var c in tuple.Children)
                            {
                                if (c is Section secMapping && !innerHeaders.Any(ce => ((SectionInfo)ce.Header).Mapping.Id == secMapping.Id))
                                {
                                    var ssinfo = new SectionInfo() { Mapping = secMapping, Deleted = true };
                                    if (secMapping.Deletable && secMapping.Flexible)
                                    {
                                        ssinfo.Type = SectionType.Flexible | SectionType.Deletable;
                                    }
                                    else if (secMapping.Deletable)
                                    {
                                        ssinfo.Type = SectionType.Deletable;
                                    }
                                    else if (secMapping.Flexible)
                                    {
                                        ssinfo.Type = SectionType.Flexible;
                                    }
                                    else
                                    {
                                        ssinfo.Type = SectionType.Normal;
                                    }
                                    var newHeader = new HierarchicalHeaderInfo() { Header = ssinfo };

                                    // A child absent from the standard map gets no placeholder.
                                    var sectionHeader = standardMap.GetByMappingId(secMapping.Id);
                                    if (sectionHeader != null)
                                    {
                                        var containedCollection = GetHostingCollection(sectionHeader, standardMap);
                                        int idx = containedCollection.IndexOf(sectionHeader);

                                        // A tuple with no found children has null SubHeaders, so a
                                        // list is created before inserting.
                                        if (h.SubHeaders == null)
                                        {
                                            h.SubHeaders = new List<HierarchicalHeaderInfo>();
                                        }

                                        if (idx == 0)
                                        {
                                            h.SubHeaders.Insert(0, newHeader);
                                        }
                                        else if (idx == containedCollection.Count - 1)
                                        {
                                            h.SubHeaders.Add(newHeader);
                                        }
                                        else
                                        {
                                            bool inserted = false;
                                            // Earlier siblings are tried nearest first and the
                                            // placeholder goes right after the first one present.
                                            // Example: standard siblings A, B, C, D with C missing
                                            // and B found at index 2 of SubHeaders, so C is
                                            // inserted at index 3.
                                            for (int i = idx - 1; i >= 0 && !inserted; i--)
                                            {
                                                var prev = containedCollection[i];
                                                var matchResult = TryGetMatched(h.SubHeaders, prev);
                                                if (matchResult != null)
                                                {
                                                    int curr = h.SubHeaders.IndexOf(matchResult) + 1;
                                                    h.SubHeaders.Insert(curr, newHeader);
                                                    inserted = true;
                                                }
                                            }

                                            // Only when no earlier sibling is present are later
                                            // siblings tried, nearest first, inserting at the
                                            // matched entry's index minus one, clamped to 0.
                                            for (int i = idx + 1; i < containedCollection.Count && !inserted; i++)
                                            {
                                                var prev = containedCollection[i];
                                                var matchResult = TryGetMatched(h.SubHeaders, prev);
                                                if (matchResult != null)
                                                {
                                                    int curr = h.SubHeaders.IndexOf(matchResult) - 1;
                                                    if (curr < 0)
                                                    {
                                                        curr = 0;
                                                    }
                                                    h.SubHeaders.Insert(curr, newHeader);
                                                    inserted = true;
                                                }
                                            }

                                            // With no sibling present at all, the placeholder is
                                            // appended.
                                            if (!inserted)
                                            {
                                                h.SubHeaders.Add(newHeader);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Recursion also visits placeholders just inserted; they are Deleted and have no
                // SubHeaders, so nothing more happens for them.
                if (h.SubHeaders != null)
                {
                    MergeDeletedSectionsInTuple(h.SubHeaders, mapping, standardMap);
                }
            }
        }

        /// <summary>
        /// Creates a Deleted SectionInfo for a mapping element that has a header in the standard
        /// map and places it under the same ancestors as in that map. Ancestors already present are
        /// found by TryGetMatched; missing ones are created as Deleted HeaderInfo entries titled
        /// from the standard map. Elements not in the standard map are skipped without any result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InsertDeletedSection(List<HierarchicalHeaderInfo> headers, MappingElementBase mappingEle, DocumentMapInfo standardMap)
        {
            var sectionHeader = standardMap.GetByMappingId(mappingEle.Id);
            if (sectionHeader != null)
            {
                // The placeholder has no Range or ContentControl; its positions and Level keep
                // their default of 0.
                var ssinfo = new SectionInfo() { Mapping = mappingEle, Deleted = true };
                if (mappingEle is Section)
                {
                    var section = (Section)mappingEle;
                    if (section.Deletable && section.Flexible)
                    {
                        ssinfo.Type = SectionType.Flexible | SectionType.Deletable;
                    }
                    else if (section.Deletable)
                    {
                        ssinfo.Type = SectionType.Deletable;
                    }
                    else if (section.Flexible)
                    {
                        ssinfo.Type = SectionType.Flexible;
                    }
                    else
                    {
                        ssinfo.Type = SectionType.Normal;
                    }
                }
                else if (mappingEle is Tuple)
                {
                    var tuple = (Tuple)mappingEle;
                    if (tuple.Deletable)
                    {
                        ssinfo.Type = SectionType.Deletable | SectionType.Tuple;
                    }
                    else
                    {
                        ssinfo.Type = SectionType.Tuple;
                    }
                }

                var newHeader = new HierarchicalHeaderInfo() { Header = ssinfo };

                // Find parent chain
                var parents = new List<DocumentHeader>();
                var parent = sectionHeader;
                // parents ends ordered from the top-level ancestor down to the direct parent,
                // because each one is inserted at the front.
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    parents.Insert(0, parent);
                }

                // parent is document
                if (parent == sectionHeader)
                {
                    // A top-level entry goes straight into the root list at its standard-map
                    // position.
                    Insert(sectionHeader, standardMap, headers, newHeader);
                    return;
                }

                // Make sure sub nodes exists
                var collection = headers;
                // Descends one ancestor at a time, so collection ends as the child list of the
                // direct parent.
                foreach (var p in parents)
                {
                    var matchResult = TryGetMatched(collection, p);
                    if (matchResult == null)
                    {
                        // A created ancestor is a HeaderInfo whose Text is the standard-map title,
                        // so later title lookups, which compare TextWithoutNumber with that title,
                        // can find it again for the next missing section under the same ancestor.
                        var newP = new HierarchicalHeaderInfo() { Header = new HeaderInfo() { Deleted = true, Text = p.Title, InMainStory = true }, SubHeaders = new List<HierarchicalHeaderInfo>() };
                        Insert(p, standardMap, collection, newP);
                        collection = newP.SubHeaders;
                    }
                    else
                    {
                        // An existing ancestor with no children gets an empty list so the
                        // placeholder can be added to it.
                        if (matchResult.SubHeaders == null)
                        {
                            matchResult.SubHeaders = new List<HierarchicalHeaderInfo>();
                        }

                        collection = matchResult.SubHeaders;
                    }
                }

                Insert(sectionHeader, standardMap, collection, newHeader);
            }
        }

        /// <summary>
        /// Places newHeader in targetCollection by the position of header among its siblings in the
        /// standard map: the first sibling goes to the front and the last to the end; otherwise it
        /// goes after the nearest earlier sibling present in targetCollection, else near the
        /// nearest later one, else at the end. Presence is checked with TryGetMatched, by mapping
        /// id for mapped entries and by title for plain headings.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Insert(DocumentHeader header, DocumentMapInfo standardMap, List<HierarchicalHeaderInfo> targetCollection, HierarchicalHeaderInfo newHeader)
        {
            // Find its position in parent
            var containedCollection = GetHostingCollection(header, standardMap);
            // header comes from this same collection, so the index is its sibling position.
            int idx = containedCollection.IndexOf(header);

            if (idx == 0)
            {
                targetCollection.Insert(0, newHeader);
                return;
            }

            // A collection with one child hits idx == 0 first and inserts at the front.
            if (idx == containedCollection.Count - 1)
            {
                targetCollection.Add(newHeader);
                return;
            }

            for (int i = idx - 1; i >= 0; i--)
            {
                var prev = containedCollection[i];
                var matchResult = TryGetMatched(targetCollection, prev);
                if (matchResult != null)
                {
                    int curr = targetCollection.IndexOf(matchResult) + 1;
                    targetCollection.Insert(curr, newHeader);
                    return;
                }
            }

            for (int i = idx + 1; i < containedCollection.Count; i++)
            {
                var prev = containedCollection[i];
                var matchResult = TryGetMatched(targetCollection, prev);
                if (matchResult != null)
                {
                    // Uses the matched entry's index minus one, clamped to 0, as the insert
                    // position.
                    int curr = targetCollection.IndexOf(matchResult) - 1;
                    if (curr < 0)
                    {
                        curr = 0;
                    }
                    targetCollection.Insert(curr, newHeader);
                    return;
                }
            }

            // Reached when no standard-map sibling is present in targetCollection.
            targetCollection.Add(newHeader);
        }

        /// <summary>
        /// Returns the standard-map sibling list that holds header: its parent's SubHeaders, or the
        /// map's top-level Headers when it has no parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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
        /// Matches a standard-map header to a built entry: when it has a MappingId, only
        /// SectionInfo entries with that mapping id can match; otherwise only HeaderInfo entries
        /// whose TextWithoutNumber equals its Title. Returns the first match in list order, or
        /// null; bookmarks never match.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static HierarchicalHeaderInfo TryGetMatched(List<HierarchicalHeaderInfo> headers, DocumentHeader header)
        {
            if (!string.IsNullOrEmpty(header.MappingId))
            {
                return headers.FirstOrDefault(h =>
                {
                    if (h.Header is SectionInfo s)
                    {
                        return s.Mapping.Id == header.MappingId;
                    }

                    return false;
                });
            }

            return headers.FirstOrDefault(h =>
            {
                if (h.Header is HeaderInfo s)
                {
                    // The comparison is exact, ordinal and case-sensitive on the stripped text.
                    return s.TextWithoutNumber == header.Title;
                }

                return false;
            });
        }

        /// <summary>
        /// Pre-order flattening: each entry is followed by its whole subtree, so the result is in
        /// tree order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<HierarchicalHeaderInfo> GetFlattedHeaders(List<HierarchicalHeaderInfo> headers)
        {
            var flattedHeaders = new List<HierarchicalHeaderInfo>();
            GetFlattedHeaders(headers, flattedHeaders);

            return flattedHeaders;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetFlattedHeaders(List<HierarchicalHeaderInfo> headers, List<HierarchicalHeaderInfo> flattedHeaders)
        {
            // Null lists are the normal leaf case, since SubHeaders is left null when there are no
            // children.
            if (headers == null)
            {
                return;
            }

            foreach (var h in headers)
            {
                flattedHeaders.Add(h);
                GetFlattedHeaders(h.SubHeaders, flattedHeaders);
            }
        }

        /// <summary>
        /// Scans every bookmark of the document and keeps those whose name is in bookmarkNames,
        /// recording only positions, name and story. The range is disposed at once, so
        /// BookmarkInfo.Range stays null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<BookmarkInfo> GetBookmarks(Document wordDoc, List<string> bookmarkNames)
        {
            var infos = new List<BookmarkInfo>();
            using (var bookmarkList = wordDoc.Bookmarks)
            {
                foreach (Bookmark bookmark in bookmarkList)
                {
                    // Contains is a linear, case-sensitive match against the whole names list for
                    // each bookmark.
                    if (bookmarkNames.Contains(bookmark.Name))
                    {
                        using (Range range = bookmark.Range)
                        {
                            // Level int.MaxValue makes a bookmark always a leaf: in
                            // GetHierarchicalHeaders any following item has an equal or lower
                            // level and so ends its child list, while any preceding item of lower
                            // level takes it as a child.
                            var info = new BookmarkInfo
                            {
                                RangeStart = range.Start,
                                RangeEnd = range.End,
                                Name = bookmark.Name,
                                Level = int.MaxValue, // 这里把级别设为最高级，否则会出现进入段落前，子节点内容为空，必须级别最高才行
                                InMainStory = range.StoryType == WdStoryType.wdMainTextStory
                            };
                            infos.Add(info);
                        }
                    }
                }
            }
            return infos;
        }

        /// <summary>
        /// Common fields for headings, sections and bookmarks. RangeStart and RangeEnd are
        /// character positions captured when the item is built and are what sorting and containment
        /// use; Range may be null, as for bookmarks and placeholders.
        /// </summary>
        internal abstract class HeaderBase
        {
            /// <summary>
            /// Smaller means higher in the outline: headings use outline levels 1 to maxLevel,
            /// sections start at the level passed to GetSections, and bookmarks use int.MaxValue.
            /// </summary>
            public int Level;
            public int RangeStart;
            public int RangeEnd;
            public Range Range;
            /// <summary>
            /// Set only on placeholders created from the standard map for items not found in the
            /// document.
            /// </summary>
            public bool Deleted;
            /// <summary>
            /// False for items in other stories such as headers and footers; these sort first and
            /// are not used when MergeAndSort folds headings into sections.
            /// </summary>
            public bool InMainStory;

            //这里需要区分页眉和主文档流里的标题
            public int AdjuestedRangeStartForSort
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Positions in different stories cannot be compared, so all non-main-story
                    // items share key 0.
                    if (InMainStory)
                    {
                        return RangeStart;
                    }
                    else
                    { //这里需要区分页眉和主文档流里的标题
                        return 0;//页眉页脚里的要放到最前面
                    }
                }
            }
        }

        /// <summary>
        /// A heading paragraph, or a Deleted ancestor placeholder created from a standard-map
        /// title.
        /// </summary>
        internal class HeaderInfo : HeaderBase
        {
            /// <summary>
            /// For found headings this is the raw paragraph text, including the trailing paragraph
            /// mark.
            /// </summary>
            public string Text;
            public string TextWithoutNumber
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return GetTitleWithoutNumber(Text);
                }
            }
            /// <summary>
            /// Strips one leading numbering prefix by applying seven patterns, innermost first: a
            /// run of numeral characters followed by 、 or by a period, the 第…章, 第…部分 and 第…节 forms,
            /// a numeral in full-width or ASCII parentheses, and finally any leading digits and
            /// periods. Example: "2.1.3Scope" loses "2." to the period pattern and "1.3" to the
            /// last one, leaving "Scope"; "(3)Scope" becomes "Scope" through the parentheses
            /// pattern.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static string GetTitleWithoutNumber(string title)
            {
                // Null or empty titles are returned as they are.
                if (string.IsNullOrEmpty(title))
                {
                    return title;
                }
                return Regex.Replace(
                        Regex.Replace(
                        Regex.Replace(
                        Regex.Replace(
                        Regex.Replace(
                        Regex.Replace(
                        Regex.Replace(title, @"^[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}、", ""), //删除中文的编号和半角句号
                        @"^[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}\.", ""),  //删除中文的编号和全角句号
                        @"^第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}章", "")    //删除类似 第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}章
                        , @"^第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}部分", "") //删除类似 第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}部分
                        , @"^第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}节", "")   //删除类似 第[一|二|三|四|五|六|七|八|九|十|百|\d]{1,}节
                        , @"^[（|\(][一|二|三|四|五|六|七|八|九|十|百|\d]{1,}[）|\)]", "")  //删除类似(1) 类似（1）
                        , @"^[\d|\.]*", ""); //删除开头类似1.5 12.1 2.3.5。或者处理过word文档中编号的数字
            }
            /// <summary>
            /// Word list numbering shown before the heading followed by its text; falls back to
            /// Text when there is no Range, as for placeholders, or when reading the list format
            /// throws.
            /// </summary>
            public string FormatedText
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    if (Range == null)
                    {
                        return Text;
                    }

                    try
                    {
                        using (ListFormat listFormat = Range.ListFormat)
                        {
                            return listFormat.ListString + Text;
                        }
                    }
                    catch
                    {
                        return Text;
                    }
                }
            }
        }

        /// <summary>
        /// A content control mapped to a Section or a section-type tuple, or a Deleted placeholder
        /// for one missing from the document.
        /// </summary>
        internal class SectionInfo : HeaderBase
        {
            /// <summary>
            /// Section and Tuple below are typed views of this one field, so at most one of them is
            /// non-null.
            /// </summary>
            public MappingElementBase Mapping;
            public Section Section
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return Mapping as Section;
                }
            }

            public Tuple Tuple
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return Mapping as Tuple;
                }
            }

            /// <summary>
            /// Section title or tuple label; null when Mapping is neither.
            /// </summary>
            public string Title
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    if (Section != null)
                    {
                        return Section.Title;
                    }
                    else if (Tuple != null)
                    {
                        return Tuple.Label;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Flags: the Tuple bit is tested with &amp; elsewhere, so values are combined with |
            /// when set.
            /// </summary>
            public SectionType Type;

            public string FormatedTitle
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    try
                    {
                        //在文本域前手动添加一个编号，导出Excel后删除文本域发现编号残留，这不符合预期，预期是连编号一起删除。所以这里直接取ListFormat就可以了。
                        return ListFormat + Title;
                    }
                    catch
                    {
                        return Title;
                    }
                }
            }

            private string listFormat;
            /// <summary>
            /// Empty until MergeAndSort copies the list numbering of the first heading found inside
            /// the section; later headings do not overwrite it.
            /// </summary>
            public string ListFormat
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return listFormat;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    listFormat = value;
                }
            }

            private NetOffice.WordApi.ContentControl contentControl;
            public NetOffice.WordApi.ContentControl ContentControl
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return contentControl;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    // 如果一个Document上调用许多次wordDoc.SelectContentControlsByTag方法，返回的ContentControls已经被释放了,会导致一个contentControl的id取成与服务器文件上的其它contentControl一样导致替换失败， 原封Dispose后取值的教训。
                    contentControl = value;
                    // The ID is read at assignment time; if reading throws, or null is assigned,
                    // ContentControlId keeps its previous value.
                    if (contentControl != null)
                    {
                        try
                        {
                            ContentControlId = contentControl.ID;
                        }
                        catch
                        { }
                    }
                }
            }

            private string contentControlId;
            /// <summary>
            /// Settable only through the ContentControl setter, so it holds the ID of the last
            /// assigned control whose ID could be read.
            /// </summary>
            public string ContentControlId
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return contentControlId;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                private set
                {
                    contentControlId = value;
                }
            }
        }

        /// <summary>
        /// A named bookmark's position; its Range is not kept.
        /// </summary>
        internal class BookmarkInfo : HeaderBase
        {
            public string Name;
        }

        /// <summary>
        /// One tree node; SubHeaders is null for leaves, except where placeholder insertion first
        /// creates an empty list.
        /// </summary>
        internal class HierarchicalHeaderInfo
        {
            public HeaderBase Header;
            public List<HierarchicalHeaderInfo> SubHeaders;
        }
    }
}
