/*
 * Drives a set of ribbon toggle buttons that set and reflect the vertical and horizontal alignment
 * of the selected table cells. On every Word selection change the handler samples the selection
 * into a cached SeletionInfo and invalidates its controls, so Word re-queries GetEnabled and
 * GetPressed, which read only that cache. A press writes the chosen pair of alignments to each
 * selected cell. Locked content controls are unlocked around that edit and relocked afterwards,
 * then the selection is resampled and the controls invalidated again. GetVisible does not use the
 * cache and asks Word directly whether the selection is inside a table.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GarteLix.Addin.RibbonHandlers
{
    internal class SetTableCellAlign : RibbonHandlerBase
    {
        /// <summary>
        /// Filled once in the constructor. The same array feeds RibbonIds and both invalidation
        /// loops, so a new button id must be added here to be refreshed.
        /// </summary>
        private string[] ids;

        /// <summary>
        /// 需要处理的ids
        /// </summary>
        public override string[] RibbonIds => ids;

        /// <summary>
        /// Snapshot of the last sampled selection. It is null before the first selection change and
        /// after a failed sample; in that case every button reads as disabled and unpressed.
        /// </summary>
        private SeletionInfo CurrentSelInfo;

        public SetTableCellAlign() : base()
        {
            // TableCellAlign has no case in SetCellAlignment or GetPressed, so it never shows
            // pressed and a press on it changes no cell.
            ids = new string[] { "TableCellAlign", "AlignTopLeft", "AlignMiddleLeft", "AlignBottomLeft", "AlignTopCenter", "AlignMiddleCenter", "AlignBottomCenter", "AlignTopRight", "AlignMiddleRight", "AlignBottomRight" };

            // The subscription keeps the cache in step as the user moves through the document.
            SelectionChangeHandler.OnSelectionChanged += SelectionChangeHandler_OnSelectionChanged;
        }

        private void SelectionChangeHandler_OnSelectionChanged(Selection obj)
        {
            // Resampling comes before invalidation so that the callbacks Word makes after the
            // invalidation see the new selection.
            GetSelectionInfo();

            // 刷新Enable状态
            foreach (var id in ids)
            {
                WordAddinBase.Instance.RibbonUI.InvalidateControl(id);
            }
        }

        /// <summary>
        /// Holder for one sample. GetPressed trusts the two alignment fields only when HasAnyCells
        /// and AllCellHasSaveAlignment are both true.
        /// </summary>
        private class SeletionInfo
        {
            /// <summary>
            /// 当前选择区域的开始点
            /// </summary>
            public int RangeStart;

            /// <summary>
            /// 当前选择区域的终止点
            /// </summary>
            public int RangeEnd;

            /// <summary>
            /// 是否存在任何选择的表格
            /// </summary>
            public bool HasAnyCells;

            /// <summary>
            /// 所有选中单元格对齐方式都是一致的
            /// </summary>
            public bool AllCellHasSaveAlignment;

            /// <summary>
            /// 垂直对齐方式
            /// </summary>
            public WdCellVerticalAlignment VerticalAlignment;

            /// <summary>
            /// 水平对齐方式
            /// </summary>
            public WdParagraphAlignment ParagraphAligment;
        }

        /// <summary>
        /// Rebuilds CurrentSelInfo from Word's current selection by walking its cells and comparing
        /// each cell's vertical and paragraph alignment with those of the first cell.
        /// </summary>
        private void GetSelectionInfo()
        {
            try
            {
                using (var selection = WordAddinBase.Instance.Application.Selection)
                {
                    using (var selCells = selection.Cells)
                    {
                        // The cache is replaced before the scan. An early return therefore leaves
                        // a fresh object with AllCellHasSaveAlignment false and the alignment
                        // fields at their defaults.
                        CurrentSelInfo = new SeletionInfo()
                        {
                            RangeStart = selection.Start,
                            RangeEnd = selection.End,
                            HasAnyCells = selCells.Any()
                        };

                        // Both stay null until the first cell is seen; that first cell sets the
                        // reference values every later cell must match.
                        WdCellVerticalAlignment? verticalAlign = null;
                        WdParagraphAlignment? paragraphAligment = null;

                        foreach (Cell cell in selCells)
                        {
                            var cellVerticalAlignment = cell.VerticalAlignment;
                            if (verticalAlign != null)
                            {
                                // The first mismatch ends the scan. For example, cells aligned
                                // top, top, bottom stop at the third cell and mark the selection
                                // as mixed, so no button shows pressed.
                                if (verticalAlign.Value != cellVerticalAlignment)
                                {
                                    CurrentSelInfo.AllCellHasSaveAlignment = false;
                                    return;
                                }
                            }
                            else
                            {
                                verticalAlign = cellVerticalAlignment;
                            }

                            // Horizontal alignment is read from the cell range's paragraph format,
                            // the same property SetCellAlignment writes.
                            var paragraphAlignment = cell.Range.ParagraphFormat.Alignment;
                            if (paragraphAligment != null)
                            {
                                if (paragraphAligment.Value != paragraphAlignment)
                                {
                                    CurrentSelInfo.AllCellHasSaveAlignment = false;
                                    return;
                                }
                            }
                            else
                            {
                                paragraphAligment = paragraphAlignment;
                            }
                        }

                        // Reached only when every cell matched the first one on both alignments.
                        CurrentSelInfo.AllCellHasSaveAlignment = true;
                        CurrentSelInfo.ParagraphAligment = paragraphAligment.Value;
                        CurrentSelInfo.VerticalAlignment = verticalAlign.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);

                // A failed sample clears the cache, which disables the buttons until the next
                // resample.
                CurrentSelInfo = null;
            }
        }

        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return null;
        }

        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            // Only a press into the down state acts; releasing a toggle button leaves the cells
            // alone and does not refresh anything.
            if (pressed == true)
            {
                SetCellAlignment(control.Id);

                // Resampling after the write lets the pressed states reflect the new alignment.
                GetSelectionInfo();

                // 刷新Enable状态
                foreach (var id in ids)
                {
                    WordAddinBase.Instance.RibbonUI.InvalidateControl(id);
                }
            }
        }

        /// <summary>
        /// 设置cell属性
        /// </summary>
        /// <param name="controlId"></param>
        private void SetCellAlignment(string controlId)
        {
            try
            {
                using (new PRILATO.Common.WordAddin.CustomRecord("设置表格对齐方式"))
                {
                    using (var selection = WordAddinBase.Instance.Application.Selection)
                    {
                        using (var selCells = selection.Cells)
                        {
                            // 取得选择范围内的对象，ContentControl
                            using (var selCCs = selection.Range.ContentControls)
                            {
                                // Records only the controls this method unlocked. The finally
                                // block relocks exactly those and leaves controls that were
                                // already unlocked as they were.
                                var tempUnlockedCC = new List<ContentControl>();
                                try
                                {
                                    // 解除被锁定的内容控件，避免Cell对应的ContentControl被锁定无法操作
                                    foreach (ContentControl item in selCCs)
                                    {
                                        if (item.LockContents)
                                        {
                                            try
                                            {
                                                // If unlocking fails, the error is swallowed and the
                                                // control is not added to the list, so it is not
                                                // relocked later.
                                                item.LockContents = false;
                                                tempUnlockedCC.Add(item);
                                            }
                                            catch { }
                                        }
                                    }

                                    // 选中区域的上一层内容控件对象
                                    var parentCC = selection.Range.ParentContentControl;
                                    // The enclosing content control is checked too, because the
                                    // selection can sit inside a control that the range's own
                                    // ContentControls collection may not list.
                                    if (parentCC != null && parentCC.LockContents)
                                    {
                                        try
                                        {
                                            parentCC.LockContents = false;
                                            tempUnlockedCC.Add(parentCC);
                                        }
                                        catch { }
                                    }

                                    // 处理表格
                                    foreach (Cell cell in selCells)
                                    {
                                        // A cell that rejects the change is skipped without
                                        // stopping the loop over the remaining cells.
                                        try
                                        {
                                            // Each id sets a vertical alignment (Top, Middle or
                                            // Bottom) and a paragraph alignment. The Left variants
                                            // write justified alignment, and GetPressed tests the
                                            // same pairs, so both switches must change together.
                                            switch (controlId)
                                            {
                                                case "AlignTopLeft":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
                                                    break;
                                                case "AlignMiddleLeft":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
                                                    break;
                                                case "AlignBottomLeft":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalBottom;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
                                                    break;
                                                case "AlignTopCenter":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                                                    break;
                                                case "AlignMiddleCenter":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                                                    break;
                                                case "AlignBottomCenter":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalBottom;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                                                    break;
                                                case "AlignTopRight":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                                                    break;
                                                case "AlignMiddleRight":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                                                    break;
                                                case "AlignBottomRight":
                                                    cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalBottom;
                                                    cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                                                    break;
                                                default:
                                                    // An id without a case, such as TableCellAlign,
                                                    // returns on the first cell, and the finally block
                                                    // still relocks any controls unlocked above.
                                                    return;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    throw ex;
                                }
                                finally
                                {
                                    // 锁定
                                    foreach (var cc in tempUnlockedCC)
                                    {
                                        // Relocking runs whether the edits succeeded or threw.
                                        // Each control has its own try, so one failure does not
                                        // leave the rest unlocked.
                                        try
                                        {
                                            cc.LockContents = true;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; OnRibbonAction still resamples the selection and
                // refreshes the buttons afterwards.
                LogHelper.LogErrMsg(ex);
            }
        }

        public override bool GetPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            // A null cache, a selection without cells or mixed alignments all report not pressed.
            if (CurrentSelInfo != null)
            {
                if (!CurrentSelInfo.HasAnyCells)
                {
                    return false;
                }

                if (!CurrentSelInfo.AllCellHasSaveAlignment)
                {
                    return false;
                }

                // A button shows pressed only when both cached alignments equal the pair it
                // writes. For example, cells that are vertically centred with centred paragraphs
                // light AlignMiddleCenter alone.
                switch (control.Id)
                {
                    case "AlignTopLeft":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalTop
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphJustify;
                    case "AlignMiddleLeft":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalCenter
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphJustify;
                    case "AlignBottomLeft":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalBottom
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphJustify;
                    case "AlignTopCenter":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalTop
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphCenter;
                    case "AlignMiddleCenter":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalCenter
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphCenter;
                    case "AlignBottomCenter":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalBottom
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphCenter;
                    case "AlignTopRight":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalTop
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphRight;
                    case "AlignMiddleRight":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalCenter
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphRight;
                    case "AlignBottomRight":
                        return CurrentSelInfo.VerticalAlignment == WdCellVerticalAlignment.wdCellAlignVerticalBottom
                            && CurrentSelInfo.ParagraphAligment == WdParagraphAlignment.wdAlignParagraphRight;
                }
            }

            return false;
        }

        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            // Enablement depends only on the cache, so it changes only after a selection change or
            // a press triggers resampling and invalidation.
            return CurrentSelInfo != null && CurrentSelInfo.HasAnyCells;
        }

        public override bool GetVisible(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                // 是否当前定位在表格中
                using (var selection = WordAddinBase.Instance.Application.Selection)
                {
                    // Information returns an object that is cast to bool. Any COM or cast failure
                    // falls to the catch and hides the controls.
                    if ((bool)selection.Information(WdInformation.wdWithInTable))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                ;
            }

            return false;
        }
    }
}
