/*
 * Duplicates, clears and deletes repeated blocks in a Word document, either table rows or
 * paragraphs, where each block is marked by a content control whose Tag names a tuple in the
 * document's XBRL mapping. New copies come from a building block looked up by that tag in the
 * report's Word template, except in DuplicateTupleRows, which inserts empty rows and copies the
 * source row's formatted text into them. That table path first records and clears the lock flags
 * of every content control in the table, then restores them in a finally block. Controls are
 * matched by ID, then by tag, then by position against the original row. ClearRange empties mapped
 * item values so new copies start blank, and IsLastTuple and DeleteTuple support removing a block.
 */
using Logger = PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.WordAddin;
using PRILATO.Common.Utils;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;

namespace GarteLix.Addin
{
    /// <summary>
    /// Static extension and helper methods over tuple content controls; every public entry point
    /// works on the live Word document through NetOffice COM proxies.
    /// </summary>
    internal static class TupleHelper
    {
        /// <summary>
        /// Snapshot of one content control's lock flags, taken by UnlockTableCCs before unlocking
        /// so that RelockTableCCs can restore them; CCId is the primary match key, and Tag is the
        /// fallback for controls whose ID is not in the snapshot, such as ones created by copying.
        /// </summary>
        private class CCLockInfo
        {
            public string CCId;
            public string Tag;
            public bool LockCC;
            public bool LockContents;
        }

        /// <summary>
        /// 复制表格行
        /// </summary>
        static void DuplicateTupleRows1(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "复制表格行：" + count.ToString()))
            {
                // 原理： 添加N行->批量复制表格行元素批量粘贴模板框架->先添加第一条信息并复制->然后从第二条往后复制第一条

                using (Range tupleRange = tupleCC.Range)
                {
                    // Widens the range to the whole table row holding the tuple control, which
                    // Tables[1] and Rows[1] below depend on.
                    tupleRange.Expand(WdUnits.wdRow);
                    Table table = tupleRange.Tables[1];

                    // 设置单元格自动调整关闭
                    Cells rangeCells = null;
                    try
                    {
                        // rangeCells keeps the source row's cells so that cell j of each new row
                        // can later copy the width of cell j here.
                        rangeCells = tupleRange.Rows[1].Cells;
                        foreach (Cell cell in rangeCells)
                        {
                            cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Row access can throw, for example on a table with vertically merged
                        // cells, so this falls back to the cells of the range itself.
                        Logger.LogHelper.LogErrMsg(ex);
                        try
                        {
                            rangeCells = tupleRange.Cells;
                            foreach (Cell cell in tupleRange.Cells)
                            {
                                cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                            }
                        }
                        catch (Exception ee)
                        {
                            Logger.LogHelper.LogErrMsg(ee);
                        }
                    }

                    // 获取整块，如果找不到，直接返回
                    BuildingBlock b = GetBuildingBlockByCC(tupleRange.Document, tupleCC);
                    // Returns before any insertion when the tag has no building block; width-type
                    // changes made above stay in place.
                    if (b == null)
                        return;

                    // 在选定行前面复制N个
                    Row newRow = null;
                    Row addedRow = null;
                    Range tempRange = null;
                    try
                    {
                        // Collapses the range to the end or the start of the row, so the block is
                        // inserted just below or just above it.
                        if (position == DuplicateBlockPosition.Below)
                        {
                            tupleRange.SetRange(tupleRange.End, tupleRange.End);
                        }
                        else
                        {
                            tupleRange.SetRange(tupleRange.Start, tupleRange.Start);
                        }
                        Logger.LogHelper.LogDebugMsg("位置：" + tupleRange.Start);
                        List<Range> noNeedLockLst = new List<Range>();
                        // The first pass inserts the block and makes its first row the template;
                        // later passes reproduce that template's formatted text instead of
                        // inserting the block again.
                        for (int i = 0; i < count; i++)
                        {
                            if (i == 0)
                            {
                                Range rr = b.Insert(tupleRange, true);
                                newRow = rr.Rows.FirstOrDefault();

                                try
                                {
                                    // 有可能该行引用上一行格式，该行此时都是斜体
                                    rr.Bold = 0;
                                }
                                catch { }

                                if (newRow != null)
                                {
                                    using (Cells cells = newRow.Cells)
                                    {
                                        // Copies widths column by column with wdAdjustNone so
                                        // neighbouring cells are not resized; a failure on one
                                        // column is logged and the loop moves on to the next.
                                        for (int j = 1; j <= cells.Count; j++)
                                        {
                                            try
                                            {
                                                Cell cell = cells[j];
                                                cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                                                cell.SetWidth(rangeCells[j].Width, WdRulerStyle.wdAdjustNone);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.LogHelper.LogErrMsg(ex, "设置列宽失败！");
                                            }
                                        }
                                    }
                                    // Releases the NetOffice proxies created for the cells under
                                    // newRow.
                                    newRow.DisposeChildInstances();

                                    // With more than one copy, the template row's controls are
                                    // unlocked so their formatted text can be copied, and a spare
                                    // row is added before the template to receive the copies.
                                    if (count > 1)
                                    {
                                        using (Range r = newRow.Range)
                                        {
                                            foreach (ContentControl cc in r.ContentControls)
                                            {
                                                cc.LockContentControl = false;
                                                cc.LockContents = false;
                                            }
                                        }
                                        noNeedLockLst.Add(newRow.Range);
                                        addedRow = table.Rows.Add(newRow);

                                        // tempRange holds the template row's formatted text, which
                                        // is assigned to the later copies.
                                        tempRange = newRow.Range.FormattedText;
                                    }
                                }
                            }
                            else
                            {
                                // Later passes point tupleRange at the spare row and assign the
                                // template's formatted text there.
                                int s = addedRow.Range.Start;
                                int e = addedRow.Range.End;
                                tupleRange.SetRange(s, e);
                                tupleRange.FormattedText = tempRange;
                                // Stores a Duplicate because tupleRange is narrowed again on the
                                // next pass; storing the live object would leave every entry
                                // pointing at the same, latest span.
                                noNeedLockLst.Add(tupleRange.Duplicate);
                            }
                        }

                        // The spare row exists only when count > 1 and is removed once all copies
                        // are made.
                        if (addedRow != null)
                        {
                            addedRow.Delete();
                        }

                        // Controls in every copied row end up with LockContentControl true and
                        // LockContents false, so the control cannot be deleted but its value can
                        // be edited.
                        foreach (Range range in noNeedLockLst)
                        {
                            using (ContentControls ccs = range.ContentControls)
                            {
                                foreach (ContentControl cc in ccs)
                                {
                                    cc.LockContentControl = true;
                                    cc.LockContents = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and swallowed, so rows inserted before the failure
                        // remain in the document.
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 复制表格行
        /// </summary>
        static void DuplicateTupleRows2(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "复制表格行2：" + count.ToString()))
            {
                using (Range tupleRange = tupleCC.Range)
                {
                    // Same row widening as in DuplicateTupleRows1; here the building block is
                    // inserted count times, each time next to the copy made just before it.
                    tupleRange.Expand(WdUnits.wdRow);
                    Table table = tupleRange.Tables[1];

                    #region 设置单元格自动调整关闭
                    Cells rangeCells = null;
                    try
                    {
                        rangeCells = tupleRange.Rows[1].Cells;
                        foreach (Cell cell in rangeCells)
                        {
                            cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                        }
                    }
                    catch
                    {
                        // Fallback without changing width types; the widths from these cells are
                        // still used below.
                        rangeCells = tupleRange.Cells;
                    }
                    #endregion

                    // 获取整块，如果找不到，直接返回
                    BuildingBlock b = GetBuildingBlockByCC(tupleRange.Document, tupleCC);
                    if (b == null)
                        return;

                    // Starts with the source control's ID and gains the ID of each new tuple
                    // control as it is found.
                    List<string> noNeedLockCCIds = new List<string>();
                    noNeedLockCCIds.Add(tupleCC.ID);
                    ContentControl newCC = null;
                    try
                    {
                        #region 添加行和元素

                        if (position == DuplicateBlockPosition.Below)
                        {
                            tupleRange.SetRange(tupleRange.End, tupleRange.End);
                        }
                        else
                        {
                            tupleRange.SetRange(tupleRange.Start, tupleRange.Start);
                        }

                        Logger.LogHelper.LogDebugMsg("位置：" + tupleRange.Start);
                        List<Range> noNeedLockLst = new List<Range>();
                        // r2 is the moving insertion point; the Duplicate leaves tupleRange where
                        // it was.
                        Range r2 = tupleRange.Duplicate;
                        for (int i = 0; i < count; i++)
                        {
                            // 添加框架
                            Range rr = b.Insert(r2, true);

                            try
                            {
                                rr.Bold = 0;
                            }
                            catch { }

                            // The new copy's tuple control is the one with the same Tag as the
                            // source but a different ID.
                            foreach (ContentControl cc in rr.ContentControls)
                            {
                                if (cc.Tag == tupleCC.Tag && cc.ID != tupleCC.ID)
                                {
                                    noNeedLockCCIds.Add(cc.ID);
                                    newCC = cc;
                                    break;
                                }
                            }

                            // If no control matched on the first pass, newCC is still null, and
                            // the exception from this line is caught and logged below.
                            r2 = newCC.Range;
                            r2.Expand(WdUnits.wdRow);

                            // 设置单元格自动调整关闭
                            using (Cells cs = r2.Cells)
                            {
                                for (int j = 1; j <= cs.Count; j++)
                                {
                                    try
                                    {
                                        Cell cell = cs[j];
                                        cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                                        cell.SetWidth(rangeCells[j].Width, WdRulerStyle.wdAdjustNone);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The log line carries the column index and the source
                                        // width to identify which column failed.
                                        Logger.LogHelper.LogErrMsg(ex, "设置列宽失败：" + j + "," + rangeCells[j].Width);
                                    }
                                }
                            }

                            // Collapses to the end of the new row for Below, so copies stack
                            // downward; for Above, collapses to its start, so each copy goes above
                            // the previous one.
                            if (position == DuplicateBlockPosition.Below)
                            {
                                r2.SetRange(r2.End, r2.End);
                            }
                            else
                            {
                                r2.SetRange(r2.Start, r2.Start);
                            }
                        }
                        #endregion

                        #region 补CC
                        foreach (Range range in noNeedLockLst)
                        {
                            using (ContentControls ccs = range.ContentControls)
                            {
                                foreach (ContentControl cc in ccs)
                                {
                                    cc.LockContentControl = true;
                                    cc.LockContents = false;
                                }
                            }
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 复制表格行
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DuplicateTupleRows(this ContentControl tupleCC, DuplicateBlockPosition position, int count = 1)
        {
            // Both scopes are disposed when the method ends, after the finally block has relocked
            // the table's controls.
            using (new TurnOffContentControlAddFobidden())
            using (new ProcessTimer(typeof(Logger.LogHelper), string.Format("复制表格行x{0}", count)))
            {
                // 原理： 原理：添加N行->复制表格行元素批量粘贴模板框架

                using (Range tupleRange = tupleCC.Range)
                {
                    Document doc = tupleRange.Document;
                    Table table = tupleRange.Tables[1];

                    // 解锁表格内部所以内容控件，稍后恢复
                    var ccLockInfos = UnlockTableCCs(table);

                    // Defaults to 1 so the finally block can still build ranges if an exception
                    // comes before the real index is read.
                    int selRowIndex = 1;

                    try
                    {
                        int rowCount = table.Rows.Count;
                        // Row index of the tuple control's first cell, i.e. the row being
                        // duplicated.
                        selRowIndex = tupleRange.Cells[1].RowIndex;

                        // 第1步：添加复制份数相同行数的空行
                        tupleRange.Select();
                        using (Selection ss = doc.Application.Selection)
                        {
                            // Inserts count empty rows above the selected row; for example, with
                            // selRowIndex 3 and count 2, rows 3 and 4 are blank and the original
                            // row moves to 5.
                            ss.InsertRowsAbove(count);
                        }

                        // 第2步：给新增的行中逐行添加框架元素
                        Range range = tupleRange.Duplicate;
                        range.Expand(WdUnits.wdRow);
                        for (int i = 0; i < count; i++)
                        {
                            // Each new row, from selRowIndex to selRowIndex + count − 1, receives
                            // the original row's formatted text.
                            int index = selRowIndex + i;
                            Range rr = GetRowRange(table, index);
                            rr.FormattedText = range.FormattedText;
                        }

                        // 第3步：删除原框架
                        int rowIndex2 = tupleRange.Cells[1].RowIndex;//注：当框架被删除后，它的Range值丢失，需预先仔取
                        // Index of the last copied row; with selRowIndex 3 and count 2 it is 4.
                        int finalRowIndev = selRowIndex + count - 1;
                        // Deletes the rows strictly between the last copy and the row the original
                        // control now sits in; with finalRowIndev 4, that is rows 5 to rowIndex2 −
                        // 1. It is skipped when GetRowsRange cannot find both bounds.
                        Range delCCRange = GetRowsRange(table, finalRowIndev + 1, rowIndex2 - 1);
                        if (delCCRange != null)
                            delCCRange.Rows.Delete();

                        // 第4步：清理遗留的数据元素；清理的范围为从selRowIndex到finalRowIndex
                        Range noclearRange = null;
                        // Above clears the count copies and leaves the original row's data in the
                        // last row. Below keeps the data in the first row and clears the next count
                        // rows, including the original, so the blank rows stand below it.
                        if (position == DuplicateBlockPosition.Above)
                        {
                            // With selRowIndex 3 and count 2, rows 3 to 4 are cleared.
                            noclearRange = GetRowsRange(table, selRowIndex, finalRowIndev);
                        }
                        else
                        {
                            // With selRowIndex 3 and count 2, rows 4 to 5 are cleared.
                            noclearRange = GetRowsRange(table, selRowIndex + 1, finalRowIndev + 1);
                        }
                        if (noclearRange != null)
                            ClearRange(noclearRange);

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed; the finally block still runs the
                        // relock.
                        Logger.LogHelper.LogErrMsg(ex, "添加行TupleRows失败，启用一行扩散一行方案");
                    }
                    finally
                    {
                        try
                        {
                            Range allRange = null;
                            Range addedRow = null;
                            try
                            {
                                // allRange is the original control's row and serves as the
                                // template for positional relocking; addedRow spans rows
                                // selRowIndex to selRowIndex + count inclusive, which is count + 1
                                // rows.
                                allRange = tupleRange.Duplicate;
                                allRange.Expand(WdUnits.wdRow);
                                addedRow = GetRowsRange(table, selRowIndex, selRowIndex + count);
                            }
                            catch { }
                            // If either range could not be built it stays null, and RelockTableCCs
                            // then matches only by ID and tag; any exception from relocking is
                            // swallowed.
                            RelockTableCCs(table, ccLockInfos, allRange, addedRow);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// 解锁表格内部内容控件
        /// </summary>
        static List<CCLockInfo> UnlockTableCCs(Table table)
        {
            // 找到所有表数据CC，暂时解锁
            List<CCLockInfo> ccLockInfos = new List<CCLockInfo>();
            // Walks every content control inside the table, including those in rows other than the
            // tuple's, in the collection's order; a table with no controls gives an empty list.
            using (Range r = table.Range)
            {
                foreach (ContentControl cc in r.ContentControls)
                {
                    CCLockInfo info = new CCLockInfo() { CCId = cc.ID, Tag = cc.Tag, LockCC = cc.LockContentControl, LockContents = cc.LockContents };
                    ccLockInfos.Add(info);
                    // Flags are cleared only after they are recorded, so the snapshot holds the
                    // original state.
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
            }
            return ccLockInfos;
        }

        /// <summary>
        /// 重新锁定表格内部内容控件
        /// </summary>
        static void RelockTableCCs(Table table, List<CCLockInfo> ccLockInfos, Range tupleCCRange, Range addedRowsRange)
        {
            using (new CustomRecord("重锁"))
            {
                using (Range rr = table.Range)
                {
                    // Copies the controls to a list so the count can be compared with hadFix after
                    // the loop.
                    List<ContentControl> ccs = rr.ContentControls.ToList();
                    List<ContentControl> hadFix = new List<ContentControl>();
                    foreach (ContentControl cc in ccs)
                    {
                        // Tries the ID first; a control with no ID match but a non-null Tag takes
                        // the flags of the first recorded control with the same Tag.
                        CCLockInfo info = ccLockInfos.FirstOrDefault(c => c.CCId == cc.ID);
                        if (info == null && cc.Tag != null)
                            info = ccLockInfos.FirstOrDefault(c => c.Tag == cc.Tag);
                        if (info != null)
                        {
                            try
                            {
                                cc.LockContentControl = info.LockCC;
                                cc.LockContents = info.LockContents;
                            }
                            catch { }
                            // Counted as handled even if setting the flags threw, so only controls
                            // with no match at all trigger the positional repair.
                            hadFix.Add(cc);
                        }
                    }

                    // 如果此时内部还不相等：修补；原理：在行cc范围里找，框架范围里找
                    if (ccs.Count != hadFix.Count
                        && tupleCCRange != null
                        && addedRowsRange != null)
                    {
                        // Template flags come from the original row's controls in their current
                        // state, which the first pass has already restored where they matched.
                        List<CCLockInfo> keyCells = new List<CCLockInfo>();
                        foreach (ContentControl cc in tupleCCRange.ContentControls)
                        {
                            CCLockInfo info = new CCLockInfo() { CCId = cc.ID, Tag = cc.Tag, LockCC = cc.LockContentControl, LockContents = cc.LockContents };
                            keyCells.Add(info);
                        }
                        foreach (Row row in addedRowsRange.Rows)
                        {
                            using (Range range = row.Range)
                            {
                                ContentControls ccs2 = range.ContentControls;
                                // Only rows with exactly as many controls as the template are
                                // patched, control i getting template entry i − 1 (the COM
                                // collection is 1-based, the list 0-based); for example, a row
                                // with 3 controls and a template with 3 entries.
                                if (ccs2.Count == keyCells.Count)
                                {
                                    for (int i = 1; i <= ccs2.Count; i++)
                                    {
                                        try
                                        {
                                            ccs2[i].LockContentControl = keyCells[i - 1].LockCC;
                                            ccs2[i].LockContents = keyCells[i - 1].LockContents;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除行元素数据
        /// </summary>
        /// <param name="selRange"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearRange(Range selRange)
        {
            using (new CustomRecord("清除选区"))
            {
                try
                {
                    // A collapsed range has nothing to clear.
                    if (selRange.Start == selRange.End)
                    {
                        return;
                    }
                    // Without a mapping for the document, no tag can be checked, so nothing is
                    // cleared.
                    Mapping xbrlMapping = DocumentInfo.Get(selRange.Document).Mapping;
                    if (xbrlMapping == null)
                    {
                        return;
                    }

                    ContentControls ccs = selRange.ContentControls;

                    for (int i = 1; i <= ccs.Count; i++)
                    {
                        ContentControl cc = ccs[i];
                        string tag = cc.Tag;

                        if (string.IsNullOrEmpty(tag))
                            continue;

                        // Only controls whose tag starts with the Item type name
                        // (case-insensitive) and resolves to a mapping element are emptied; tuple
                        // and other controls keep their content.
                        if (tag.StartsWith(MappingElementType.Item.ToString(), StringComparison.OrdinalIgnoreCase)
                            && xbrlMapping.GetMappingById(tag) != null)
                        {
                            WordHelper.SetContentControlValue(cc, string.Empty);
                            continue;
                        }

                    }

                    // Table cells mapped to items are cleared as well, but only those whose range
                    // lies inside selRange; cells without an ItemMapping are skipped.
                    Tables tables = selRange.Tables;
                    for (int j = 1; j <= tables.Count; j++)
                    {
                        Table table = tables[j];
                        var ss = MappingUtils.GetCellMappings(table, xbrlMapping);
                        foreach (var item in ss)
                        {
                            if (item.ItemMapping != null)
                            {
                                using (Range range = item.Cell.Range)
                                {
                                    if (range.InRange(selRange))
                                    {
                                        WordHelper.SetCellValue(item.Cell, string.Empty, true, true);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and their message is shown to the user; nothing is
                    // rethrown.
                    Logger.LogHelper.LogErrMsg(ex);
                    MessageBoxHelper.Show(ex.Message);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Range GetRowRange(Table table, int rowIndex)
        {
            Range range = null;
            try
            {
                // Direct row access; if it throws, the fallback scans the cells for the first one
                // in that row and widens it to the whole row. The result is null when no cell
                // matches.
                range = table.Rows[rowIndex].Range;
            }
            catch
            {
                foreach (Cell cell in table.Range.Cells)
                {
                    if (cell.RowIndex == rowIndex)
                    {
                        range = cell.Range;
                        range.Expand(WdUnits.wdRow);
                        break;
                    }
                }
            }
            return range;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Range GetRowsRange(Table table, int startRowIndex, int endRowIndex)
        {
            Range range = null;
            try
            {
                // Spans from the start of startRowIndex's row to the end of endRowIndex's row;
                // table.Range only supplies a range object, which is then narrowed to that span.
                int start = table.Rows[startRowIndex].Range.Start;
                int end = table.Rows[endRowIndex].Range.End;
                range = table.Range;
                range.SetRange(start, end);
            }
            catch
            {
                // -1 marks a bound not yet found; when start and end are the same row, one cell
                // sets both, and the scan stops once both are known.
                int start = -1;
                int end = -1;
                foreach (Cell cell in table.Range.Cells)
                {
                    if (cell.RowIndex == startRowIndex)
                    {
                        range = cell.Range;
                        range.Expand(WdUnits.wdRow);
                        start = range.Start;
                    }
                    if (cell.RowIndex == endRowIndex)
                    {
                        range = cell.Range;
                        range.Expand(WdUnits.wdRow);
                        end = range.End;
                    }

                    if (start != -1 && end != -1)
                        break;
                }

                // Returns null unless both rows were found in the cell scan.
                if (start != -1 && end != -1)
                {
                    range.SetRange(start, end);
                }
                else
                {
                    range = null;
                }
            }

            return range;
        }

        /// <summary>
        /// 复制段落（从指定元素下方/元素上方开始插入）
        /// </summary>
        /// <param name="tupleCC"></param>
        /// <param name="position"></param>
        /// <param name="count"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DuplicateTupleParas(this ContentControl tupleCC, DuplicateBlockPosition position, int count = 1)
        {
            using (new TurnOffContentControlAddFobidden())
            using (new ProcessTimer(typeof(Logger.LogHelper), string.Format("复制段落x{0}", count)))
            {
                // The tuple control's own lock is lifted while the copies are inserted and
                // restored at the end of the method.
                bool oldLockSate = tupleCC.LockContentControl;
                tupleCC.LockContentControl = false;
                using (Range range = tupleCC.Range)
                {
                    // The building block is chosen by the tuple control's tag, so the copies are
                    // the same tuple.
                    BuildingBlock bb = GetBuildingBlockByCC(range.Document, tupleCC);
                    if (bb == null)
                        return;
                    // tempR tracks where the next copy goes; after each successful insert it
                    // becomes the range of the block just inserted.
                    Range tempR = range;
                    for (int i = 0; i < count; i++)
                    {
                        Range r;
                        if (position == DuplicateBlockPosition.Below)
                        {
                            // On the first Below pass, an empty paragraph is added after the
                            // paragraph following the tuple before the insertion paragraph is
                            // added; numbering is removed from each new paragraph so the copies do
                            // not pick up list numbers.
                            if (i == 0)
                            {
                                // 先第一行下移一行
                                tempR = tempR.Next(WdUnits.wdParagraph);
                                tempR.InsertParagraphAfter();
                                Range r2 = tempR.Paragraphs.Last.Range;
                                r2.ListFormat.RemoveNumbers();
                            }
                            tempR.InsertParagraphAfter();
                            r = tempR.Paragraphs.Last.Range;
                            r.ListFormat.RemoveNumbers();
                        }
                        else
                        {
                            // For Above, tempR is widened to its paragraph, and the range just
                            // before it via Previous() becomes the place where a new empty
                            // paragraph is added.
                            tempR.Expand(WdUnits.wdParagraph);
                            tempR = tempR.Previous();
                            tempR.InsertParagraphAfter();
                            r = tempR.Paragraphs.Last.Range;
                            r.ListFormat.RemoveNumbers();
                        }

                        // Collapses to the end of the new paragraph and inserts the block there;
                        // if the insert throws, tempR keeps its previous value, and the next pass
                        // works from there.
                        r.SetRange(r.End, r.End);
                        try
                        {
                            tempR = bb.Insert(r, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex);
                        }
                    }
                    // Removes a lone paragraph mark left right after the last inserted block.
                    Range redundantPara = tempR.Next();
                    if (redundantPara.Text == "\r")
                    {
                        redundantPara.Delete();
                    }
                }
                tupleCC.LockContentControl = oldLockSate;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DuplicateSubstituteTupleParas(ContentControl tupleCC, string substituteTupleId, DuplicateBlockPosition position, int count)
        {
            using (new TurnOffContentControlAddFobidden())
            using (new ProcessTimer(typeof(Logger.LogHelper), string.Format("复制段落x{0}", count)))
            {
                bool oldLockSate = tupleCC.LockContentControl;
                tupleCC.LockContentControl = false;
                using (Range range = tupleCC.Range)
                {
                    // Same steps as DuplicateTupleParas, except that the block inserted is the one
                    // named by substituteTupleId rather than the one named by the tuple control's
                    // tag.
                    BuildingBlock bb = GetBuildingBlockByMappingId(range.Document, substituteTupleId);
                    if (bb == null)
                        return;
                    Range tempR = range;
                    for (int i = 0; i < count; i++)
                    {
                        Range r;
                        if (position == DuplicateBlockPosition.Below)
                        {
                            if (i == 0)
                            {
                                // 先第一行下移一行
                                tempR = tempR.Next(WdUnits.wdParagraph);
                                tempR.InsertParagraphAfter();
                                Range r2 = tempR.Paragraphs.Last.Range;
                                r2.ListFormat.RemoveNumbers();
                            }
                            tempR.InsertParagraphAfter();
                            r = tempR.Paragraphs.Last.Range;
                            r.ListFormat.RemoveNumbers();
                        }
                        else
                        {
                            tempR.Expand(WdUnits.wdParagraph);
                            tempR = tempR.Previous();
                            tempR.InsertParagraphAfter();
                            r = tempR.Paragraphs.Last.Range;
                            r.ListFormat.RemoveNumbers();
                        }

                        r.SetRange(r.End, r.End);
                        try
                        {
                            tempR = bb.Insert(r, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex);
                        }
                    }
                    Range redundantPara = tempR.Next();
                    if (redundantPara.Text == "\r")
                    {
                        redundantPara.Delete();
                    }
                }
                tupleCC.LockContentControl = oldLockSate;
            }
        }

        /// <summary>
        /// 通过内容控件获取知道其内容的整块
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="contentControl"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static BuildingBlock GetBuildingBlockByCC(Document wordDoc, ContentControl contentControl)
        {
            // The control's Tag is the mapping ID; an empty tag returns null, which makes every
            // caller stop before inserting anything.
            string tupleId = contentControl.Tag;
            if (string.IsNullOrEmpty(tupleId))
            { 
                return null;
            }
            return GetBuildingBlockByMappingId(wordDoc, tupleId);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            // Removes every occurrence of "Tuple." from the ID, so for example "Tuple.X" becomes
            // "X".
            mappingId = mappingId.Replace(MappingElementType.Tuple + ".", "");

            // IDs containing the Counter type name are reduced to their last dot-separated
            // segment, so "Counter.X" becomes "X".
            if (mappingId.Contains(MappingElementType.Counter.ToString()))
            {
                mappingId = mappingId.Split('.').Last();
            }
            ReportConfig reportConfig = DocumentInfo.Get(wordDoc).Config;
            // The template is ReportConfig\<WordTemplateFileName> under the folder of the running
            // DLL; the block is looked up there by the reduced ID.
            string path = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "ReportConfig", reportConfig.WordTemplateFileName);
            return WordHelper.GetBuildingBlock(wordDoc, mappingId, path);
        }

        /// <summary>
        /// 是否属于 XBRL 元组中最后一个块
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsLastTuple(ContentControl tupleCC)
        {
            using (Range range = tupleCC.Range)
            {
                Document doc = range.Document;
                string tag = tupleCC.Tag;
                // Starts with every control in the document that carries the same tag.
                List<ContentControl> ccs = doc.SelectContentControlsByTag(tag).ToList();
                Mapping mapping = DocumentInfo.Get(doc).Mapping;
                Tuple t2 = mapping.GetMappingById(tag) as Tuple;
                // For a tuple in a switch group with a set case, controls of the group's other
                // cases are added, so alternative cases count as siblings.
                if (!string.IsNullOrEmpty(t2.SwitchGroup) && !string.IsNullOrEmpty(t2.SwitchCase))
                {
                    var keys = GetSubstituteTupleIds(t2.SwitchGroup, t2.SwitchCase, mapping);
                    foreach (var key in keys)
                    {
                        ContentControls cs = doc.SelectContentControlsByTag(key);
                        ccs.AddRange(cs);
                    }
                }
                // One or no instance in the whole document means this is the last one.
                if (ccs.Count <= 1)
                    return true;

                // With several instances and no ancestor tuple to narrow the search, the result is
                // false.
                Tuple parentTuple = MappingUtils.TryGetAncestorTuple(t2.Parent);
                if (parentTuple == null)
                    return false;
                ContentControls parentTupleCCs = doc.SelectContentControlsByTag(parentTuple.Id);
                ContentControl parentTupleCC = null;
                foreach (ContentControl cc in parentTupleCCs)
                {
                    // Picks the first control of the ancestor tuple whose range contains this
                    // control's range.
                    if (range.InRange(cc.Range))
                    {
                        parentTupleCC = cc;
                        break;
                    }
                }
                if (parentTupleCC == null)
                    return false;

                Range parentRange = parentTupleCC.Range;
                int num = 0;
                // Counts the instances inside that ancestor only; for example, with 3 in the
                // document but 1 inside this parent, the result is true.
                foreach (ContentControl cc in ccs)
                {
                    if (cc.Range.InRange(parentRange))
                        num++;
                }

                return num <= 1;
            }
        }

        /// <summary>
        /// 获取替代组的元组
        /// </summary>
        /// <param name="switchGroup"></param>
        /// <param name="switchCase"></param>
        /// <returns>替代元组ID</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetSubstituteTupleIds(string switchGroup, string switchCase, Mapping mapping)
        {
            // Returns the IDs of tuples in the same SwitchGroup whose SwitchCase differs, so
            // tuples of the given case are excluded; the list is empty when no other cases exist.
            return mapping.GetMappingElements<Tuple>().Where(
                t => t.SwitchGroup == switchGroup
                && t.SwitchCase != switchCase).Select(t => t.Id).ToList();
        }

        /// <summary>
        /// 删除元祖
        /// </summary>
        /// <param name="tupleCC"></param>
        /// <param name="tupleType"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteTuple(this ContentControl tupleCC, TupleType tupleType)
        {
            // Table-row tuples remove the row itself; any other tuple type removes only its
            // content control through WordHelper.DeleteContentControl.
            if (tupleType == TupleType.TableRow)
            {
                using (Range range = tupleCC.Range)
                {
                    try
                    {
                        // Row access can throw on tables with merged cells; the fallback clears
                        // the row's range, selects it again and removes it with a backspace.
                        WordHelper.DeleteRow(range.Rows[1]);
                    }
                    catch
                    {
                        range.Expand(WdUnits.wdRow);
                        WordHelper.DeleteRange(range);
                        range.Expand(WdUnits.wdRow);
                        range.Select();
                        range.Application.Selection.TypeBackspace();//原来解决由行变成文字，后来发现表格会在末尾添加空行
                    }
                }
            }
            else
            {
                WordHelper.DeleteContentControl(tupleCC);
            }
        }
    }
}
