/*
 * Resolves XBRL mapping elements (items, tuples, placeholders) to content controls, ranges and
 * table cells in a Word document through NetOffice, and builds an XBRL instance from a mapping.
 * Item cells are found by crossing a row marker (placeholder X, or the parent tuple's control)
 * with a column marker (placeholder Y) in the same table. When the table is not uniform, column
 * indexes are moved into a common adjusted space through UnuniformedTableCache before they are
 * compared. Sorting calls MappingEleComparer, which calls GetMappingRange, which calls
 * GetFirstMappingCell, so every comparison during a sort queries the live document.
 * TryGetLinkedCCs walks the mapping's parent chain so that linked controls are searched only
 * inside the same tuple instance as the source control.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Word = NetOffice.WordApi;
using System.Runtime.CompilerServices;
using XBRLKernel;

namespace PRILATO.Common.XbrlMapping
{
    internal static class MappingUtils
    {
        #region 映射相关
        /// <summary>
        /// 按照文档位置排序映射
        /// </summary>
        /// <param name="mapping"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SortMapping(Mapping mapping, Document doc)
        {
            // The comparer keeps the document so that each comparison can look up document
            // positions for the two elements being compared.
            MappingEleComparer comparer = new MappingEleComparer(doc, mapping);
            // Only the top-level list is passed here; the overload recurses into Children, so
            // every level of the tree is ordered.
            SortMapping(mapping.HierarchicalMappings, comparer);
        }

        internal static void SortMapping(List<MappingElementBase> mappingEles, MappingEleComparer comparer)
        {
            // Elements that cannot be located compare equal to each other and after all located
            // ones. List.Sort is not stable, so the relative order of unlocated elements is not
            // kept.
            mappingEles.Sort(comparer);
            foreach (MappingElementBase mappingEle in mappingEles)
            {
                // A null Children list marks a leaf. Each child list is sorted on its own, so
                // siblings are ordered only among themselves and never mixed with another level.
                if (mappingEle.Children != null)
                {
                    SortMapping(mappingEle.Children, comparer);
                }
            }
        }

        /// <summary>
        /// 获取对应的第一个单元格（如果Item为一个段落块的话，其区域为占位符X和占位符Y对应的交集区域，所以可能为多个单元格）
        /// </summary>
        /// <param name="itemMapping"></param>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Cell GetFirstMappingCell(Item itemMapping, Word.Document wordDoc)
        {
            // There are three cases, tried in order: both placeholders give a row and a column;
            // only Y needs the parent tuple's control as the row; only X takes the cell to its
            // right. If neither placeholder is set, the method returns null.
            if (!String.IsNullOrEmpty(itemMapping.PlaceholderX) && !String.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                //一横一竖两个占位符
                ContentControl pX = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).FirstOrDefault();
                // Only the first content control with each tag is used. If the table occurs
                // several times, only its first occurrence is searched; GetAllMappingCells covers
                // every occurrence.
                ContentControl pY = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).FirstOrDefault();
                // The finally block disposes both controls on every path, including the early
                // return of a cell. Exceptions thrown by Dispose are swallowed so that they cannot
                // replace the result.
                try
                {
                    if (pX != null && pY != null)
                    {
                        Table tableX = pX.Range.Tables.FirstOrDefault();
                        Table tableY = pY.Range.Tables.FirstOrDefault();
                        // The two tables count as the same table when their ranges start at the
                        // same position. If either placeholder is outside a table, or the
                        // placeholders are in different tables, nothing matches and the method
                        // falls through to return null.
                        if (tableX != null && tableY != null && tableX.Range.Start == tableY.Range.Start)
                        {
                            //X，Y所在的表是一致的
                            Range xRange = pX.Range;
                            Range yRange = pY.Range;
                            // Cells[1] is the first cell of the placeholder's range, since Word
                            // collections start at 1. X supplies the row and Y supplies the target
                            // column.
                            int xRowIndex = xRange.Cells[1].RowIndex;
                            int xColIndex = xRange.Cells[1].ColumnIndex;
                            int yColIndex = yRange.Cells[1].ColumnIndex;
                            UnuniformedTableCache.TableCache yTableCache = null;
                            // In a non-uniform table, raw ColumnIndex values from different rows
                            // need not line up. Both sides are therefore converted through the
                            // cache before they are compared; a uniform table keeps yTableCache
                            // null and compares raw indexes.
                            if (!tableX.Uniform)
                            {
                                UnuniformedTableCache unfCache = UnuniformedTableCache.Get(wordDoc);
                                yTableCache = unfCache.GetTableCache(pY);
                                // The Y index is adjusted through the document-level cache using
                                // the Y control. The X row's cells are adjusted through the table
                                // cache with xRowIndex, so both values end up in the same space.
                                yColIndex = unfCache.GetAdjustedColIndex(pY, yColIndex);
                                xColIndex = yTableCache.GetAdjColIndex(xRowIndex, xColIndex);
                            }
                            //扩展到X所在的整行，获取对应的单元格的位置
                            xRange.Expand(WdUnits.wdRow);
                            using (Cells cells = xRange.Cells)
                            {
                                foreach (Cell cell in cells)
                                {
                                    int curCellColIndex = cell.ColumnIndex;
                                    if (yTableCache != null)
                                    {
                                        curCellColIndex = yTableCache.GetAdjColIndex(xRowIndex, curCellColIndex);
                                    }
                                    // The first cell in the row whose adjusted column equals Y's
                                    // wins. For example, with Y in adjusted column 3 and X in row
                                    // 5, the cell of row 5 that adjusts to 3 is returned.
                                    if (curCellColIndex == yColIndex)
                                    {
                                        WordHelper.ResetParentObject(cell, wordDoc);
                                        return cell;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (pX != null)
                    {
                        try
                        {
                            pX.Dispose();
                        }
                        catch { }
                    }
                    if (pY != null)
                    {
                        try
                        {
                            pY.Dispose();
                        }
                        catch { }
                    }
                }
            }
            else if (!String.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                //只有列占位符
                Tuple ancestorTuple;
                // This path needs the item's direct Parent to be a Tuple. The tuple's Id is used
                // as the tag of the control that marks the row; any other parent leads to null.
                if ((ancestorTuple = (itemMapping.Parent as Tuple)) != null)
                {
                    ContentControl pX = wordDoc.SelectContentControlsByTag(ancestorTuple.Id).FirstOrDefault();
                    ContentControl pY = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).FirstOrDefault();
                    try
                    {
                        if (pX != null && pY != null)
                        {
                            Table tableX = pX.Range.Tables.FirstOrDefault();
                            Table tableY = pY.Range.Tables.FirstOrDefault();
                            if (tableX != null && tableY != null && tableX.Range.Start == tableY.Range.Start)
                            {
                                //只有Y占位符
                                int yColIndex = pY.Range.Cells[1].ColumnIndex;
                                UnuniformedTableCache.TableCache adjCache = null;
                                if (!tableX.Uniform)
                                {
                                    UnuniformedTableCache unfCache = UnuniformedTableCache.Get(wordDoc);
                                    UnuniformedTableCache.TableCache yTableCache = unfCache.GetTableCache(pY);
                                    // The Y column and the row's cells are shifted only when the grid column count
                                    // equals the highest column index. In every other non-uniform
                                    // table, the raw ColumnIndex is compared with the raw indexes
                                    // of the cells in the tuple's row.
                                    if (yTableCache.GridColumnCount == yTableCache.MaxColumnIndex)
                                    {
                                        //是正方形的表格，加权偏移之后再判断是否在X那一行
                                        yColIndex = unfCache.GetAdjustedColIndex(pY, yColIndex);
                                        // adjCache is set only in this branch. Row cells are
                                        // therefore adjusted exactly when the Y column was
                                        // adjusted, and both sides stay comparable.
                                        adjCache = yTableCache;
                                    }
                                }
                                try
                                {
                                    // The row is taken from the tuple control's first row. In
                                    // Word, reading Rows can throw when the table has vertically
                                    // merged cells, and the catch below then scans the control's
                                    // own cells.
                                    Row row = pX.Range.Rows[1];
                                    if (row != null)
                                    {
                                        //X所在的那一行，Y对应的那个单元格
                                        foreach (Cell cell in row.Cells)
                                        {
                                            // Each cell is adjusted with its own RowIndex, which
                                            // for cells of a single row is the same row.
                                            if ((adjCache != null ? adjCache.GetAdjColIndex(cell.RowIndex, cell.ColumnIndex) : cell.ColumnIndex) == yColIndex)
                                            {
                                                WordHelper.ResetParentObject(cell, wordDoc);
                                                return cell;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    //X所在的那一行，Y对应的那个单元格
                                    Cells cells = pX.Range.Cells;
                                    foreach (Cell cell in cells)
                                    {
                                        if ((adjCache != null ? adjCache.GetAdjColIndex(cell.RowIndex, cell.ColumnIndex) : cell.ColumnIndex) == yColIndex)
                                        {
                                            WordHelper.ResetParentObject(cell, wordDoc);
                                            return cell;
                                        }
                                    }
                                    //没有找到的话可能是最后一行最后一个合并的单元格，需要特殊处理
                                    Cell lastCell = cells.Last();
                                    var nextCell = lastCell.Next;
                                    if (nextCell != null && nextCell.RowIndex == lastCell.RowIndex && (adjCache != null ? adjCache.GetAdjColIndex(nextCell.RowIndex, nextCell.ColumnIndex) : nextCell.ColumnIndex) == yColIndex)
                                    {
                                        WordHelper.ResetParentObject(nextCell, wordDoc);
                                        return nextCell;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (pX != null)
                        {
                            try
                            {
                                pX.Dispose();
                            }
                            catch { }
                        }
                        if (pY != null)
                        {
                            try
                            {
                                pY.Dispose();
                            }
                            catch { }
                        }
                    }
                }
            }
            else if (!String.IsNullOrEmpty(itemMapping.PlaceholderX))
            {
                ContentControl pX = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).FirstOrDefault();
                try
                {
                    // Next(wdCell) moves one cell to the right of X. Any exception, for example
                    // when no control has the tag or there is no cell to the right, is caught and
                    // the method returns null.
                    Cell xNextCell = pX.Range.Next(WdUnits.wdCell).Cells[1];
                    WordHelper.ResetParentObject(xNextCell, wordDoc);
                    return xNextCell;
                }
                catch
                {
                    return null;//X往右没有单元格
                }
                finally
                {
                    if (pX != null)
                    {
                        try
                        {
                            pX.Dispose();
                        }
                        catch { }
                    }
                }

            }
            // This is reached when no cell matched in the first two cases, or when no placeholder
            // is set at all.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Cell> GetAllMappingCells(Item itemMapping, Word.Document wordDoc)
        {
            // Unlike GetFirstMappingCell, every occurrence of the controls is examined, giving at
            // most one cell per matched X/Y pair. The selected controls are not disposed here.
            List<Cell> cellList = new List<Cell>();
            if (!String.IsNullOrEmpty(itemMapping.PlaceholderX) && !String.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                //一横一竖两个占位符
                List<ContentControl> pXs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).ToList();
                List<ContentControl> pYs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).ToList();
                // Each X control is paired with the first Y control found in the same table; X or
                // Y controls outside any table are dropped.
                var matchedPairs = GetMatchedPlaceholders(pXs, pYs);
                foreach (var pair in matchedPairs)
                {
                    Range xRange = pair.PlaceholderXOrTuple.Range;
                    int yColIndex = pair.PlaceholderY.Range.Cells[1].ColumnIndex;
                    UnuniformedTableCache.TableCache yTableCache = null;
                    if (!pair.Table.Uniform)
                    {
                        UnuniformedTableCache unfCache = UnuniformedTableCache.Get(wordDoc);
                        yTableCache = unfCache.GetTableCache(pair.PlaceholderY);
                        // Here only the Y column is adjusted up front. Each row cell is adjusted
                        // in the loop below, using the row index of X's row.
                        yColIndex = unfCache.GetAdjustedColIndex(pair.PlaceholderY, yColIndex);
                    }

                    Cell targetCell = null;
                    try
                    {
                        //扩展到X所在的整行，获取对应的单元格的位置
                        xRange.Expand(WdUnits.wdRow);
                        // After the Expand, Cells[1] is the first cell of X's row, so its RowIndex
                        // is that row's index.
                        var xRowIndex = xRange.Cells[1].RowIndex;
                        using (Cells cells = xRange.Cells)
                        {
                            foreach (Cell cell in cells)
                            {
                                int curCellColIndex = cell.ColumnIndex;
                                if (yTableCache != null)
                                {
                                    curCellColIndex = yTableCache.GetAdjColIndex(xRowIndex, curCellColIndex);
                                }
                                // There is no break, so if several cells in the row match, the
                                // last one is kept. Each matching cell still passes through
                                // ResetParentObject.
                                if (curCellColIndex == yColIndex)
                                {
                                    targetCell = cell;
                                    WordHelper.ResetParentObject(cell, wordDoc);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing pair is logged and skipped, and the remaining pairs are still
                        // processed.
                        LogHelper.LogErrMsg(e);
                    }

                    if (targetCell != null)
                    {
                        cellList.Add(targetCell);
                    }
                }
            }
            else if (!String.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                //只有列占位符
                Tuple ancestorTuple;
                if ((ancestorTuple = (itemMapping.Parent as Tuple)) != null)
                {
                    List<ContentControl> pXs = wordDoc.SelectContentControlsByTag(ancestorTuple.Id).ToList();
                    List<ContentControl> pYs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).ToList();
                    var matchedPairs = GetMatchedPlaceholders(pXs, pYs);
                    foreach (var pair in matchedPairs)
                    {
                        //只有Y占位符
                        var xRowIndex = pair.PlaceholderXOrTuple.Range.Cells[1].RowIndex;
                        int yColIndex = pair.PlaceholderY.Range.Cells[1].ColumnIndex;
                        UnuniformedTableCache.TableCache yTableCache = null;
                        if (!pair.Table.Uniform)
                        {
                            UnuniformedTableCache unfCache = UnuniformedTableCache.Get(wordDoc);
                            yTableCache = unfCache.GetTableCache(pair.PlaceholderY);
                            yColIndex = unfCache.GetAdjustedColIndex(pair.PlaceholderY, yColIndex);
                        }
                        Cell targetCell = null;
                        foreach (Cell cell in pair.PlaceholderXOrTuple.Range.Rows[1].Cells)
                        {
                            // The last matching cell in the row wins. Cells found on this path are
                            // not passed to ResetParentObject.
                            if ((yTableCache != null ? yTableCache.GetAdjColIndex(xRowIndex, cell.ColumnIndex) : cell.ColumnIndex) == yColIndex)
                            {
                                targetCell = cell;
                            }
                        }
                        if (targetCell != null)
                        {
                            cellList.Add(targetCell);
                        }
                    }
                }
            }
            else if (!String.IsNullOrEmpty(itemMapping.PlaceholderX))
            {
                // Every control carrying the X tag adds the cell to its right. Controls with no
                // cell to their right throw inside the try and are skipped without logging.
                var xes = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).ToList();
                foreach (var x in xes)
                {
                    //只有X占位符
                    try
                    {
                        Cell xNextCell = x.Range.Next(WdUnits.wdCell).Cells[1];
                        cellList.Add(xNextCell);
                    }
                    catch
                    {
                    }

                }
            }
            return cellList;
        }

        #region GetMatchedPlaceholders

        /// <summary>
        /// Holds one row marker (placeholder X or tuple control), the column placeholder Y paired
        /// with it, and the table that both share.
        /// </summary>
        class MatchedPlaceholders
        {
            public ContentControl PlaceholderXOrTuple, PlaceholderY;
            public Table Table;
        }

        /// <summary>
        /// 从多个占位符X或者轴中获取匹配到的占位符X或者轴
        /// </summary>
        /// <param name="placeholderXsOrTuples"></param>
        /// <param name="placeholderYs"></param>
        /// <returns></returns>
        private static List<MatchedPlaceholders> GetMatchedPlaceholders(List<ContentControl> placeholderXsOrTuples, List<ContentControl> placeholderYs)
        {
            // Each control is mapped to the first table of its range. For a control outside any
            // table, Tables[1] throws, and the control is left out of the dictionary.
            Dictionary<ContentControl, Table> tuples = new Dictionary<ContentControl, Table>();
            Dictionary<ContentControl, Table> yes = new Dictionary<ContentControl, Table>();
            foreach (var tuple in placeholderXsOrTuples)
            {
                Table tableX = null;
                try
                {
                    tableX = tuple.Range.Tables[1];
                    tuples[tuple] = tableX;
                }
                catch
                {
                }
            }
            foreach (var y in placeholderYs)
            {
                Table tableY = null;
                try
                {
                    tableY = y.Range.Tables[1];
                    yes[y] = tableY;
                }
                catch
                {
                }
            }
            List<MatchedPlaceholders> results = new List<MatchedPlaceholders>();
            // Tables are matched by exact equality of range Start and End. Each X takes only the
            // first Y in its table, so one Y can serve several Xs. For example, three tuple rows
            // under one header Y give three pairs sharing that Y.
            foreach (var kvp in tuples)
            {
                // The range wrappers are disposed as soon as their Start and End positions have
                // been read.
                using (Range tuleRange = kvp.Value.Range)
                {
                    int start = tuleRange.Start, end = tuleRange.End;
                    foreach (var kvp2 in yes)
                    {
                        using (Range yRange = kvp2.Value.Range)
                        {
                            if (yRange.Start == start && yRange.End == end)
                            {
                                MatchedPlaceholders matchedPlaceholders = new MatchedPlaceholders
                                {
                                    PlaceholderXOrTuple = kvp.Key,
                                    PlaceholderY = kvp2.Key,
                                    Table = kvp.Value
                                };
                                results.Add(matchedPlaceholders);
                                break;
                            }
                        }
                    }
                }
            }
            return results;
        }
        #endregion
        /// <summary>
        /// 获取对应的区域
        /// </summary>
        /// <param name="mappingEle"></param>
        /// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Range GetMappingRange(MappingElementBase mappingEle, Word.Document wordDoc)
        {
            Item itemMapping;
            // Items that are not direct bindings are located through their first cell; every other
            // element, including direct-binding items, through the first control tagged with its
            // Id. If such an item has no cell, the method returns null without trying a control.
            if ((itemMapping = (mappingEle as Item)) != null && !itemMapping.IsDirectBinding)
            {
                Cell cell = GetFirstMappingCell(itemMapping, wordDoc);
                if (cell != null)
                {
                    return cell.Range;
                }
            }
            else
            {
                ContentControl cc = wordDoc.SelectContentControlsByTag(mappingEle.Id).FirstOrDefault();
                if (cc != null)
                {
                    return cc.Range;
                }
            }

            return null;
        }
        #endregion

        #region GetCellMappings
        /// <summary>
        /// 获取单元格类型映射
        /// </summary>
        /// <param name="table"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<CellMapping> GetCellMappings(Word.Table table, Mapping mapping)
        {
            // The whole cell scan runs inside a ProcessTimer using the Res._GetCellMappings
            // resource.
            using (new ProcessTimer(typeof(LogHelper), Res._GetCellMappings))
            {
                Range tableRange = table.Range;
                Cells cells = tableRange.Cells;
                List<PlaceholderInfo> placeholders = GetPlaceholders(table, mapping);
                List<CellMapping> cellMappings = new List<CellMapping>();
                UnuniformedTableCache.TableCache tableCache = null;
                // For a non-uniform table, the cache makes cell columns comparable with the
                // adjusted ColIndex values that GetPlaceholders stores.
                if (!table.Uniform)
                {
                    tableCache = UnuniformedTableCache.Get(tableRange.Document).GetTableCache(table);
                }
                foreach (Cell cell in cells)
                {
                    int cellRowIndex = cell.RowIndex;
                    int cellColIndex = cell.ColumnIndex;
                    if (tableCache != null)
                    {
                        cellColIndex = tableCache.GetAdjColIndex(cellRowIndex, cellColIndex);
                    }
                    // Cells that themselves hold a placeholder are skipped, so the result
                    // describes only data cells.
                    if (!placeholders.Any(p => p.RowIndex == cellRowIndex && p.ColIndex == cellColIndex))
                    {
                        //非占位符所在单元格才继续
                        var xph = placeholders.Where(p => p.RowIndex == cellRowIndex && p.ColIndex < cellColIndex).LastOrDefault();
                        var yph = placeholders.Where(p => p.ColIndex == cellColIndex && p.RowIndex < cellRowIndex).LastOrDefault();
                        string xd = null;
                        string yd = null;
                        if (xph != null)
                        {
                            xd = xph.Placeholder.Id;
                        }
                        if (yph != null)
                        {
                            yd = yph.Placeholder.Id;
                        }
                        //获取单元格对应的科目
                        // A cell with no placeholder to its left or above it (a header) maps to
                        // nothing.
                        var items = xph == null && yph == null ? new List<Item>() : mapping.GetMappingsByPlaceholder(xd, yd);
                        Item im = null;
                        // With exactly one candidate item, it is taken directly. With zero or
                        // several candidates, the cell's enclosing content control decides which
                        // one applies.
                        if (items.Count == 1)
                        {
                            im = items.First();
                        }
                        else
                        {
                            using (Range cellRange = cell.Range)
                            {
                                ContentControl parentCC = cellRange.ParentContentControl;
                                // Inside a control whose tag starts with Res.Prefix_LineItemsCol,
                                // the item whose tuple parent has that tag is chosen. Elsewhere,
                                // the first item not under a tuple is chosen, and null if none
                                // fits.
                                if (parentCC != null && parentCC.Tag != null && parentCC.Tag.StartsWith(Res.Prefix_LineItemsCol))
                                {
                                    im = items.FirstOrDefault(it => it.Parent != null && it.Parent.ElementType == MappingElementType.Tuple && it.Parent.Id == parentCC.Tag);
                                }
                                else
                                {
                                    im = items.FirstOrDefault(it => it.Parent == null || it.Parent.ElementType != MappingElementType.Tuple);
                                }
                            }
                        }


                        // A CellMapping is added even when im is null, so there is one entry for
                        // each non-placeholder cell, some with no item.
                        CellMapping cm = new CellMapping
                        {
                            Cell = cell,
                            ItemMapping = im
                        };
                        cellMappings.Add(cm);
                    }
                }
                return cellMappings;
            }

        }

        internal class CellMapping
        {
            public Cell Cell { get; set; }
            public Item ItemMapping { get; set; }
        }

        public static List<PlaceholderInfo> GetPlaceholders(Word.Table table, Mapping mapping)
        {
            // Only controls whose tag resolves to a Placeholder mapping are collected. Other
            // tagged controls, and controls with an empty tag, are ignored.
            Range tableRange = table.Range;
            ContentControls ccs = tableRange.ContentControls;
            List<PlaceholderInfo> placeholders = new List<PlaceholderInfo>();
            UnuniformedTableCache tableCache = null;
            if (!table.Uniform)
            {
                tableCache = UnuniformedTableCache.Get(tableRange.Document);
            }
            foreach (ContentControl cc in ccs)
            {
                if (!String.IsNullOrEmpty(cc.Tag))
                {
                    Placeholder im = mapping.GetMappingById(cc.Tag) as Placeholder;
                    // The parent cell is read for every tagged control, before the check that the
                    // tag belongs to a placeholder.
                    Cell parentCell = cc.Range.Cells[1];
                    if (im != null)
                    {
                        int colIndex = parentCell.ColumnIndex;
                        if (tableCache != null)
                        {
                            // In a non-uniform table the column is adjusted through the control,
                            // while RowIndex stays raw. Callers compare rows directly and compare
                            // columns in the adjusted space.
                            colIndex = tableCache.GetAdjustedColIndex(cc, parentCell.ColumnIndex);
                        }
                        placeholders.Add(new PlaceholderInfo { Placeholder = im, RowIndex = parentCell.RowIndex, ColIndex = colIndex });
                    }
                }
            }
            return placeholders;
        }

        /// <summary>
        /// ColIndex holds the adjusted column when the table is non-uniform, and the raw
        /// ColumnIndex otherwise.
        /// </summary>
        internal class PlaceholderInfo
        {
            public Placeholder Placeholder;
            public int ColIndex;
            public int RowIndex;
        }
        #endregion


        #region 元组


        /// <summary>
        /// 获取前置的祖先元组（包含自身）
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Tuple TryGetAncestorTuple(MappingElementBase mapping)
        {
            // A null input gives null, and an element that is itself a Tuple is returned as is.
            // Otherwise the Parent chain is walked upward to the nearest Tuple, giving null at the
            // root.
            if (mapping == null)
            {
                return null;
            }
            Tuple tuple;
            if ((tuple = (mapping as Tuple)) != null)
            {
                return tuple;
            }
            for (MappingElementBase currentMapping = mapping.Parent; currentMapping != null; currentMapping = currentMapping.Parent)
            {
                if ((tuple = (currentMapping as Tuple)) != null)
                {
                    return tuple;
                }
            }
            return null;
        }

        /// <summary>
        /// 尝试获取sourceCC对应的关联的多个TextBox，一般先用前置的祖先元组查找
        /// </summary>
        /// <param name="sourceCC"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ContentControl> TryGetLinkedCCs(this ContentControl sourceCC, Mapping mapping)
        {
            // An empty list is returned for an empty tag, a null mapping, a tag that does not
            // resolve to an Item, or an item with no LinkTo.
            List<ContentControl> ccList = new List<ContentControl>();
            if (String.IsNullOrEmpty(sourceCC.Tag))
            {
                return ccList;
            }
            if (mapping == null)
            {
                return ccList;
            }
            using (Range sourceCCRange = sourceCC.Range)
            {
                Document doc = sourceCCRange.Document;
                Item itemMapping = mapping.GetMappingById(sourceCC.Tag) as Item;
                if (itemMapping == null || itemMapping.LinkTo == null)
                {
                    return ccList;
                }
                Tuple ancestorTuple = TryGetAncestorTuple(itemMapping);
                // Without an enclosing tuple, every control in the document with each LinkTo tag
                // is returned, so a tag listed twice yields its controls twice.
                if (ancestorTuple == null)
                {
                    foreach (String linkTo in itemMapping.LinkTo)
                    {
                        using (ContentControls ccs = doc.SelectContentControlsByTag(linkTo))
                        {
                            foreach (ContentControl cc in ccs)
                            {
                                // Each linked control is passed to ResetParentObject together with
                                // the source control before it is returned.
                                WordHelper.ResetParentObject(cc, sourceCC);
                                ccList.Add(cc);
                            }
                        }
                    }
                }
                else
                {
                    // With a tuple, the first tuple-tagged control that contains the source
                    // control is used as the scope. Linked controls are then taken only from
                    // inside that scope, so a repeated tuple links within its own instance.
                    using (ContentControls ccsTuples = doc.SelectContentControlsByTag(ancestorTuple.Id))
                    {
                        ContentControl targetCCTuple = null;
                        foreach (ContentControl ccTuple in ccsTuples)
                        {
                            if (sourceCC.Range.InRange(ccTuple.Range))
                            {
                                targetCCTuple = ccTuple;
                                break;
                            }
                        }
                        // If no tuple control contains the source control, the result stays empty
                        // even though LinkTo is set.
                        if (targetCCTuple != null)
                        {
                            Range rangeTuple = targetCCTuple.Range;
                            foreach (String linkTo in itemMapping.LinkTo)
                            {
                                using (ContentControls ccs = doc.SelectContentControlsByTag(linkTo))
                                {
                                    foreach (ContentControl cc in ccs)
                                    {
                                        if (cc.Range.InRange(rangeTuple))
                                        {
                                            WordHelper.ResetParentObject(cc, sourceCC);
                                            ccList.Add(cc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ccList;
        }
        #endregion


        #region 生成xbrl实例
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlInstance GenerateXbrlInstance(Mapping mapping)
        {
            // The instance is created from the locations of the taxonomy's root schemas. All of
            // the mapping's contexts and units are then copied in before any facts are added.
            XbrlInstance xbrlInstance = XbrlInstance.CreateFromTaxonomy(mapping.Taxonomy.RootSchemas.Select(s => s.Location.Location).ToArray());
            // add context and unit
            xbrlInstance.Contexts.AddRange(mapping.Contexts);
            xbrlInstance.Units.AddRange(mapping.Units);
            // add const items
            if (mapping.ConstItems != null)
                foreach (XElement itemElement in mapping.ConstItems)
                {
                    try
                    {
                        // Each constant element becomes a fact. A failing element is logged and
                        // skipped, so the others are still added; a null ConstItems adds nothing.
                        XBRLKernel.Item item = new XBRLKernel.Item(xbrlInstance, itemElement);
                        xbrlInstance.Facts.Add(item);
                    }
                    catch (Exception e)
                    {
                        PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(e);
                    }
                }
            return xbrlInstance;
        }
        #endregion


        /// <summary>
        /// 按顺序排序
        /// </summary>
        internal class MappingEleComparer : IComparer<MappingElementBase>
        {
            /// <summary>
            /// Compare uses the stored document to look up the ranges of the two elements it is
            /// given.
            /// </summary>
            Document doc;
            Mapping mapping;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public MappingEleComparer(Document doc, Mapping mapping)
            {
                this.doc = doc;
                this.mapping = mapping;
            }
			[MethodImpl(MethodImplOptions.NoInlining)]
			public int Compare(MappingElementBase x, MappingElementBase y)
            {
                // Both ranges are resolved through Word on every call, so sorting n elements makes
                // on the order of n log n document lookups.
                Range firstRange = GetMappingRange(x, doc);
                Range secondRange = GetMappingRange(y, doc);
                {
                    if (firstRange != null && secondRange != null)
                    {
                        // Located elements are ordered by start position. For example, x at 300
                        // and y at 120 give 180, which is positive, so y sorts first.
                        return firstRange.Start - secondRange.Start;
                    }
                    else if (firstRange == null && secondRange == null)
                    {
                        return 0;
                    }
                    else if (firstRange != null)
                    {
                        // An element with a range sorts before one without; two elements without
                        // ranges compare equal.
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
        }
    }
}
