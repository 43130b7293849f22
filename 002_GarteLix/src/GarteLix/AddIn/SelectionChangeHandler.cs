/*
 * Watches Word's selection changes and keeps track of which mapped XBRL item, tuple or section the
 * caret is on. When the caret leaves the content control or table cell recorded in the static
 * PreSelection, FormatAndSync reformats that value and syncs it to other places. ResetSelection
 * then releases the old PreSelection and resolves the new selection to an Item mapping through a
 * content control, a single table cell, or the chain of enclosing controls. Along the way it shows
 * or closes the floating menu for a wrapping tuple or section. Afterwards the resulting
 * PreSelection is broadcast as a SelectedMappingChangedMessage. RegisterEvent must run before
 * UnregisterEvent, because it stores the application object that both use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.GlobalHelperModules;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.WordAddin;
using GalaSoft.MvvmLight.Messaging;
using GarteLix.Addin.Messaging;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin
{
    /// <summary>
    /// Has only static members, so there is one PreSelection and one TurnOff flag shared by every
    /// open document in the Word process.
    /// </summary>
    class SelectionChangeHandler
    {
        /// <summary>
        /// Assigned only in RegisterEvent; UnregisterEvent reads it, so unregistering before
        /// registering would dereference null.
        /// </summary>
        private static Application wordApp;
        /// <summary>
        /// Item mapping resolved at the last selection change, or null when that selection did not
        /// resolve to an Item with a known concept. The next change formats it, then ResetSelection
        /// disposes it and replaces it.
        /// </summary>
        public static SelectionInfo PreSelection;

        /// <summary>
        /// While true, the selection handler returns at once. ResetSelection sets it around its own
        /// sel.MoveLeft call so that move does not re-enter the handler.
        /// </summary>
        public static bool TurnOff;

        /// <summary>
        /// Backing delegate for OnSelectionChanged, invoked with the raw Selection before any
        /// formatting. Subscribers are not called when screen updating is off or TurnOff is set.
        /// </summary>
        private static Action<Selection> _selectionChanged;
        public static event Action<Selection> OnSelectionChanged
        {
            add { _selectionChanged += value; }
            remove { _selectionChanged -= value; }
        }

        /// <summary>
        /// Stores the application and hooks the window selection event. Calling it twice adds the
        /// handler twice, so each change would then be processed twice.
        /// </summary>
        public static void RegisterEvent()
        {
            LogHelper.LogDebugMsg("注册文档选择事件");
            wordApp = GlobalModule.Application;
            wordApp.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;
        }

        /// <summary>
        /// Relies on wordApp set by RegisterEvent.
        /// </summary>
        public static void UnregisterEvent()
        {
            LogHelper.LogDebugMsg("解除文档选择事件");
            wordApp.WindowSelectionChangeEvent -= Application_WindowSelectionChangeEvent;
        }

        /// <summary>
        /// Order matters: guard checks, subscriber callbacks, formatting of the previous item,
        /// resolving the new selection, then the message. The message therefore carries the new
        /// PreSelection, which may be null.
        /// </summary>
        private static void Application_WindowSelectionChangeEvent(Selection sel)
        {
            // Both the outer logger and the inner timers report under the "Word Event" label.
            using (var logger = new ProxyCountLogger("Word Event", ProxyCountLogger.Option.WhenCountIncreased))
            {
                // Selection moves made while screen updating is off are ignored entirely;
                // PreSelection stays as it was for the next processed change.
                if (!WordAddinBase.Instance.Application.ScreenUpdating)
                    return;

                if (TurnOff)
                    return;

                if (_selectionChanged != null)
                    _selectionChanged(sel);

                using (ProcessTimer timer = new ProcessTimer(logger, "Word Event", 0))
                {
                    // 检查是否是在同一个 ContentControl 或 TableCell中，否则的话，检查之前的更改并整体格式化，然后再检查之后的更改
                    if (PreSelection != null)
                    {
                        // Despite its name, the flag becomes true when the new caret start falls
                        // outside the previously recorded range, and only then is the old value
                        // formatted.
                        bool isSameRange = false;
                        // Only the start of the new selection is tested, so a selection that
                        // begins inside the old range counts as staying there.
                        int start = sel.Start;

                        // A recorded content control takes precedence over a recorded cell.
                        // ResetSelection fills only one of the two for any PreSelection it
                        // creates.
                        if (PreSelection.SelectedContentControl != null)
                        {
                            try
                            {
                                // Content-control bounds are inclusive at End. For a range
                                // 100..120, a new start of 120 stays inside (no format), while 121
                                // is outside.
                                using (var range = PreSelection.SelectedContentControl.Range)
                                {
                                    if (start < range.Start || start > range.End)
                                        isSameRange = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A COM failure while reading the range is logged and leaves the
                                // flag false, so no formatting happens.
                                LogHelper.LogErrMsg(ex);
                            }
                        }
                        else if (PreSelection.SelectedCell != null)
                        {
                            try
                            {
                                // For a cell, End itself counts as outside (start >= End), unlike
                                // the content-control test above.
                                using (var range = PreSelection.SelectedCell.Range)
                                {
                                    if (start < range.Start || start >= range.End)
                                        isSameRange = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogErrMsg(ex);
                            }
                        }

                        // Formatting happens before ResetSelection disposes PreSelection, because
                        // FormatAndSync still needs its COM objects.
                        if (isSameRange)
                            FormatAndSync(PreSelection);
                    }

                    // 整体格式化后，重新选择当前的
                    using (new ProcessTimer(logger, "Word Event", 0))
                        ResetSelection(sel);

                    // 通知选中映射变更
                    Messenger.Default.Send(new SelectedMappingChangedMessage() { SelectionInfo = PreSelection});
                }
            }
        }

        /// <summary>
        /// Disposes the previous PreSelection, then sorts the new selection into one of three
        /// cases: a content control found in or around it, a single table cell, or neither. In each
        /// case it looks for an Item mapping and a wrapping tuple or section. The selection object
        /// is disposed whenever neither a new PreSelection nor a shown menu keeps it. Every
        /// exception is swallowed by the outer catch.
        /// </summary>
        private static void ResetSelection(Selection sel)
        {
            try
            {
                if (PreSelection != null)
                {
                    try
                    {
                        // A disposal failure is logged, and PreSelection is cleared regardless, so
                        // a stale object is never reused.
                        PreSelection.Dispose();
                    }
                    catch (Exception ex) 
                    {
                        LogHelper.LogErrMsg(ex);
                    }
                    PreSelection = null;
                }

                var wordDoc = sel.Document;
                // A document without a mapping has nothing to track: any menu is closed and the
                // selection is released.
                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                if (mapping == null)
                {
                    WpfParts.Run(() => FloatingMenu.CloseMenu(wordDoc));
                    sel.Dispose();
                    return;
                }

                bool hasMenu = false;

                using (Range range = sel.Range)
                {
                    bool isSelectedOneCell = false;
                    try
                    {
                        // Reading Cells can throw when the range is outside a table; the empty
                        // catch then leaves isSelectedOneCell false.
                        if (range.Cells.Count == 1)
                            isSelectedOneCell = true;
                    }
                    catch { }

                    ContentControl parentControl = null;
                    try
                    {
                        // The failure is likewise swallowed, leaving parentControl null when the
                        // range has no enclosing control.
                        parentControl = range.ParentContentControl;
                    }
                    catch { }

                    // Leaves early unless the selection is one cell, contains exactly one content
                    // control, or sits inside a control.
                    if (!isSelectedOneCell && range.ContentControls.Count != 1 && parentControl == null)
                    {
                        WpfParts.Run(() => FloatingMenu.CloseMenu(wordDoc));
                        sel.Dispose();
                        return;
                    }

                    // Falls back to the nearest enclosing control when the selection holds none.
                    // That fallback prefers the nearest control whose Tag starts with the Item
                    // prefix; otherwise it accepts a plain control only when a single cell is
                    // selected and the control lies inside that cell.
                    ContentControl contentControl = range.GetSelectedFirstContentControl();
                    if (contentControl == null)
                    {
                        ContentControl nearestContentControl = sel.GetParentControl();
                        if (nearestContentControl != null)
                        {
                            ContentControl ancestorCc = TryGetAncestorCHBXWrappingCC(nearestContentControl);
                            if (ancestorCc != null)
                            {
                                contentControl = ancestorCc;
                            }
                            else 
                            {
                                if (isSelectedOneCell && nearestContentControl.Range.InRange(sel.Cells[1].Range))
                                    contentControl = nearestContentControl;
                            }
                        }
                    }

                    if (contentControl != null)
                    {
                        // Shows the menu for a wrapping tuple or qualifying section. hasMenu then
                        // stops the branches below from disposing sel, which the menu path keeps.
                        hasMenu = GetWrappingSection(sel, mapping);

                        XBRLKernel.Element concept = null;
                        // When the tag has the Item prefix but maps to no Item, the first
                        // check-box control nested inside is used instead, and its own tag is
                        // looked up.
                        Item itemMapping = mapping.GetMappingById(contentControl.Tag) as Item;
                        if (itemMapping == null && contentControl.Tag != null && contentControl.Tag.StartsWith(MappingElementType.Item.ToString()))
                        {
                            using (var ccs = contentControl.Range.ContentControls)
                            {
                                foreach (var cc in ccs)
                                {
                                    if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                                    {
                                        contentControl = cc;
                                        // Called with sel, as at the other points where a kept
                                        // control is bound to the selection.
                                        WordHelper.ResetParentObject(contentControl, sel);
                                        itemMapping = mapping.GetMappingById(contentControl.Tag) as Item;
                                        break;
                                    }
                                }
                            }
                        }

                        if (itemMapping != null)
                        {
                            // An Item whose concept is missing from the taxonomy produces no
                            // PreSelection, so nothing is formatted for it later.
                            concept = mapping.Taxonomy.GetElement(itemMapping.Concept);
                            if (concept != null)
                            {
                                // Value holds the raw text at selection time; FormatAndSync
                                // compares against it to decide whether an unchanged formatted
                                // value still needs syncing. The code after this detaches the
                                // control and the document from their NetOffice parents, disposes
                                // the selection's other children, and attaches the control under
                                // sel. As a result, the kept control's lifetime follows the
                                // Selection stored here.
                                PreSelection = new SelectionInfo()
                                {
                                    ItemMapping = itemMapping,
                                    Mapping = mapping,
                                    Concept = concept,
                                    SelectedContentControl = contentControl,
                                    Value = contentControl.Range.Text,
                                    Selection = sel,
                                    WordDoc = wordDoc
                                };

                                // 解绑关系
                                ((COMObject)contentControl.ParentObject).RemoveChildObject(contentControl);
                                ((COMObject)wordDoc.ParentObject).RemoveChildObject(wordDoc);
                                ((COMObject)sel).DisposeChildInstances();
                                ((COMObject)wordDoc).DisposeChildInstances();

                                // 绑定关系到 PreSelection
                                ((COMObject)sel).AddChildObject(contentControl);
                                ((COMObject)contentControl).ParentObject = sel;

                            }
                            else if(!hasMenu)
                            {
                                // Nothing holds the selection here (no PreSelection, no menu), so
                                // it is released now.
                                sel.Dispose();
                            }
                        }
                        else if(!hasMenu)
                        {
                            sel.Dispose();
                        }
                    }
                    else if (isSelectedOneCell)
                    {
                        try
                        {
                            var tables = range.Tables;
                            // A single cell whose range has no table, or a failure while checking,
                            // closes the menu and ends processing.
                            if (!tables.Any())
                            {
                                WpfParts.Run(() => FloatingMenu.CloseMenu(wordDoc));
                                sel.Dispose();
                                return;
                            }
                        }
                        catch
                        {
                            WpfParts.Run(() => FloatingMenu.CloseMenu(wordDoc));
                            sel.Dispose();
                            return;
                        }

                        Placeholder placeholder = null;
                        Tuple tuple = null;
                        Item itemMapping = null;
                        ContentControl ccTuple = null;
                        Cell cellPlaceholder = null;
                        // From here on, the first table and first cell of the range are used.
                        Table table = range.Tables[1];
                        Cell selectedCell = range.Cells[1];
                        int colIndex = selectedCell.ColumnIndex;
                        int rowIndex = selectedCell.RowIndex;
                        // In a non-uniform table, rows can have different column counts.
                        // adjColIndex maps the cell's column through the per-document cache so it
                        // can be compared with columns in other rows; in uniform tables the raw
                        // index is used.
                        int adjColIndex = colIndex;
                        UnuniformedTableCache ununiformedTableCache = null;
                        if (!table.Uniform)
                        {
                            ununiformedTableCache = UnuniformedTableCache.Get(wordDoc);
                            adjColIndex = ununiformedTableCache.GetTableCache(table).GetAdjColIndex(rowIndex, colIndex);
                        }

                        // Expanding to the whole row lets one pass find both a placeholder to the
                        // left of the selected cell and a tuple that starts on this row.
                        Range toFindPlaceholderRange = selectedCell.Range;
                        toFindPlaceholderRange.Expand(WdUnits.wdRow);
                        using(var ccs = toFindPlaceholderRange.ContentControls)
                        foreach (var cc in ccs)
                        {
                            var ccTag = cc.Tag;
                            if (ccTag == null)
                                continue;

                            if (ccTag.StartsWith(MappingElementType.Placeholder.ToString()))
                            {
                                using (var cells = cc.Range.Cells)
                                {
                                    if (cells.Count == 1)
                                    {
                                        var cellP = cells[1];

                                        // A placeholder qualifies only if it occupies one cell, in
                                        // the same row, left of the selection. A later match in
                                        // the enumeration replaces an earlier one.
                                        if (cellP.RowIndex == rowIndex && cellP.ColumnIndex < colIndex)
                                        {
                                            placeholder = mapping.GetMappingById(ccTag) as Placeholder;
                                            cellPlaceholder = cellP;
                                            WordHelper.ResetParentObject(cellP, range); 
                                        }
                                    }
                                }
                            }

                            // 重复节点
                            else if (ccTag.StartsWith(MappingElementType.Tuple.ToString()) && rowIndex == (int)cc.Range.Information(WdInformation.wdStartOfRangeRowNumber))
                            {
                                // Tuples count only when their range starts on the selected row.
                                // The matching control is detached from its parent and its child
                                // instances are disposed before it is handed to the menu.
                                Tuple tpl = mapping.GetMappingById(ccTag) as Tuple;
                                if (tpl != null)
                                {
                                    tuple = tpl;
                                    ccTuple = cc;
                                    ((COMObject)ccTuple.ParentObject).RemoveChildObject(ccTuple);
                                    ccTuple.DisposeChildInstances();
                                }
                            }
                        }

                        // Candidate items come from the tuple first; otherwise they come from the
                        // placeholder's parent, if it has one.
                        List<MappingElementBase> children = null;
                        if (tuple != null)
                        {
                            children = tuple.Children;
                        }
                        else if (placeholder != null && placeholder.Parent != null)
                        {
                            children = placeholder.Parent.Children;
                        }

                        // 查找占位符下的 Item
                        if (children != null)
                        {
                            Range rgTable = table.Range;
                            // An Item qualifies under one of two rules, and a placeholder, when
                            // present, also restricts the search to items whose PlaceholderX
                            // equals its Id. With PlaceholderY, a control carrying that tag must
                            // lie in this table at the same adjusted column (e.g. a header control
                            // at column 3 matches a selected cell at column 3). Without it, the
                            // selected cell must sit just right of the placeholder (placeholder
                            // column 2, selected column 3).
                            foreach (var child in children)
                            {
                                Item item = child as Item;
                                if (item != null)
                                {
                                    if (placeholder != null)
                                    {
                                        if (item.PlaceholderX != placeholder.Id)
                                            continue;
                                    }

                                    if (!string.IsNullOrEmpty(item.PlaceholderY))
                                    {
                                        foreach (ContentControl cc in wordDoc.SelectContentControlsByTag(item.PlaceholderY))
                                        {
                                            using (var rgCc = cc.Range)
                                            {
                                                int colIdxCc = rgCc.Cells[1].ColumnIndex; 
                                                if (ununiformedTableCache != null)
                                                {
                                                    colIdxCc = ununiformedTableCache.GetAdjustedColIndex(cc, colIdxCc);
                                                }

                                                if (rgCc.InRange(rgTable) && colIdxCc == adjColIndex)
                                                {
                                                    itemMapping = item;
                                                    // This break leaves only the control loop; the check
                                                    // below then stops the outer item loop.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if(cellPlaceholder != null)
                                    {
                                        if(colIndex == cellPlaceholder.ColumnIndex + 1)
                                        {
                                            itemMapping = item;
                                        }
                                    }
                                }

                                if (itemMapping != null)
                                    break;
                            }
                        }

                        if (tuple != null)
                        {
                            // Start and End are read before any move, so the caret test uses the
                            // position the user chose.
                            int start = sel.Start;
                            int end = sel.End;
                            int tupleEnd = ccTuple.Range.End;

                            // A collapsed caret past the tuple's end (e.g. tupleEnd 200, caret
                            // 201) is moved one step left. TurnOff makes the selection event
                            // raised by that move return early.
                            if (start == end && start > tupleEnd)
                            {
                                TurnOff = true;
                                try
                                {
                                    sel.MoveLeft();
                                }
                                finally
                                {
                                    TurnOff = false;
                                }
                            }

                            // A row tuple always gets its menu; without one, a wrapping section or
                            // tuple is searched for instead.
                            WpfParts.Run(() => FloatingMenu.ShowMenu(ccTuple, tuple));
                        }
                        else
                        {
                            hasMenu = GetWrappingSection(sel, mapping);
                        }

                        if (itemMapping != null)
                        {
                            // An unknown concept ends processing without a PreSelection, releasing
                            // the selection unless a menu was shown.
                            XBRLKernel.Element concept = mapping.Taxonomy.GetElement(itemMapping.Concept);
                            if (concept == null)
                            {
                                try
                                {
                                    if (!hasMenu)
                                        sel.Dispose();
                                }
                                catch { }
                                return;
                            }
                                

                            // The cell branch records SelectedCell instead of a control. The code
                            // after it transfers the cell under sel in the same way as the
                            // content-control branch does.
                            PreSelection = new SelectionInfo()
                            {
                                ItemMapping = itemMapping,
                                Concept = concept,
                                Mapping = mapping,
                                SelectedCell = selectedCell,
                                Value = selectedCell.Range.Text,
                                Selection = sel,
                                WordDoc = wordDoc
                            };

                            // 解绑关系
                            ((COMObject)selectedCell.ParentObject).RemoveChildObject(selectedCell);
                            ((COMObject)wordDoc.ParentObject).RemoveChildObject(wordDoc);
                            ((COMObject)sel).DisposeChildInstances();

                            // 绑定关系 Selection -> selectedCell
                            ((COMObject)sel).AddChildObject(selectedCell);
                            selectedCell.ParentObject = sel;
                            selectedCell.DisposeChildInstances();
                            wordDoc.DisposeChildInstances();
                        }
                        else
                        {
                            try
                            {
                                if (!hasMenu)
                                    sel.Dispose();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // Walks outward through the enclosing controls and stops at the first
                        // Tuple or Section. Each Item with a known concept met on the way
                        // overwrites PreSelection, so the outermost such Item below the stop point
                        // is what remains.
                        ContentControl cc = sel.GetParentControl();
                        Tuple tuple = null;
                        Section section = null;
                        ContentControl ccTuple = null;
                        ContentControl ccSection = null;
                        bool hasItem = false;

                        while (cc != null)
                        {
                            MappingElementBase mp = mapping.GetMappingById(cc.Tag);
                            if (mp is Tuple)
                            {
                                tuple = mp as Tuple;
                                ccTuple = cc;
                                break;
                            }
                            else if (mp is Section)
                            {
                                section = mp as Section;
                                ccSection = cc;
                                break;
                            }

                            Item itemMapping = mp as Item;
                            if (itemMapping != null)
                            {
                                XBRLKernel.Element concept = mapping.Taxonomy.GetElement(itemMapping.Concept);
                                if (concept != null)
                                {
                                    PreSelection = new SelectionInfo()
                                    {
                                        ItemMapping = itemMapping,
                                        Mapping = mapping,
                                        Concept = concept,
                                        SelectedContentControl = cc,
                                        Selection = sel,
                                        WordDoc = wordDoc
                                    };

                                    // The Item's control is re-parented to sel, as in the other
                                    // branches that keep a control.
                                    cc.ResetParentObject(sel);
                                    hasItem = true;
                                }
                            }

                            cc = cc.ParentContentControl;
                        }

                        if (tuple != null)
                        {
                            ((COMObject)ccTuple.ParentObject).RemoveChildObject(ccTuple);
                            // A tuple found in the walk always gets its menu, and the selection is
                            // kept for it.
                            WpfParts.Run(() => FloatingMenu.ShowMenu(ccTuple, tuple));
                        }
                        else
                        {
                            if (section != null)
                            {
                                // A section gets a menu only if it is deletable, flexible, or has
                                // both a switch group and a switch case; GetWrappingSection uses
                                // the same rule. Returning here keeps sel alive for the menu.
                                if (section.Deletable || section.Flexible ||
                                    (!string.IsNullOrEmpty(section.SwitchGroup) && !string.IsNullOrEmpty(section.SwitchCase)))
                                {
                                    ((COMObject)ccSection.ParentObject).RemoveChildObject(ccSection);
                                    WpfParts.Run(() => FloatingMenu.ShowMenu(ccSection, section));
                                    return;
                                }
                            }

                            // GetWrappingSection also closes the menu when it finds nothing. The
                            // selection is released only if that search fails and no Item was
                            // recorded.
                            if (!GetWrappingSection(sel, mapping) && !hasItem)
                            {
                                try
                                {
                                    sel.Dispose();
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the control itself when its Tag starts with the Item prefix. Otherwise it
        /// returns the nearest ancestor with such a tag, or null if none has one.
        /// </summary>
        private static ContentControl TryGetAncestorCHBXWrappingCC(ContentControl contentControl)
        {
            if (contentControl.Tag != null && contentControl.Tag.StartsWith(MappingElementType.Item.ToString()))
                return contentControl;

            for (var parent = contentControl.ParentContentControl; parent != null; parent = parent.ParentContentControl)
            {
                if (parent.Tag != null && parent.Tag.StartsWith(MappingElementType.Item.ToString()))
                    return parent;
            }
            return null;
        }

        /// <summary>
        /// Starts at the first control in the selection, or the enclosing one if there is none, and
        /// walks outward. It stops at the first Tuple or qualifying Section, shows the floating
        /// menu for it and returns true. Other mappings and untagged controls are passed over. If
        /// nothing qualifies, it closes the document's menu and returns false.
        /// </summary>
        private static bool GetWrappingSection(Selection sel, Mapping mapping)
        {
            ContentControl cc = sel.Range.GetSelectedFirstContentControl();
            if (cc == null)
                cc = sel.GetParentControl();
            MappingElementBase mapBase = null;
            ContentControl ccFound = null;
            while (mapBase == null && cc != null)
            {
                var tag = cc.Tag;
                if (tag != null)
                {
                    MappingElementBase mp = mapping.GetMappingById(tag);
                    if (mp != null)
                    {
                        if (mp.ElementType == MappingElementType.Tuple)
                        {
                            mapBase = mp;
                            ccFound = cc;
                        }
                        else
                        {
                            var section = mp as Section;
                            if (section != null)
                            {
                                if (section.Deletable || section.Flexible ||
                                    (!string.IsNullOrEmpty(section.SwitchGroup) && !string.IsNullOrEmpty(section.SwitchCase)))
                                {
                                    mapBase = section;
                                    ccFound = cc;
                                }
                            }
                        }
                    }
                }

                // The walk advances only while nothing has been found, so ccFound stays on the
                // matching control.
                if (mapBase == null)
                    cc = cc.ParentContentControl;
            }

            if (mapBase != null)
            {
                ((COMObject)ccFound.ParentObject).RemoveChildObject(ccFound);
                // The found control is first detached from its NetOffice parent, so disposing that
                // parent does not release the control the menu now holds.
                WpfParts.Run(() => FloatingMenu.ShowMenu(ccFound, mapBase));
                return true;
            }

            WpfParts.Run(() => FloatingMenu.CloseMenu(sel.Document));
            return false;
        }

        /// <summary>
        /// Gets decimals and format for the item from the document's format settings, then reads
        /// the final value of the recorded cell or control. It skips values that are empty, blank,
        /// exactly "% %", or only underscores. A value that formats differently is written back and
        /// synced; an unchanged one is synced only if the text differs from what was captured at
        /// selection. A value that fails to format is reselected and an error box is shown. Any
        /// exception is logged.
        /// </summary>
        public static void FormatAndSync(SelectionInfo selInfo)
        {
            try
            {
                int? dv = null;
                ItemFormat? Format = null;
                ItemUnit? Unit = null;

                var settings = DocumentInfo.Get(selInfo.WordDoc).FormatSettings;
                ItemFormatHelper.GetDecimalsAndFormat(selInfo.ItemMapping, selInfo.Concept, settings, out dv, out Format, out Unit);

                if (selInfo.SelectedCell != null)
                {
                    // GetCellFinalValue takes the document as well as the cell.
                    var value = WordHelper.GetCellFinalValue(selInfo.SelectedCell, selInfo.WordDoc);
                    if (string.IsNullOrEmpty(value))
                        return;

                    var preValue = value.Trim();
                    if (string.IsNullOrEmpty(preValue) || preValue == "% %")
                        return;

                    // Catches placeholder text made of underscores: "___" trims to empty and is
                    // skipped, while "_12_" trims to "12" and is formatted.
                    if (preValue.Trim(new char[] { '_' }).Length == 0)
                        return;

                    string formatedValue;
                    if (ItemFormatHelper.TryFormatToDisplay(value, selInfo.Concept, selInfo.Mapping.Taxonomy, dv, Format, out formatedValue))
                    {
                        // For example, if the formatter turns "1234" into a different display
                        // string, the cell is rewritten with the end-value flags set and every
                        // linked place is synced with the new string.
                        if (value != formatedValue)
                        {
                            WordHelper.SetCellValue(selInfo.SelectedCell, formatedValue, true, true);
                            ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, formatedValue);
                        }
                        else if (selInfo.SelectedCell.Range.Text != selInfo.Value)
                        {
                            ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, formatedValue);
                        }
                    }
                    else
                    {
                        // The caret returns to the cell with the rejected input before the message
                        // box appears.
                        selInfo.SelectedCell.Select();
                        MessageBoxHelper.Show("输入数据错误！");
                    }
                }
                else if (selInfo.SelectedContentControl != null)
                {
                    // Mirrors the cell path above, but for a content control, writing the
                    // formatted value through Range.Text.
                    var value = WordHelper.GetContentControlFinalValue(selInfo.SelectedContentControl, selInfo.WordDoc);
                    if (string.IsNullOrEmpty(value))
                        return;

                    var preValue = value.Trim();
                    if (string.IsNullOrEmpty(preValue) || preValue == "% %")
                        return;

                    if (preValue.Trim(new char[] { '_' }).Length == 0)
                        return;

                    string formatedValue;
                    if (ItemFormatHelper.TryFormatToDisplay(value, selInfo.Concept, selInfo.Mapping.Taxonomy, dv, Format, out formatedValue))
                    {
                        if (value != formatedValue)
                        {
                            selInfo.SelectedContentControl.Range.Text = formatedValue;
                            ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, formatedValue);
                        }
                        else if (selInfo.SelectedContentControl.Range.Text != selInfo.Value)
                        {
                            ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, formatedValue);
                        }
                    }
                    else
                    {
                        // Selecting the control's range moves the caret back to the rejected
                        // input.
                        selInfo.SelectedContentControl.Range.Select();
                        MessageBoxHelper.Show("输入数据错误！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// State kept between selection changes. ResetSelection sets either SelectedContentControl
        /// or SelectedCell and fills Mapping, Concept and ItemMapping to match. Value is captured
        /// from the text when the item is selected from a control or cell directly; it is not
        /// filled when the Item is found through the walk over enclosing controls.
        /// </summary>
        public class SelectionInfo : IDisposable
        {
            public Selection Selection;
            public Mapping Mapping;
            public Item ItemMapping;
            public XBRLKernel.Element Concept;
            public ContentControl SelectedContentControl;
            public Cell SelectedCell;
            public string Value;
            public Document WordDoc;

            /// <summary>
            /// Releases only the four COM wrappers. Mapping, ItemMapping and Concept are left to
            /// their owners.
            /// </summary>
            public void Dispose()
            {
                Dispose(Selection);
                Dispose(SelectedContentControl);
                Dispose(SelectedCell);
                Dispose(WordDoc);
            }

            /// <summary>
            /// Null fields are skipped, and a failure in one disposal is swallowed so the remaining
            /// wrappers are still released.
            /// </summary>
            private void Dispose(COMObject obj)
            {
                if (obj != null)
                {
                    try
                    {
                        obj.Dispose();
                    }
                    catch { }
                }
            }
            
        }
    }
}
