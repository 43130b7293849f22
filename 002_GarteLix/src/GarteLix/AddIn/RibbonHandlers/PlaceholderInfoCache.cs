/*
 * Caches, per content-control tag, where each placeholder content control sits inside a Word
 * table, so that repeated lookups while copying and pasting tables avoid locating them again. Init
 * walks every table in the document and records, for each control whose tag starts with the
 * placeholder element type name, its hosting table, the table's start and end offsets, its first
 * cell, its row and column, and a column adjusted through UnuniformedTableCache when the table is
 * not uniform. Get returns the cached list for a tag or, on a miss, builds one from
 * SelectContentControlsByTag and stores it. Dispose releases the hosting tables held by the
 * entries.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarteLix.Addin.RibbonHandlers
{
    //用于缓存可以反复用到的占位符信息，因为每次复制粘贴一个表格时，占位符上下文定位比较耗时
    class PlaceholderInfoCache
    {
        /// <summary>
        /// Keyed by the full tag. A tag can be shared by several controls, so each key holds every
        /// matching placeholder in the order it was found. Init appends to an existing list, so
        /// running Init after Get has filled a tag adds the table entries to that list a second
        /// time.
        /// </summary>
        Dictionary<string, List<PlaceholderInfo>> cache = new Dictionary<string, List<PlaceholderInfo>>();
        /// <summary>
        /// Set once by the constructor and used by both Init and Get to reach the tables and
        /// content controls.
        /// </summary>
        Document wordDoc = null;

        /// <summary>
        /// One located placeholder. Apart from Id, any field that could not be read keeps its
        /// default value, 0 or null.
        /// </summary>
        public class PlaceholderInfo
        {
            public string Id { get; set; }

            public int RowIndex { get; set; } //相对于所在表格的行号
            public int ColIndex { get; set; } //相对于所在表格的列号

            public Cell Cell { get; set; } //所在单元格

            public int AdjustedColIndex { get; set; } //相对于所在表格第一行的列号。因为如果颜色类型的占位符，初始存放colIndex相当于第一行第一个单元格的偏移量无论哪一行有几个单元格都是第几个单元格

            /// <summary>
            /// Filled only for non-uniform tables and null otherwise.
            /// </summary>
            public UnuniformedTableCache.TableCache TableCache { get; set; }

            public Table HostingTable { get; set; } //所在表格

            /// <summary>
            /// The table's offsets at the time the entry was built. They go stale if the document
            /// is edited, which is why ReFetchHostingTableRange exists.
            /// </summary>
            public int HostingTableRangeStart { get; set; }
            public int HostingTableRangeEnd { get; set; }
            /// <summary>
            /// Reads the offsets again from the live table object. If that throws, including when
            /// HostingTable is null, both offsets become -1, so -1 marks a range that could not be
            /// read.
            /// </summary>
            public void ReFetchHostingTableRange() { //重新从表格对象获取Range的start, end
                try
                {
                    using (Range r = HostingTable.Range)
                    {
                        HostingTableRangeStart = r.Start;
                        HostingTableRangeEnd = r.End;
                    }
                }
                catch (Exception)
                {
                    HostingTableRangeStart = -1;
                    HostingTableRangeEnd = -1;
                }
            }
        }

        public PlaceholderInfoCache(Document wordDoc)
        {
            this.wordDoc = wordDoc;
        }

        //建立cache._wordDoc.Tables  cache=>List<PlaceholderInfo>
        public void Init()
        {
            // ProcessTimer measures and logs how long the whole table walk takes.
            using (var timer = new ProcessTimer(typeof(Logger.LogHelper), "构建占位符位置缓存", 0))
            {
                using (Tables tables = wordDoc.Tables)
                {
                    foreach (Table table in tables)
                    {
                        WordHelper.ResetParentObject(table, wordDoc);
                        using (Range tableRange = table.Range)
                        {
                            // Read once per table and copied into every placeholder found in it,
                            // rather than asked of Word for each control.
                            int tableStart = tableRange.Start;
                            int tableEnd = tableRange.End;

                            foreach (ContentControl cc in tableRange.ContentControls)
                            {
                                string tag = cc.Tag;
                                if (tag != null)
                                {
                                    // Prefix match, ignoring case, against the enum member's name.
                                    // Controls with a null tag or any other prefix are skipped.
                                    if (tag.StartsWith(MappingElementType.Placeholder.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        Range ccRange = cc.Range;
                                        PlaceholderInfo info = new PlaceholderInfo();
                                        info.Id = tag;
                                        info.HostingTable = table;
                                        info.HostingTableRangeStart = tableStart;
                                        info.HostingTableRangeEnd = tableEnd;

                                        Cell cell = null;
                                        try
                                        {
                                            Cells cells = ccRange.Cells; //个别情况会抛异常：内容控件的文件作用域并不完全位于表格的单元格内
                                            // If reading Cells throws, the catch below leaves cell
                                            // null, and the placeholder is then never stored.
                                            cell = ccRange.Cells.FirstOrDefault();
                                            WordHelper.ResetParentObject(cell, wordDoc);
                                            info.Cell = cell;
                                        }
                                        catch
                                        {
                                        }


                                        // Only controls that resolve to a cell are cached here, so
                                        // a control whose range is not inside a table cell is
                                        // dropped from the list for its tag.
                                        if (cell != null)
                                        {
                                            info.ColIndex = cell.ColumnIndex;
                                            info.RowIndex = cell.RowIndex;

                                            // Word's ColumnIndex in a table with uneven rows does
                                            // not line up with the first row, so the per-document
                                            // UnuniformedTableCache supplies the adjusted column
                                            // and the table layout. In a uniform table the two
                                            // match: ColumnIndex 3 gives AdjustedColIndex 3.
                                            if (!info.HostingTable.Uniform)
                                            {//非规整表格需要通过Selection的方式获取PlaceHolder的AdjustedColIndex，以便后面通过startCell定位
                                             //不再通过每次targetRange.Tables.FirstOrDefault()来获取targetTable对象，使用已经构建好的targetTableCache对象来获取ColIndex;
                                                UnuniformedTableCache twoDimArrayCache = UnuniformedTableCache.Get(ccRange.Document);
                                                info.AdjustedColIndex = twoDimArrayCache.GetAdjustedColIndex(cc, info.ColIndex);
                                                info.TableCache = twoDimArrayCache.GetTableCache(cc);
                                            }
                                            else
                                            {
                                                info.AdjustedColIndex = info.ColIndex;
                                            }

                                            List<PlaceholderInfo> list;
                                            // The first control with a tag creates its list, and
                                            // later controls with the same tag are added to it.
                                            if (cache.TryGetValue(tag, out list))
                                            {
                                                list.Add(info);
                                            }
                                            else
                                            {
                                                list = new List<PlaceholderInfo>();
                                                list.Add(info);
                                                cache[tag] = list;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        public List<PlaceholderInfo> Get(string placeholderId)
        {
            List<PlaceholderInfo> ret;
            if (cache.TryGetValue(placeholderId, out ret))
            {
                return ret;
            }
            else
            {
                // Cache miss: ask Word directly for every control with exactly this tag.
                using (ContentControls ccs = wordDoc.SelectContentControlsByTag(placeholderId))
                {
                    ret = new List<PlaceholderInfo>();
                    // Stored before the loop fills it, so a tag with no controls is cached as an
                    // empty list and later calls return it without querying Word again.
                    cache[placeholderId] = ret;

                    foreach (ContentControl cc in ccs)
                    {
                        Range ccRange = cc.Range;
                        var info = new PlaceholderInfo();
                        info.Id = placeholderId;
                        // Null when the control is not inside a table. The offsets then keep their
                        // default of 0.
                        info.HostingTable = ccRange.Tables.FirstOrDefault();
                        if (info.HostingTable != null)
                        {
                            WordHelper.ResetParentObject(info.HostingTable, wordDoc);
                            using (var r = info.HostingTable.Range)
                            {
                                info.HostingTableRangeStart = r.Start;
                                info.HostingTableRangeEnd = r.End;
                            }
                        }
                        Cell cell = null;
                        try
                        {
                            using (Cells cells = ccRange.Cells)
                            {
                                // Takes the first cell the control's range touches. Reading Cells
                                // can throw, and the catch then leaves cell null.
                                cell = ccRange.Cells.FirstOrDefault();
                                WordHelper.ResetParentObject(cell, wordDoc);
                                info.Cell = cell;

                            }
                        }
                        catch
                        {
                        }

                        if (cell != null)
                        {
                            info.ColIndex = cell.ColumnIndex;
                            info.RowIndex = cell.RowIndex;

                            UnuniformedTableCache twoDimArrayCache = UnuniformedTableCache.Get(ccRange.Document);
                            if (!info.HostingTable.Uniform)
                            {//非规整表格需要通过Selection的方式获取PlaceHolder的AdjustedColIndex，以便后面通过startCell定位
                             //不再通过每次targetRange.Tables.FirstOrDefault()来获取targetTable对象，使用已经构建好的targetTableCache对象来获取ColIndex;
                                info.AdjustedColIndex = twoDimArrayCache.GetAdjustedColIndex(cc, info.ColIndex);
                                info.TableCache = twoDimArrayCache.GetTableCache(cc);
                            }
                            else
                            {
                                info.AdjustedColIndex = info.ColIndex;
                            }

                        }

                        // Unlike Init, every control found is added, even one with no table or
                        // cell, so callers may receive entries whose Cell is null and whose
                        // indexes are 0.
                        ret.Add(info);
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Disposes the hosting table of every cached entry. Exceptions are swallowed, which covers
        /// entries with a null HostingTable and a table shared by several entries being disposed
        /// more than once. The dictionary itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (var pair in cache)
            {
                foreach (var info in pair.Value)
                {
                    try
                    {
                        info.HostingTable.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
