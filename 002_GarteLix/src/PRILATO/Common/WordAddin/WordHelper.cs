/*
 * Wraps the Word object model, through NetOffice COM proxies and a few window-handle searches, for
 * use by an add-in. Window helpers walk Word's child windows by class name or compare versions,
 * handles and captions to find the active window, document or backstage view. Content-control
 * helpers collect controls over all story ranges, find a selection's enclosing control, and read
 * or write values by control type, unlocking controls first and restoring locks or XML mappings
 * afterwards. Several methods detach or reparent NetOffice proxies with RemoveChildObject and
 * ResetParentObject so that a returned object is not tied to a short-lived collection proxy.
 * Control subtypes come from parsing the document's Open XML once per document and are kept in a
 * nested cache found through DocumentTags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Marshal = System.Runtime.InteropServices.Marshal;

using System.Runtime.CompilerServices;
using System.Web;
using Row = NetOffice.WordApi.Row;
using Table = NetOffice.WordApi.Table;
using Section = NetOffice.WordApi.Section;
using System.Collections.Concurrent;
using PRILATO.Common.XbrlMapping;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// word插件辅助方法类
    /// </summary>
    internal static class WordHelper
    {
        /// <summary>
        /// Walks three levels down from the given Word frame by window class (MsoCommandBarDock,
        /// then MsoWorkPane, then _WwG) and takes the first child at each level with no title
        /// filter; each call uses the previous result as its parent, so the result is only
        /// meaningful when every level is found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetWordDocWorkingAreaHwnd(IntPtr wordHwnd)
        {
            IntPtr wordHost = WinAPI.FindWindowEx(wordHwnd, IntPtr.Zero, "MsoCommandBarDock", null);
            IntPtr wordRender = WinAPI.FindWindowEx(wordHost, IntPtr.Zero, "MsoWorkPane", null);
            IntPtr res = WinAPI.FindWindowEx(wordRender, IntPtr.Zero, "_WwG", null);
            return res;
        }

        /// <summary>
        /// 获取当前活动的word窗口句柄
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWordHwnd(Application app)
        {
            // From version 15 on, the handle comes straight from Window.Hwnd. Below that, the
            // foreground window is accepted only if its title contains the active window caption
            // and one of two "Microsoft Word" spellings, one of them with a double space. Any COM
            // or parse failure, including having no active window, gives IntPtr.Zero.
            try
            {
                // The using block disposes the Window proxy on every return path, including the
                // early returns inside it.
                using (Window window = app.ActiveWindow)
                {
                    // Version is a string such as "16.0". It is parsed with the invariant culture
                    // so that a decimal-comma locale does not reject it, then truncated: 16.0
                    // becomes 16.
                    if ((int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                    {
                        try
                        {
                            return (IntPtr)window.Hwnd;
                        }
                        catch (Exception)
                        {
                            return IntPtr.Zero;
                        }
                    }

                    // On older versions this only works while Word is the foreground window; if
                    // another application has focus, the title test fails and zero is returned.
                    IntPtr foreHwnd = WinAPI.GetForegroundWindow();
                    string title = WinAPI.GetWindowTitle(foreHwnd);
                    if (title.Contains(window.Caption) &&
                        (title.Contains("Microsoft Word") || title.Contains("Microsoft  Word")))
                        return foreHwnd;
                    return IntPtr.Zero;
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Uses the same three-level walk as GetWordDocWorkingAreaHwnd but through FindWindowExW
        /// with titles as well: the work pane must carry the given caption and the _WwG window the
        /// title "XForms Parent".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetDocHwnd(IntPtr wordHwnd, string wordCaption)
        {
            return
                WinAPI.FindWindowExW(
                    WinAPI.FindWindowExW(
                        WinAPI.FindWindowExW(wordHwnd, new IntPtr(0), "MsoCommandBarDock", String.Empty),
                        new IntPtr(0),
                        "MsoWorkPane",
                        wordCaption),
                    new IntPtr(0),
                    "_WwG",
                    "XForms Parent");
        }

        /// <summary>
        /// Follows the same dock and work-pane path as GetDocHwnd, but the last step looks for a
        /// NetUIScrollBar child titled "垂直". The bar is found only when Word's window uses exactly
        /// that title.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetWordVerticalScrollBarHwnd(IntPtr wordHwnd, string wordCaption)
        {
            return
                WinAPI.FindWindowExW(
                    WinAPI.FindWindowExW(
                        WinAPI.FindWindowExW(wordHwnd, new IntPtr(0), "MsoCommandBarDock", String.Empty),
                        new IntPtr(0),
                        "MsoWorkPane",
                        wordCaption),
                    new IntPtr(0),
                    "NetUIScrollBar",
                    "垂直");
        }

        /// <summary>
        /// 判断后台窗口是否展示
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBackStageViewShowing(NetOffice.WordApi.Application app)
        {
            // Reports true when a NetUIDropShadow child of the active Word window exists. If
            // GetActiveWordHwnd returns zero, the search still runs, with zero as the parent.
            return TryGetBackStageViewHwnd(app) != IntPtr.Zero;
        }

        /// <summary>
        /// 尝试获取后台窗口句柄
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(NetOffice.WordApi.Application app)
        {
            // The handle comes from GetActiveWordHwnd, so on versions below 15 it depends on Word
            // being in the foreground.
            IntPtr wordHwnd = GetActiveWordHwnd(app);
            IntPtr reshwnd = WinAPI.FindWindowExW(wordHwnd, new IntPtr(0), "NetUIDropShadow", String.Empty);
            return reshwnd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(IntPtr wordHwnd)
        {
            // Same search as the Application overload, for callers that already hold the Word
            // frame handle.
            IntPtr reshwnd = WinAPI.FindWindowExW(wordHwnd, new IntPtr(0), "NetUIDropShadow", String.Empty);
            return reshwnd;
        }

        /// <summary>
        /// 尝试获得word当前活动窗口
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Window TryGetActiveWordWindow(NetOffice.WordApi.Application app)
        {
            // Returns null instead of throwing when the application is null or disposed, or when
            // ActiveWindow fails, for example when no document window is open.
            try
            {
                if (app == null || app.IsDisposed)
                    return null;
                return app.ActiveWindow;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 尝试获得word当前活动窗口文档视图（PS：word在获取文档之前请先激活窗口）
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Document TryGetActiveWordDocument(NetOffice.WordApi.Application app = null)
        {
            // A null or disposed app falls back to WordAddinBase.Instance.Application. If that
            // also fails, or there is no active document, the exception is swallowed and null is
            // returned.
            try
            {
                if (app == null || app.IsDisposed)
                    app = WordAddinBase.Instance.Application;
                return app.ActiveDocument;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 添加一个工具条按钮
        /// </summary>
        /// <param name="commandBar">工具条对象</param>
        /// <param name="tag"></param>
        /// <param name="caption"></param>
        /// <param name="faceId"></param>
        /// <param name="index"></param>
        /// <param name="buttonStyle"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommandBarButton AddCommandBarButton(CommandBar commandBar, string tag, string caption,
                                                           int faceId, int? index = null,
                                                           MsoButtonStyle buttonStyle = MsoButtonStyle.msoButtonIconAndCaption)
        {
            // Type.Missing leaves the Before argument out, so the button is appended after the
            // existing controls; a given index inserts the button before that position.
            object ind = Type.Missing;
            if (index.HasValue)
                ind = index.Value;
            // The final true is Office's Temporary flag, so the button is not kept in the command
            // bar once Word closes.
            CommandBarButton btn =
                (CommandBarButton) commandBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing,
                                                           ind, true);
            btn.Tag = tag;
            btn.Caption = caption;
            btn.FaceId = faceId;
            btn.Style = buttonStyle;
            btn.Enabled = true;
            return btn;
        }

        /// <summary>
        /// 移除一个工具条按钮
        /// </summary>
        /// <param name="commandBar"></param>
        /// <param name="btnName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCommandBarButton(CommandBar commandBar, string btnName)
        {
            // btnName is passed as the Tag argument of FindControl, so it must equal the tag given
            // to AddCommandBarButton rather than the caption. The search is not recursive, and
            // only the first match is deleted.
            CommandBarControl btn = commandBar.FindControl(Type.Missing, Type.Missing, btnName, Type.Missing, false);
            if (btn != null)
                btn.Delete();
        }

        /// <summary>
        /// 删除一个工具条
        /// </summary>
        /// <param name="app"></param>
        /// <param name="commandBarName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteCommandBar(Application app, string commandBarName)
        {
            // Any failure in the lookup or the deletes is logged with the bar name and not
            // rethrown.
            try
            {
                using (CommandBars commandBars = app.CommandBars)
                {
                    CommandBar commandBar = commandBars[commandBarName];
                    if (commandBar != null)
                    {
                        commandBar.Delete();
                        foreach (CommandBarControl control in commandBar.Controls)
                        {
                            // Each control's delete is tried on its own, so one failing control
                            // does not stop the rest.
                            try
                            {
                                control.Delete();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "删除工具条【{0}】异常", commandBarName);
            }
        }

        /// <summary>
        /// 获取word中选中范围的首个内容控件
        /// </summary>
        /// <param name="selRange"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetSelectedFirstContentControl(this Range selRange)
        {
            // Prefers the enclosing control when the selection matches its range exactly.
            // Otherwise it returns the first control inside the selection, reparented to the
            // selection. Any COM error is logged and gives null.
            try
            {
                int selStart = selRange.Start;
                int selEnd = selRange.End;
                ContentControl parentCC = null;
                parentCC = selRange.ParentContentControl;
                // Exact match example: selection 40–60 and parent control range 40–60 returns the
                // parent; selection 41–60 moves on to the inner scan.
                if (parentCC != null && parentCC.Range.Start == selRange.Start && parentCC.Range.End == selRange.End)
                    return parentCC;
                using (ContentControls ccs = selRange.ContentControls)
                {
                    foreach (ContentControl cc in ccs)
                    {
                        var ccRange = cc.Range;
                        // Containment test on raw positions: for a selection 10–40, a control at
                        // 12–30 is accepted but one at 5–30 is skipped.
                        if (ccRange.Start >= selStart && ccRange.End <= selEnd)
                        {
                            ResetParentObject(cc, selRange); //selectrange父对象必须和cc父对象一致，不然后续操作会有权限错误
                            return cc;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取父控件
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetParentControl(Range range)
        {
            // Finds the control that should count as the range's parent. Inside a table, when the
            // range starts in the last column or in column 1, it looks for a control covering
            // exactly one row of that row's controls and prefers the range's own parent when that
            // lies within it. Otherwise it returns the parent control, going one level up when the
            // parent is exactly the range. With no parent control at all it returns null, and any
            // error is logged and gives null.
            try
            {
                // wdWithInTable reports whether the range is in a table; the COM result is an
                // object and is cast to bool.
                bool expand = (bool) range.Information(WdInformation.wdWithInTable);
                bool cut = false;
                ContentControl parentCC = null;
                // ParentContentControl can throw for some positions; the error is swallowed and
                // treated as having no parent control.
                try
                {
                    parentCC = range.ParentContentControl;
                }
                catch
                {
                }

                // cut records whether an enclosing control exists; every non-null result below
                // requires it.
                if (parentCC != null) cut = true;

                if (expand)
                {
                    // The 1-based column where the range starts is compared with the table's
                    // highest column index. For example, in a three-column table a range starting
                    // in column 3 takes the last-column branch, and one starting in column 1 takes
                    // the row-start branch.
                    int startColl = (int) range.Information(WdInformation.wdStartOfRangeColumnNumber);
                    int maxColl;
                    // Only maxColl is used here; the row count is discarded, and the table range
                    // proxy is disposed once the maxima are read.
                    using (NetOffice.WordApi.Range tableRange = range.Tables.First().Range)
                    {
                        int maxRow;
                        WordHelper.GetMaxColIndexAndRowIndex(tableRange, out maxRow, out maxColl);
                    }
                    if (startColl == maxColl)
                    {
                        ContentControls _ccs = WordHelper.GetContentControlsInSameRow(range);
                        ContentControl leftCC = null;
                        if (_ccs != null)
                            foreach (ContentControl cc in _ccs)
                            {
                                // A control whose range spans exactly one row is taken as the
                                // row's cell control; the first such control the collection
                                // returns is used.
                                if (cc.Range.Rows.Count == 1)
                                {
                                    leftCC = cc;
                                    break;
                                }
                            }
                        ContentControl cellCC = null;
                        // The row control counts only if it reaches at least the range start: a
                        // control ending at 50 qualifies for a range starting at 48, and one
                        // ending at 40 does not.
                        if (leftCC != null && leftCC.Range.End >= range.Start)
                        {
                            cellCC = leftCC;
                        }
                        // A matching row control alone is not returned; without an enclosing
                        // control (cut false), control falls through to the final null.
                        if (cellCC != null && cut)
                        {
                            ContentControl rangeParent = range.ParentContentControl;
                            // When the range's own parent lies inside the row control, that nearer
                            // parent wins; otherwise the row control is returned.
                            if (rangeParent.Range.InRange(cellCC.Range))
                                return rangeParent;
                            return cellCC;
                        }
                    }
                    else if (startColl == 1)//勾选框选区是否在行开始
                    {
                        // Mirrors the last-column branch for a range starting in the first column.
                        ContentControls _ccs = WordHelper.GetContentControlsInSameRow(range);
                        ContentControl rightCC = null;
                        if (_ccs != null)
                            foreach (ContentControl cc in _ccs)
                            {
                                if (cc.Range.Rows.Count == 1)
                                {
                                    rightCC = cc;
                                    break;
                                }
                            }
                        ContentControl cellCC = null;
                        // In this branch the row control must reach the range's end, not just its
                        // start: a control ending at 60 qualifies for a range ending at 60, and
                        // one ending at 58 does not.
                        if (rightCC != null && rightCC.Range.End >= range.End)
                        {
                            cellCC = rightCC;
                        }
                        if (cellCC != null && cut)
                        {
                            // parentCC was read before the branch, so it is the same object the
                            // last-column branch re-reads as rangeParent.
                            if (parentCC.Range.InRange(cellCC.Range))
                                return parentCC;
                            return cellCC;
                        }
                    }
                }

                if (cut)
                {
                    if (parentCC != null)
                    {
                        // A control selected exactly is not its own parent, so the search moves
                        // one level up; at the top level that gives null, and the method ends with
                        // the final return null.
                        if (parentCC.Range.Start == range.Start && parentCC.Range.End == range.End)
                            parentCC = parentCC.ParentContentControl;
                    }
                    else if (expand)
                    {
                        int endRow = (int) range.Information(WdInformation.wdEndOfRangeRowNumber);
                        int maxRow;
                        using (NetOffice.WordApi.Range tableRange = range.Tables.First().Range)
                        {
                            int maxColl;
                            WordHelper.GetMaxColIndexAndRowIndex(tableRange, out maxRow, out maxColl);
                        }
                        if (endRow == maxRow)
                        {
                            var tableEnd = range.Tables[1].Range.End;
                            if (range.End > tableEnd - 4 && range.Start < tableEnd - 4)
                            {
                                range.End = tableEnd - 4;
                                parentCC = range.ParentContentControl;
                            }
                        }
                    }

                    if (parentCC != null)
                        return parentCC;
                }
                else
                {
                    // Without any enclosing control the result is null, even inside a table.
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// 获取父控件
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetParentControl(this Selection sel)
        {
            // Applies the same rules as GetParentControl(Range) to a Selection, reading its
            // Information, Tables and ParentContentControl directly.
            try
            {
                bool expand = (bool) sel.Information(WdInformation.wdWithInTable);
                bool cut = false;
                ContentControl parentCC = null;
                try
                {
                    parentCC = sel.ParentContentControl;
                }
                catch
                {
                }
                if (parentCC != null) cut = true;

                if (expand)
                {
                    int startColl = (int) sel.Information(WdInformation.wdStartOfRangeColumnNumber);
                    int maxColl;
                    using (NetOffice.WordApi.Range tableRange = sel.Tables.First().Range)
                    {
                        int maxRow;
                        WordHelper.GetMaxColIndexAndRowIndex(tableRange, out maxRow, out maxColl);
                    }
                    if (startColl == maxColl)
                    {
                        // The row lookup needs a Range, so sel.Range is passed while the position
                        // tests still use sel.Start and sel.End.
                        ContentControls _ccs = WordHelper.GetContentControlsInSameRow(sel.Range);
                        ContentControl leftCC = null;
                        if (_ccs != null)
                            foreach (ContentControl cc in _ccs)
                            {
                                if (cc.Range.Rows.Count == 1)
                                {
                                    leftCC = cc;
                                    break;
                                }
                            }
                        ContentControl cellCC = null;
                        // As in the Range version, the row control must reach at least the
                        // selection start.
                        if (leftCC != null && leftCC.Range.End >= sel.Start)
                        {
                            cellCC = leftCC;
                        }
                        if (cellCC != null && cut)
                        {
                            ContentControl rangeParent = sel.ParentContentControl;
                            if (rangeParent.Range.InRange(cellCC.Range))
                                return rangeParent;
                            return cellCC;
                        }
                    }
                    else if (startColl == 1)//勾选框选区是否在行开始
                    {
                        ContentControls _ccs = WordHelper.GetContentControlsInSameRow(sel.Range);
                        ContentControl rightCC = null;
                        if (_ccs != null)
                            foreach (ContentControl cc in _ccs)
                            {
                                if (cc.Range.Rows.Count == 1)
                                {
                                    rightCC = cc;
                                    break;
                                }
                            }
                        ContentControl cellCC = null;
                        // In the row-start branch the row control must reach the selection end.
                        if (rightCC != null && rightCC.Range.End >= sel.End)
                        {
                            cellCC = rightCC;
                        }
                        if (cellCC != null && cut)
                        {
                            if (parentCC.Range.InRange(cellCC.Range))
                                return parentCC;
                            return cellCC;
                        }
                    }

                }

                if (cut)
                {
                    if (parentCC != null)
                    {
                        // A selection matching its parent control exactly moves one level up, as
                        // in the Range overload.
                        if (parentCC.Range.Start == sel.Start && parentCC.Range.End == sel.End)
                            parentCC = parentCC.ParentContentControl;
                    }
                    else if (expand)
                    {
                        int endRow = (int) sel.Information(WdInformation.wdEndOfRangeRowNumber);
                        int maxRow;
                        using (NetOffice.WordApi.Range tableRange = sel.Tables.First().Range)
                        {
                            int maxColl;
                            WordHelper.GetMaxColIndexAndRowIndex(tableRange, out maxRow, out maxColl);
                        }
                        if (endRow == maxRow)
                        {
                            var tableEnd = sel.Tables[1].Range.End;
                            if (sel.End > tableEnd - 4 && sel.Start < tableEnd - 4)
                            {
                                sel.End = tableEnd - 4;
                                parentCC = sel.ParentContentControl;
                            }
                        }
                    }

                    if (parentCC != null)
                        return parentCC;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the controls in the row of the range's first row. Row access can throw, for
        /// example on tables with vertically merged cells. The fallback then collects every cell of
        /// the range's first table that has the same RowIndex as the range's first cell, and spans
        /// from the first to the last of those cells. If both attempts fail, the result is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ContentControls GetContentControlsInSameRow(Range range)
        {
            ContentControls _ccs = null;

            try
            {
                _ccs = range.Rows[1].Range.ContentControls;
            }
            catch
            {
                try
                {
                    Cell cell = range.Cells[1];
                    List<Cell> cells = new List<Cell>();
                    foreach (Cell tableCell in range.Tables[1].Range.Cells)
                    {
                        if (tableCell.RowIndex == cell.RowIndex)
                        {
                            cells.Add(tableCell);
                        }
                    }
                    // The span relies on the cell enumeration running in document order, so the
                    // first and last matching cells bound the row.
                    _ccs = range.Document.Range(cells.First().Range.Start, cells.Last().Range.End).ContentControls;
                }
                catch
                {
                }
            }

            return _ccs;
        }

        /// <summary>
        /// 获取一个word文档的所有CC对象
        /// </summary>
        /// <param name="wordDocument">Word文档</param>
        /// <returns>CC列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ContentControl> GetAllContentControls(this Document wordDocument)
        {
            // Collects controls from every story. StoryRanges yields only the first story of each
            // type, so NextStoryRange is followed to reach the linked ones, such as other
            // sections' headers. A story whose ContentControls access throws is skipped.
            if (null == wordDocument)
            {
                throw new ArgumentNullException("word文档为空");
            }


            // 获取所有的CC的集合
            var contentControls = new List<ContentControl>();
            Range storyRange;

            bool hasHeader = false;
            foreach (Range rg in wordDocument.StoryRanges)
            {
                storyRange = rg;

                // hasHeader records whether Word listed a primary header story; section headers
                // are scanned separately only when it did not.
                if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                    hasHeader = true;
                // Iterate through all StoryRanges in the D
                // ocument.
                do
                {
                    try
                    {
                        // Add each CC in the cur rent range to the collection of CCs.
                        foreach (ContentControl cc in storyRange.ContentControls)
                        {
                            contentControls.Add(cc);
                        }
                    }
                    catch (Exception)
                    {
                        //当前range没有ContentControls
                    }

                    storyRange = storyRange.NextStoryRange;
                }
                while (storyRange != null);
            }
            //Range包括PrimaryHeader会重复，所以这里重新取一遍
            if (!hasHeader)
            {
                GetCCInHeaders(wordDocument, contentControls);
            }
            return contentControls;
        }

        /// <summary>
        /// 获取一个word文档的所有CC对象，返回Dictionary对象
        /// </summary>
        /// <param name="wordDocument">Word文档</param>
        /// <returns>CC列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Document wordDocument)
        {
            // Walks the stories the same way as GetAllContentControls but keys controls by ID. Add
            // throws on a repeated ID and the inner catch drops it, so the first occurrence is
            // kept; the whole walk runs inside a ProcessTimer block.
            using (new ProcessTimer(typeof(LogHelper)))
            {
                var contentControls = new Dictionary<string, ContentControl>();
                bool hasHeader = false;
                Range storyRange;

                foreach (Range rg in wordDocument.StoryRanges)
                {
                    storyRange = rg;

                    if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                        hasHeader = true;

                    do
                    {
                        try
                        {
                            foreach (ContentControl cc in storyRange.ContentControls)
                            {
                                try
                                {
                                    contentControls.Add(cc.ID, cc);
                                }
                                catch { }
                            }
                        }
                        catch
                        {
                        }
                        storyRange = storyRange.NextStoryRange;
                    }
                    while (storyRange != null);
                }

                if (!hasHeader)
                {
                    GetCCInHeaders(wordDocument, contentControls);
                }
                return contentControls;
            }
        }

        /// <summary>
        /// 由于word的range变化包括：body,梅花表headers,footers，但是不包括普通的页眉页脚(可能用到时需要根据前文中的思想修改)
        /// 这处是将word文档中普通的header顺序、遍历CC
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="ccList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void GetCCInHeaders(Document wordDoc, List<ContentControl> ccList)
        {
            // Visits each section's Headers collection (primary, first-page and even-page headers)
            // and appends each control found; footers are not visited, and this list version does
            // no duplicate check.
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter headerFooter in section.Headers)
                {
                    foreach (ContentControl cc in headerFooter.Range.ContentControls)
                    {
                        ccList.Add(cc);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void GetCCInHeaders(Document wordDoc, Dictionary<string, ContentControl> ccDic)
        {
            // Dictionary version: ContainsKey skips IDs already collected from the story walk, so
            // a header control found both ways appears once.
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter headerFooter in section.Headers)
                {
                    foreach (ContentControl cc in headerFooter.Range.ContentControls)
                    {
                        if (!ccDic.ContainsKey(cc.ID))
                        {
                            ccDic.Add(cc.ID, cc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取一个范围的所有CC对象，返回Dictionary对象
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Range range)
        {
            // Repeated IDs are dropped by the inner catch. If enumerating the range's controls
            // fails partway, whatever was collected so far is returned, possibly an empty
            // dictionary.
            Dictionary<string, ContentControl> contentControls = new Dictionary<string, ContentControl>();
            try
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    try
                    {
                        contentControls.Add(cc.ID, cc);
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
            return contentControls;
        }

        /// <summary>
        /// 获取当前word文档的版本(返回字符串)
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetVersion(Application app)
        {
            // Requires an exact string match on Application.Version, for example "15.0" gives the
            // 2013 label. Any value not listed gives the unknown-version label, and null gives
            // null.
            switch (app.Version)
            {
                case null:
                    return null;
                case "11.0":
                    return "Word2003";
                case "12.0":
                    return "Word2007";
                case "14.0":
                    return "Word2010";
                case "15.0":
                    return "Word2013";
                case "16.0":
                    return "Word2016";
                default:
                    return "Word未知版本";
            }
        }

        /// <summary>
        /// 获取当前word文档的版本(返回数字)
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int? GetVersionInt(Application app)
        {
            // Unlike GetActiveWordHwnd, this parse uses the current culture and never throws:
            // "16.0" gives 16, and an empty or unparseable version gives null.
            var version = app.Version;
            if (string.IsNullOrEmpty(version)) return null;
            double r;
            if (double.TryParse(version, out r)) return (int)r;
            return null;
        }

        /// <summary>
        /// Whether the range covers the whole of the table rows it touches.
        /// </summary>
        public static bool IsWholeRowSelected(Range range)
        {
            // For touched rows spanning 100–140 and 140–180, a range 100–180 counts as whole rows
            // and 105–180 does not. An empty Rows collection gives false, and every row and range
            // proxy is disposed by the nested using blocks.
            using (Rows rows = range.Rows)
            {
                if (rows.Count == 0)
                {
                    return false;
                }
                using (Row first = rows.First)
                using (Row last = rows.Last)
                using (Range firstRange = first.Range)
                using (Range lastRange = last.Range)
                {
                    return range.Start <= firstRange.Start && range.End >= lastRange.End;
                }
            }
        }

        /// <summary>
        /// 将一个已识剔除资源管理器的文档单独创建一个新的引用，这可以保证返回的文档一定能被资源管理器进行关闭操作【最好不要传入已关闭的文档句柄，因为可能会打开错误的文档】
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Document DuplicateDocProxy(this Document doc)
        {
            //获取word文档对象
            try
            {
                // Gets the document again through its active window so that a separate proxy is
                // obtained, then removes that proxy from its NetOffice parent so that disposing
                // the window does not take it along.
                using (Window wordWind = doc.ActiveWindow)
                {
                    NetOffice.WordApi.Document wordDoc = wordWind.Document;
                    wordDoc.ParentObject.RemoveChildObject(wordDoc);
                    return wordDoc;
                }
            }
            catch (Exception ex)
            {
                // If the window route throws, for example for a document without a window, the
                // first document in app.Documents that compares equal to doc is detached and
                // returned instead.
                try
                {
                    using (NetOffice.WordApi.Application app = doc.Application)
                    {
                        foreach (NetOffice.WordApi.Document wordDoc in app.Documents)
                        {
                            if (wordDoc == doc)
                            {
                                wordDoc.ParentObject.RemoveChildObject(wordDoc);
                                return wordDoc;
                            }
                        }
                    }
                }
                catch
                {
                    // Only when the fallback also fails is the first exception logged; null is
                    // returned whenever neither route yields a document.
                    LogHelper.LogErrMsg(ex, "getHostingDoc:active方法获取当前word文档出现异常");
                }
                return null;
            }
        }

        /// <summary>
        /// 获取内容控件的子类型
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControlSubType GetCCSubType(ContentControl cc)
        {
            // Delegates to the cache for the control's document; the first call for a document
            // creates the cache and parses that document.
            return ContentControlSubTypeCache.GetInstance(cc.Range.Document).TryGetType(cc);
        }

        /// <summary>
        /// 获取ribbon控件所在窗口对应的word文档
        /// </summary>
        /// <param name="wordApp"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Document GetHostingDoc(this Application wordApp, IRibbonControl control)
        {
            //获取word文档对象
            try
            {
                // Word passes the ribbon control's window as Context, accessed here dynamically.
                // From version 15 the window handle is matched against Application.Windows. Older
                // versions compare each document's active window caption with the context caption.
                dynamic context = control.Context;

                if ((int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                {
                    int intPtr = context.Hwnd;
                    using (Windows windows = wordApp.Windows)
                    {
                        foreach (Window window in windows)
                        {
                            if (window.Hwnd == intPtr)
                            {
                                // The match goes through DuplicateDocProxy, so the returned
                                // document is detached from the Windows or Documents proxies that
                                // the using blocks dispose.
                                return DuplicateDocProxy(window.Document);
                            }
                        }
                    }
                    // On version 15 and later, a missing handle match returns null without trying
                    // the caption route.
                    return null;
                }

                //这里主要是满足word2003、word2007的情况，应该不会有什么问题
                using (Documents docs = wordApp.Documents)
                {
                    foreach (Document doc in docs)
                    {
                        if (doc.ActiveWindow.Caption == context.Caption)
                        {
                            return DuplicateDocProxy(doc);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取单元格
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rowIndex"></param>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Cell GetCell(Table table, int rowIndex, int colIndex)
        {
            Cell targetCell = null;
            try
            {
                // table.Cell throws for positions it cannot address, for example in tables with
                // merged cells. The fallback then scans every cell for matching 1-based RowIndex
                // and ColumnIndex.
                targetCell = table.Cell(rowIndex, colIndex);
            }
            catch
            {
                try
                {
                    using (table.Range)
                    {
                        foreach (Cell cell in table.Range.Cells)
                        {
                            if (cell.RowIndex == rowIndex && cell.ColumnIndex == colIndex)
                            {
                                targetCell = cell;
                                // The found cell is reparented to the table, so it stays valid
                                // after the enumeration's proxies are released.
                                ResetParentObject(targetCell, table);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed scan is logged and leaves targetCell null, so the caller gets null
                    // rather than an exception.
                    LogHelper.LogErrMsg(ex);
                }
            }
            return targetCell;
        }

        /// <summary>
        /// 获取单元格的文本值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCellValue(Cell cell)
        {
            string text = cell.Range.Text;
            if (!string.IsNullOrEmpty(text))
            {
                // Word ends cell text with "\r\a". Trim removes every '\r' and '\x0007' from both
                // ends, so "abc\r\a" becomes "abc". A null or empty text is returned as it is.
                text = text.Trim(new char[] { '\r', '\x0007' });
            }
            return text;
        }

        /// <summary>
        /// 获取单元格的文本值(考虑修订内容的结果值)
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCellFinalValue(Cell cell, Document wordDoc)
        {
            // With revisions shown and at least one present in the cell, the text is rebuilt from
            // XML by GetRangeFinalValue. Otherwise the plain trimmed cell text is used.
            if (wordDoc.ShowRevisions)
            {
                using (var range = cell.Range)
                {
                    if (range.Revisions.Any())
                    {
                        return GetRangeFinalValue(range);
                    }
                    return GetCellValue(cell);
                }
            }
            else
            {
                return GetCellValue(cell);
            }
        }

        /// <summary>
        /// 获取Content控件的文本值(考虑修订内容的结果值)
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetContentControlFinalValue(ContentControl contentControl, Document wordDoc)
        {
            // Same rule as GetCellFinalValue, but the plain path returns Range.Text untrimmed,
            // because a control's text carries no end-of-cell marker to strip.
            var showRevision = wordDoc.ShowRevisions;
            using (var range = contentControl.Range)
            {
                if (showRevision && range.Revisions.Any())
                {
                    return GetRangeFinalValue(range);
                }
                return range.Text;
            }
        }

        /// <summary>
        /// 获取范围的文本值(考虑修订内容的结果值)
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRangeFinalValue(Range range)
        {
            // Reads the range's Word XML and concatenates the content of each w:t element in
            // document order. Text held in other elements is left out, and no paragraph separators
            // are added.
            var xml = range.XML;
            var sb = new StringBuilder();
            var reader = XmlReader.Create(new StringReader(xml));
            while (reader.Read())
            {
                // The name and node-type tests together match only w:t start tags;
                // ReadElementContentAsString then consumes that element's text.
                if (reader.Name == "w:t" && reader.NodeType == XmlNodeType.Element)
                {
                    sb.Append(reader.ReadElementContentAsString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取CC的布尔值
        /// </summary>
        /// <param name="contentControl"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool? GetCCValueBoolean(ContentControl contentControl)
        {
            // Reads a tri-state answer by control type. A dropdown returns the bool value of the
            // entry whose text is shown. A combo box returns true for the first entry's text and
            // false for the second's. A checkbox is combined with its paired checkbox when it has
            // one. Any other type, or any unmatched text, gives null.
            var ccType = contentControl.Type;
            if (ccType == WdContentControlType.wdContentControlDropdownList)
            {
                using (contentControl.Range)
                {
                    string text = contentControl.Range.Text;
                    string selectedValue = null;
                    using (ContentControlListEntries listEntries = contentControl.DropdownListEntries)
                    {
                        foreach (ContentControlListEntry entry in listEntries)
                        {
                            // The shown text is matched to an entry's display text ignoring case;
                            // that entry's Value, not its text, is then parsed. bool.TryParse
                            // accepts "true" and "false" in any case, and a null Value fails the
                            // parse, giving null.
                            if (string.Equals(entry.Text, text, StringComparison.OrdinalIgnoreCase))
                            {
                                selectedValue = entry.Value;
                                break;
                            }
                        }
                    }
                    bool b;
                    if (bool.TryParse(selectedValue, out b))
                        return b;
                    return null;
                }
            }
            if (ccType == WdContentControlType.wdContentControlComboBox)
            {
                using (var range = contentControl.Range)
                {
                    string text = range.Text;
                    if (!string.IsNullOrEmpty(text))
                    {
                        using (var listEntries = contentControl.DropdownListEntries)
                        {
                            try
                            {
                                // Entries are 1-based, and these two positions match what
                                // SetContentControlValue_ComboBox writes for "适用" and "不适用". A
                                // list with fewer than two entries throws, which is logged and
                                // returns null.
                                if (text.Trim() == listEntries[1].Text)
                                    return true;
                                if (text.Trim() == listEntries[2].Text)
                                    return false;
                                return null;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogErrMsg(ex);
                                return null;
                            }
                        }
                    }
                    return null;
                }
            }
            if (ccType == WdContentControlType.wdContentControlCheckBox)
            {
                // With a pair, both unchecked means unanswered (null); otherwise the answer is the
                // opposite of the pair's state. This checked and the pair unchecked gives true;
                // this unchecked and the pair checked gives false.
                var pairedCheckBox = CheckBoxHandler.GetPairedCheckbox(contentControl);
                if (pairedCheckBox == null)
                    return contentControl.Checked;
                if (!contentControl.Checked && !pairedCheckBox.Checked)
                    return null;
                return !pairedCheckBox.Checked;
            }
            return null;
        }

        /// <summary>
        /// 获取Range的Html文本
        /// </summary>
        /// <param name="range"></param>
        /// <param name="htmlEncode"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHtmlContent(Range range, bool htmlEncode = true)
        {
            // Exports the range as filtered HTML to a temp file and reads it back as GB2312.
            // Comment markup is stripped only when the range has comments, and the text is
            // HTML-encoded by default. A failure deleting the temp file is ignored.
            using (new ProcessTimer(typeof(LogHelper)))
            {
                string fileName = Path.GetTempFileName();
                bool containsComments = false;
                // The comment check is made before exporting, and RemoveComments runs only when it
                // found comments, so documents without comments skip the HtmlAgilityPack parse.
                if (range.Comments.Any())
                    containsComments = true;
                range.ExportFragment(fileName, WdSaveFormat.wdFormatFilteredHTML);
                string text = File.ReadAllText(fileName, Encoding.GetEncoding("GB2312"));
                if (containsComments)
                    text = RemoveComments(text);
                if (htmlEncode)
                    text = HttpUtility.HtmlEncode(text);
                try
                {
                    File.Delete(fileName);
                }
                catch { }
                return text;
            }
        }

        /// <summary>
        /// Parses the exported HTML, removes the xml element under head, then collects every HTML
        /// comment node, every font element and every sup element and removes them after
        /// collecting. Removing after the XPath walks keeps the iterators from running over
        /// detached nodes. The input must have a head containing an xml element, or the first step
        /// throws.
        /// </summary>
        private static string RemoveComments(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            doc.DocumentNode.Descendants("head").FirstOrDefault().Element("xml").Remove();
            var xp = doc.CreateNavigator();
            var it = xp.Select(@"//comment()");
            var nodes = new List<HtmlNode>();
            while (it.MoveNext())
            {
                // Selecting "." returns a navigator on the current node; the HtmlAgilityPack
                // navigator type exposes the underlying HtmlNode to remove.
                var node = it.Current.SelectSingleNode(@".") as HtmlAgilityPack.HtmlNodeNavigator;
                nodes.Add(node.CurrentNode);
            }

            doc.CreateNavigator();
            var ss = xp.Select(@"//font");

            while (ss.MoveNext())
            {
                var s = ss.Current as HtmlAgilityPack.HtmlNodeNavigator;
                nodes.Add(s.CurrentNode);
            }

            var sss = xp.Select(@"//sup");
            while (sss.MoveNext())
            {
                var s = sss.Current as HtmlAgilityPack.HtmlNodeNavigator;
                nodes.Add(s.CurrentNode);
            }

            foreach (var node in nodes)
            {
                node.Remove();
            }
            return doc.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// 判断文档是否存在修订内容
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRevisions(Document wordDoc)
        {
            // Document.Revisions covers the main story. When it is empty, every story and its
            // linked stories are checked, returning at the first that has revisions. A story whose
            // Revisions access throws is skipped.
            if (wordDoc.Revisions == null || !wordDoc.Revisions.Any())
            {
                Range storyRange;
                foreach (Range rg in wordDoc.StoryRanges)
                {
                    storyRange = rg;
                    do
                    {
                        try
                        {
                            if (storyRange.Revisions != null && storyRange.Revisions.Any())
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        storyRange = storyRange.NextStoryRange;
                    }
                    while (storyRange != null);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取文档应该套用的模板名称
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTemplateName(Document wordDoc)
        {
            // Scans the built-in properties for one named TemplateName, ignoring case. A missing
            // property, or one whose value is not a string, gives null.
            using (var properties = wordDoc.BuiltInDocumentProperties as DocumentProperties)
            {
                foreach (DocumentProperty dp in properties)
                {
                    if (string.Equals(dp.Name, "TemplateName", StringComparison.OrdinalIgnoreCase))
                    {
                        return dp.Value as string;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 判断表格在CC范围内
        /// </summary>
        /// <param name="table"></param>
        /// <param name="sectionCCRange"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTableInCCRange(Table table, Range sectionCCRange)
        {
            // Accepts a table lying inside the control's range, or one the control almost covers.
            // The control may start up to 2 positions after the table start and end up to 4 before
            // the table end. For a table at 100–200, a control at 102–196 counts, while 103–196 or
            // 102–195 does not.
            int sectionStart = sectionCCRange.Start;
            int sectionEnd = sectionCCRange.End;
            using (Range tableRange = table.Range)
            {
                if (tableRange.InRange(sectionCCRange))
                {
                    return true;
                }
                int tableStart = tableRange.Start;
                int tableEnd = tableRange.End;
                if (sectionStart <= tableStart + 2 && sectionEnd >= tableEnd - 4)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 获取表格指定范围的最大行号和最大列号
        /// </summary>
        /// <param name="tableRange"></param>
        /// <param name="maxRowIndex"></param>
        /// <param name="maxColIndex"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMaxColIndexAndRowIndex(Range tableRange, out int maxRowIndex, out int maxColIndex)
        {
            // Keeps the highest RowIndex and ColumnIndex seen over all cells, so a ragged table
            // reports its widest row: rows of 3 and 5 cells give a column maximum of 5. An empty
            // Cells collection leaves both at 0.
            maxRowIndex = 0;
            maxColIndex = 0;
            try
            {
                using (Cells cells = tableRange.Cells)
                {
                    foreach (Cell cell in cells)
                    {
                        var rowIndex = cell.RowIndex;
                        var colIndex = cell.ColumnIndex;
                        if (rowIndex > maxRowIndex)
                        {
                            maxRowIndex = rowIndex;
                        }
                        if (colIndex > maxColIndex)
                        {
                            maxColIndex = colIndex;
                        }
                    }
                }
            }
            catch
            {
                // When enumerating cells throws, Word's Information values for the range replace
                // whatever partial maxima were gathered.
                maxColIndex = (int)tableRange.Information(WdInformation.wdMaximumNumberOfColumns);
                maxRowIndex = (int)tableRange.Information(WdInformation.wdMaximumNumberOfRows);
            }
        }

        /// <summary>
        /// 给CC赋值
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="value"></param>
        /// <param name="skipPlaceholder"></param>
        /// <param name="skipLockedCC"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCellValue(Cell cell, string value, bool skipPlaceholder = true, bool skipLockedCC = true)
        {
            // A null value becomes empty. A cell without a control gets its whole text replaced. A
            // cell whose first control has a placeholder tag, or locked contents, is left
            // unchanged when the skip flags are set. Otherwise the text is written according to
            // where the control sits relative to the cell.
            if (string.IsNullOrEmpty(value))
            {
                value = "";
            }
            using (Range cellRange = cell.Range)
            {
                // Only the first control found in the cell decides the case; any other controls in
                // the cell are not considered.
                ContentControl ccInCell = cellRange.ContentControls.FirstOrDefault();
                if (ccInCell == null)
                {
                    cellRange.Text = value;
                    return;
                }
                // A placeholder control is one whose Tag starts with the name of
                // MappingElementType.Placeholder, compared ignoring case.
                if (skipPlaceholder && ccInCell.Tag != null && ccInCell.Tag.StartsWith(MappingElementType.Placeholder.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                if (skipLockedCC && ccInCell.LockContents)
                {
                    return;
                }
                using (Range ccRange = ccInCell.Range)
                {
                    var ccStart = ccRange.Start;
                    var ccEnd = ccRange.End;
                    var cellStart = cellRange.Start;
                    var cellEnd = cellRange.End;
                    // Example cell at 100–120. A control at 105–150 starts inside the cell and
                    // runs past it, so positions 105–120 are overwritten, and on failure 106–120
                    // is tried.
                    if (ccStart > cellStart && ccEnd > cellEnd)//leftCC
                    {
                        cellRange.SetRange(ccStart, cellEnd);
                        try
                        {
                            cellRange.Text = value;
                        }
                        catch (Exception)
                        {
                            //cell和leftCC末尾尚有1字符内容（表格末尾换行）
                            try
                            {
                                cellRange.SetRange(cellRange.Start + 1, cellRange.End);
                                cellRange.Text = value;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else if (ccStart > cellStart && ccEnd < cellEnd)
                    {
                        SetContentControlValue(ccInCell, value);
                    }
                    else if (ccStart > cellStart && ccEnd == cellEnd)//CellCC宽于LeftCC
                    {
                        // A control at 105–120 ends with the cell, so exactly the control's span
                        // is overwritten; a failure is ignored.
                        cellRange.SetRange(ccStart, ccEnd);
                        try
                        {
                            cellRange.Text = value;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (ccStart < cellStart && ccEnd < cellEnd)//rightCC
                    {
                        // A control at 90–110 starts before the cell and ends inside it, so
                        // positions 100–110 are overwritten, and on failure 100–109 is tried. A
                        // control starting exactly at the cell start, or enclosing the whole cell,
                        // matches no branch and nothing is written.
                        cellRange.SetRange(cellStart, ccEnd);
                        try
                        {
                            cellRange.Text = value;
                        }
                        catch (Exception)
                        {
                            //cellCC后有1个字符
                            try
                            {
                                cellRange.SetRange(cellRange.Start, cellRange.End - 1);
                                cellRange.Text = value;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 给CC赋值
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetContentControlValue(this ContentControl contentControl, string value)
        {
            // Remembers LockContents, unlocks the control, dispatches on its Type, and restores
            // the remembered lock in finally even when the setter throws. If reading the lock
            // itself throws, origLock stays null and no lock is restored. Errors are logged, not
            // rethrown.
            bool? origLock = null;
            try
            {
                origLock = contentControl.LockContents;
                contentControl.LockContents = false;
                if (contentControl.Type == WdContentControlType.wdContentControlText)
                {
                    SetContentControlValue_TextBox(contentControl, value);
                }
                if (contentControl.Type == WdContentControlType.wdContentControlRichText)
                {
                    SetContentControlValue_RichText(contentControl, value);
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlComboBox)
                {
                    SetContentControlValue_ComboBox(contentControl, value);
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    SetContentControlValue_DropdownList(contentControl, value);
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    SetContentControlValue_CheckBox(contentControl, value);
                }
                else
                {
                    SetContentControlValue_TextBox(contentControl, value);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "SetContentControlValue方法调用异常");
            }
            finally
            {
                try
                {
                    if (origLock.HasValue) contentControl.LockContents = origLock.Value;
                }
                catch { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_RichText(ContentControl contentControl, string value)
        {
            using (var range = contentControl.Range)
            {
                // Only a rich text control with nested controls can be a checkbox option group.
                // When TrySetOptionsToRichTextBox recognises one, the options are ticked and the
                // content is left in place.
                if (range.ContentControls.Count > 0)
                {
                    if (TrySetOptionsToRichTextBox(contentControl, value))
                        return;
                    // Nested controls are unlocked before deletion because a locked control cannot
                    // be removed.
                    foreach (ContentControl richTextCC in range.ContentControls)
                    {
                        richTextCC.LockContentControl = false;
                        richTextCC.LockContents = false;
                        richTextCC.Delete();
                    }
                }
                try
                {
                    // A failed clear is logged with the control ID, and the method still goes on
                    // to write the new value.
                    range.Text = "";
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex, "富文本reset范围时出错CC.ID=" + contentControl.ID);
                }
                if (string.IsNullOrEmpty(value))
                {
                    value = "";
                }
                // Values starting with "<p" or "<span" are written to a temp HTML file and
                // inserted with InsertFile, with conversion confirmation turned off. Any other
                // value is set as plain text.
                if (value.StartsWith("<p") || value.StartsWith("<span"))
                {
                    string fileName = GenerateHtmlFile(value);
                    contentControl.Range.InsertFile(fileName, Type.Missing, false);
                    var endPara = range.Paragraphs[range.Paragraphs.Count].Range;
                    // The range is narrowed to the last character of the final paragraph of the
                    // control, and that character is deleted when its Text reads empty.
                    endPara.SetRange(endPara.End - 1, endPara.End);
                    if (endPara.Text == "")
                    {
                        endPara.Delete();
                    }
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        try
                        {
                            // The temp file is removed after insertion, and a failure to delete it
                            // is ignored. GenerateHtmlFile returns null for an empty body, so
                            // nothing is deleted then.
                            File.Delete(fileName);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    range.Text = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool TrySetOptionsToRichTextBox(ContentControl contentControl, string value)
        {
            // The value is split on '、', ';' and '；' into option texts: "A；B" gives ["A", "B"]. A
            // null or empty value gives no options.
            List<string> optionTxtArr = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                optionTxtArr.AddRange(value.Split(new char[] { '、', ';', '；' }));
            }
            bool isDyCheckboxRichTextBox = false;
            try
            {
                using (Range ccRange = contentControl.Range)
                {
                    foreach (ContentControl dynamicWrapperCC in ccRange.ContentControls)
                    {
                        // Only nested controls tagged with
                        // CheckBoxHandler.CC_SDTPR_WRAPPING_ATTRIBUTE_VALUE are option wrappers.
                        // Each must hold a checkbox as its first inner control, and the second
                        // inner control holds the option text.
                        if (dynamicWrapperCC.Tag == CheckBoxHandler.CC_SDTPR_WRAPPING_ATTRIBUTE_VALUE)
                        {
                            isDyCheckboxRichTextBox = true;
                            using (ContentControls sdtCCs = dynamicWrapperCC.Range.ContentControls)
                            {
                                if (sdtCCs.Count == 0)
                                    continue;

                                ContentControl sameCheckbox = sdtCCs[1];
                                if (sameCheckbox.Type == WdContentControlType.wdContentControlCheckBox)
                                {
                                    if (sdtCCs.Count == 2)
                                    {
                                        // With two inner controls, the checkbox is ticked when the
                                        // label passes IsOptionMatch: label "A" with options ["A",
                                        // "B"] is ticked.
                                        string optionCheckBox = sdtCCs[2].Range.Text;
                                        sameCheckbox.Checked = IsOptionMatch(optionCheckBox, optionTxtArr);
                                    }
                                    else if (sdtCCs.Count == 3)
                                    {
                                        // With three inner controls, the checkbox is ticked when
                                        // any option starts with the label text. For example, the
                                        // label "Other" matches the option "Other: note".
                                        var txt = sdtCCs[2].Range.Text;
                                        if (optionTxtArr.FirstOrDefault(o => o.StartsWith(txt)) != null)
                                        {
                                            sameCheckbox.Checked = true;
                                        }
                                        else
                                        {
                                            sameCheckbox.Checked = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The result tells the caller whether any wrapper was found, even if none was
                    // ticked. After an exception the flag still reports wrappers seen before the
                    // failure.
                    return isDyCheckboxRichTextBox;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                return isDyCheckboxRichTextBox;
            }
        }

        /// <summary>
        /// Matches an exact option first. A label joined with '、' matches only when every non-empty
        /// part is among the options: "A、B" matches ["A", "B", "C"] but not ["A"].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsOptionMatch(string option, List<string> optionTxtArr)
        {
            if (optionTxtArr.Contains(option))
                return true;
            if (option.Contains("、"))//判断是对选
            {
                //都填写后检查各项选项是否需要联动
                if (option.Split(new char[] { '、' }, StringSplitOptions.RemoveEmptyEntries).All(a => optionTxtArr.Contains(a)))
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes the HTML body in GB2312, the same code page GetHtmlContent reads exports with.
        /// Empty input gives null and creates no file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GenerateHtmlFile(string bodyStr)
        {
            if (string.IsNullOrEmpty(bodyStr))
                return null;
            string fileName = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(fileName, bodyStr, System.Text.Encoding.GetEncoding("GB2312"));
            return fileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetContentControlValue_ComboBox(ContentControl contentControl, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "";
            }
            // "适用" selects the text of entry 1 and "不适用" the text of entry 2. These are the
            // positions GetCCValueBoolean reads as true and false, so the value round-trips. Any
            // other value is written as free text.
            if (string.Equals(value, "适用", StringComparison.OrdinalIgnoreCase))
            {
                using (var range = contentControl.Range)
                {
                    using (var listEntries = contentControl.DropdownListEntries)
                    {
                        // DropdownListEntries is 1-based; a list with fewer entries throws here,
                        // and SetContentControlValue logs it.
                        range.Text = listEntries[1].Text;
                    }
                }
            }
            else if (string.Equals(value, "不适用", StringComparison.OrdinalIgnoreCase))
            {
                using (var range = contentControl.Range)
                {
                    using (var listEntries = contentControl.DropdownListEntries)
                    {
                        range.Text = listEntries[2].Text;
                    }
                }
            }
            else
            {
                using (var range = contentControl.Range)
                {
                    range.Text = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetContentControlValue_DropdownList(ContentControl contentControl, string value)
        {
            // A non-empty value selects the first entry whose Value matches ignoring case; with no
            // match the control is left unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                using (ContentControlListEntries listEntries = contentControl.DropdownListEntries)
                {
                    foreach (ContentControlListEntry entry in listEntries)
                    {
                        if (string.Equals(entry.Value, value, StringComparison.OrdinalIgnoreCase))
                        {
                            entry.Select();
                            return;
                        }
                    }
                }
            }
            else
            {
                using (var listEntries = contentControl.DropdownListEntries)
                {
                    using (var placeHolder = contentControl.PlaceholderText)
                    {
                        // Empty value: if the placeholder text equals entry 1's text, that entry
                        // is selected. Otherwise a temporary entry named after the placeholder
                        // text, or "0" when there is none, is added, selected and deleted again.
                        if (placeHolder != null && placeHolder.Value == listEntries[1].Text)
                        {
                            listEntries[1].Select();
                            return;
                        }
                        else
                        {
                            if (placeHolder != null)
                                listEntries.Add(placeHolder.Value);
                            else
                                listEntries.Add("0");
                            listEntries.Last().Select();
                            listEntries.Last().Delete();
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetContentControlValue_TextBox(ContentControl contentControl, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "";
            }
            using (var range = contentControl.Range)
            {
                range.Text = value;
            }
        }

        /// <summary>
        /// Sets a checkbox and its paired checkbox as opposites. The XML mappings of both are
        /// removed first and restored in the finally block, with the stored custom XML nodes
        /// rewritten from the new Checked states.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetContentControlValue_CheckBox(ContentControl contentControl, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "";
            }
            var currXmlMapping = contentControl.XMLMapping;
            CustomXMLNode currCustomXNode = null;
            CustomXMLPart currXmlPart = null;
            if (currXmlMapping.IsMapped)
            {
                currCustomXNode = currXmlMapping.CustomXMLNode;
                currXmlPart = currXmlMapping.CustomXMLPart;
                currXmlMapping.Delete();//删除映射, 这步必须做
            }

            var theOtherCheckBox = CheckBoxHandler.GetPairedCheckbox(contentControl);
            CustomXMLNode theOtherCustomXNode = null;
            CustomXMLPart theOtherXmlPart = null;
            NetOffice.WordApi.XMLMapping theOtherXmlMapping = null;
            if (theOtherCheckBox != null)
            {
                theOtherXmlMapping = theOtherCheckBox.XMLMapping;
                if (theOtherXmlMapping.IsMapped)
                {
                    theOtherCustomXNode = theOtherXmlMapping.CustomXMLNode;
                    theOtherXmlPart = theOtherXmlMapping.CustomXMLPart;
                    theOtherXmlMapping.Delete();//删除映射, 这步必须做
                }
            }

            try
            {
                bool b;
                // "true" checks this box and unchecks the pair. Any unparseable value, including
                // empty, unchecks both, which GetCCValueBoolean reads back as null.
                if (bool.TryParse(value, out b))
                {
                    contentControl.Checked = b;
                    if (theOtherCheckBox != null)
                    {
                        theOtherCheckBox.Checked = !b;
                    }
                    return;
                }
                else
                {    //有“事实性”的对选情况下将另一个checkbox模拟成unchecked
                    contentControl.Checked = false;
                    if (theOtherCheckBox != null)
                    {
                        theOtherCheckBox.Checked = false;
                    }
                }
            }
            finally//因为删除导致要重新设置mapping，倘若不加finally，删除但没有映射结果比原因前更糟糕
            {
                // The mapping is restored in this finally block even when setting Checked throws.
                // The paired checkbox is mapped again against this checkbox's custom XML part, or
                // against its own part when this checkbox was not mapped.
                var mappingPart = currXmlPart ?? theOtherXmlPart;
                // The prefix is looked up in the chosen part's namespace manager and formatted
                // into the string passed as SetMapping's prefix-mapping argument. With no part it
                // is null, which formats as empty.
                var prefix = mappingPart != null ? mappingPart.NamespaceManager.LookupPrefix(@"") : null;
                string xpath = string.Format(@"/{0}:root/{0}:bookmark7", prefix, @"");
                CheckBoxHandler.SkipEventHandle = true;//映射期间跳过checkbox的两个（或三个）checkbox的onclick事件
                try
                {
                    // Only boxes that were mapped before have a stored node, so an unmapped
                    // checkbox stays unmapped.
                    if (currCustomXNode != null)
                    {
                        currCustomXNode.NodeValue = contentControl.Checked.ToString().ToLower();
                        currXmlMapping.SetMapping(currCustomXNode.XPath, xpath, currXmlPart);//映射时候，强制转小写值，不然赋值映射判断值总是false
                    }
                    if (theOtherCustomXNode != null)
                    {
                        theOtherCustomXNode.NodeValue = theOtherCheckBox.Checked.ToString().ToLower();
                        theOtherXmlMapping.SetMapping(theOtherCustomXNode.XPath, xpath, mappingPart);
                    }
                }
                finally
                {
                    // Reset in its own finally so that a SetMapping failure does not leave
                    // checkbox event handling switched off.
                    CheckBoxHandler.SkipEventHandle = false;
                }

            }
        }

        /// <summary>
        /// Unlocks each control in the range, both against deletion and against editing, so that
        /// Range.Delete is not blocked by a locked control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteRange(this Range range)
        {
            using (var ccs = range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
                range.Delete();
            }
        }

        /// <summary>
        /// Same unlocking as DeleteRange, applied to a table row before Row.Delete.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteRow(Row row)
        {
            using (var ccs = row.Range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
                row.Delete();
            }
        }

        /// <summary>
        /// Unlocks the control itself, the controls inside text frames of shapes in its range, and
        /// its nested controls. It then calls Delete(true), which removes the control together with
        /// its contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteContentControl(ContentControl contentControl)
        {
            contentControl.LockContents = false;
            contentControl.LockContentControl = false;
            using (var range = contentControl.Range)
            {
                foreach (Shape sp in range.ShapeRange)
                {
                    foreach (ContentControl ccSP in sp.TextFrame.TextRange.ContentControls)
                    {
                        ccSP.LockContentControl = false;
                        ccSP.LockContents = false;
                    }
                }
                foreach (ContentControl cc in contentControl.Range.ContentControls)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
            }
            contentControl.Delete(true);
        }

        /// <summary>
        /// Deletes a batch of controls with hidden text temporarily shown. Controls that
        /// GetHiddenCCs reports as hidden are removed with their contents and neighbouring
        /// characters. Others are removed while their contents are kept. A failure on one control
        /// is logged and the loop continues.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteContentControls(List<ContentControl> contentControls, Document wordDoc)
        {
            List<string> hiddenCCs = GetHiddenCCs(wordDoc);
            bool origShowHiddenText = false;
            try
            {
                // If reading ShowHiddenText throws, origShowHiddenText stays false, so the finally
                // block still sets the view to not showing hidden text.
                origShowHiddenText = wordDoc.ActiveWindow.View.ShowHiddenText;
                if (!origShowHiddenText)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogErrMsg(ex, "设置word文档的ShowHiddenText属性时出现异常");
                    }
                }
                foreach (ContentControl cc in contentControls)
                {
                    try
                    {
                        cc.LockContentControl = false;
                        cc.LockContents = false;
                        if (hiddenCCs.Contains(cc.ID))
                        {
                            using (var range = cc.Range)
                            {
                                UnlockRangeControl(range);
                                // The deletion is widened by one position before and two after the
                                // control: a control at 200–220 deletes 199–222.
                                range.SetRange(range.Start - 1, range.End + 2);
                                range.Delete();
                            }
                        }
                        else
                        {
                            // When the control shows its placeholder, that text is inserted before
                            // the control, so the wording remains as ordinary text after
                            // Delete(false).
                            if (cc.ShowingPlaceholderText)
                            {
                                using (var ccRange = cc.Range)
                                {
                                    try
                                    {
                                        ccRange.InsertBefore(ccRange.Text);
                                    }
                                    catch { }
                                }
                            }
                            // Delete(false) removes only the control and keeps its contents in the
                            // document.
                            cc.Delete(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogErrMsg(ex);
                    }
                }
            }
            finally
            {
                if (!origShowHiddenText)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = false;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogErrMsg(ex, "设置word文档的ShowHiddenText属性时出现异常");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the document package with the Open XML SDK and records the IDs of main-document
        /// sdt elements whose properties contain vanish, converting each through SdtIdHelper.
        /// Headers and footers are not inspected on this path. Any failure switches to checking
        /// each control's Font.Hidden through COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetHiddenCCs(Document wordDoc)
        {
            List<string> hiddenCCs = new List<string>();
            try
            {
                using (new ProcessTimer(typeof(LogHelper), "OOXML级别优化获取Docx中vanish的CC已完成"))
                {
                    using (var docxStream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
                    {
                        using (WordprocessingDocument doc = WordprocessingDocument.Open(docxStream, true))
                        {
                            foreach (SdtElement element in doc.MainDocumentPart.RootElement.Descendants<SdtElement>())
                            {
                                if (element.SdtProperties.Descendants<Vanish>().Any())
                                {
                                    // An element without an SdtId makes Val throw, which abandons
                                    // the whole Open XML pass and triggers the COM fallback.
                                    SdtId sdtId = element.Descendants<SdtId>().FirstOrDefault();
                                    hiddenCCs.Add(SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "OOXML级别优化获取Docx中vanish文本失败，降级为COM组件方法检索");
                try
                {
                    var allCCs = GetAllContentControls(wordDoc);
                    foreach (ContentControl cc in allCCs)
                    {
                        // Font.Hidden is -1 for hidden and wdUndefined for mixed formatting, so
                        // any non-zero value, partially hidden text included, counts as hidden.
                        if (cc.Range.Font.Hidden != 0)
                        {
                            hiddenCCs.Add(cc.ID);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    LogHelper.LogErrMsg(ex2, "根据CC Range字体属性判断，降级仍然获取vanish属性CC失败");
                }
            }
            return hiddenCCs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnlockRangeControl(Range range)
        {
            // Same unlocking loop as DeleteRange, without deleting anything.
            foreach (ContentControl cc in range.ContentControls)
            {
                cc.LockContents = false;
                cc.LockContentControl = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuildingBlock GetBuildingBlock(Document wordDoc, string name, string templatePath = null)
        {
            // Looks the block up in the attached template. When templatePath is given and differs
            // from the template's full name, ignoring case, that path is attached to the document
            // first, changing its template for good.
            NetOffice.WordApi.Template template = wordDoc.AttachedTemplate as Template;
            BuildingBlock bb = null;
            if (template != null)
            {
                if (!string.IsNullOrEmpty(templatePath))
                {
                    LogHelper.LogDebugMsg("debug12:{0} -->{1}", template.FullName, templatePath);
                    if (!string.Equals(template.FullName, templatePath, StringComparison.OrdinalIgnoreCase))
                    {
                        wordDoc.AttachedTemplate = templatePath;

                        template = wordDoc.AttachedTemplate as Template;
                        LogHelper.LogDebugMsg("debug12:{0} -->{1}", template.FullName, templatePath);
                    }
                }
                try
                {
                    // A missing entry name makes the indexer throw; this is logged with the name,
                    // and null is returned.
                    bb = template.BuildingBlockEntries[name];
                }
                catch (Exception ex2)
                {
                    LogHelper.LogErrMsg(ex2, "TryGetBlock():寻找block块【{0}】节点时出错", name);
                }
            }
            else
            {
                // Without an attached template, only the document path is logged, and the result
                // is null.
                LogHelper.LogErrMsg("无法获取 wordDoc:{0} 对象的模板", wordDoc.Path);
            }
            return bb;
        }

        /// <summary>
        /// Moves a NetOffice proxy in the parent/child tree: it detaches obj from its current
        /// parent, sets newParent, and registers obj as newParent's child, so obj is then tracked
        /// under newParent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetParentObject(this COMObject obj, COMObject newParent)
        {
            if (obj.ParentObject != null)
            {
                obj.ParentObject.RemoveChildObject(obj);
            }
            obj.ParentObject = newParent;
            newParent.AddChildObject(obj);
        }

        /// <summary>
        /// 按文档缓存内容控件的子类型
        /// </summary>
        public class ContentControlSubTypeCache
        {
            /// <summary>
            /// Maps a control ID to its subtype for one document; entries are filled in bulk by a
            /// single parse and never removed.
            /// </summary>
            private Dictionary<string, ContentControlSubType> cache;
            /// <summary>
            /// Document proxy obtained through DuplicateDocProxy when the cache is constructed.
            /// </summary>
            private Document doc;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ContentControlSubTypeCache GetInstance(Document doc)
            {
                // One cache per document. DocumentTags.Get is asked first; on null, a new cache is
                // built and stored with Set, so later calls for that document reuse it.
                ContentControlSubTypeCache instance = DocumentTags<ContentControlSubTypeCache>.Get(doc);
                if (instance == null)
                {
                    instance = new ContentControlSubTypeCache(doc);
                    DocumentTags<ContentControlSubTypeCache>.Set(doc, instance);
                }
                return instance;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ContentControlSubTypeCache(Document doc)
            {
                cache = new Dictionary<string, ContentControlSubType>();
                this.doc = WordHelper.DuplicateDocProxy(doc);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ContentControlSubType TryGetType(ContentControl cc)
            {
                // A hit returns at once. A miss parses the document and fills the cache for every
                // control found, then records this control's result.
                ContentControlSubType cached;
                if (cache.TryGetValue(cc.ID, out cached))
                {
                    return cached;
                }
                ContentControlSubType subType = GetCCSubType(cc);
                cache[cc.ID] = subType;
                return subType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ContentControlSubType GetCCSubType(ContentControl cc)
            {
                using (new ProcessTimer(typeof(LogHelper)))
                {
                    // Works on a read-only package built from the document's WordOpenXML. Each ID
                    // found in the main document, headers and footers is classified by its nearest
                    // enclosing sdt element. Entries already present are overwritten with the
                    // fresh result.
                    using (Range ccRange = cc.Range)
                    {
                        // A single cache miss parses the whole document's WordOpenXML and records
                        // every main-document, header and footer control, so later lookups hit the cache.
                        using (Stream packageStream = OpcHelper.GetPackageStreamFromRange(ccRange.Document.WordOpenXML))
                        {
                            using (WordprocessingDocument package = WordprocessingDocument.Open(packageStream, false))
                            {
                                foreach (SdtId sdtId in package.MainDocumentPart.Document.Descendants<SdtId>()
                                    .Concat(package.MainDocumentPart.HeaderParts.SelectMany(p => p.Header.Descendants<SdtId>()))
                                    .Concat(package.MainDocumentPart.FooterParts.SelectMany(p => p.Footer.Descendants<SdtId>())))
                                {
                                    OpenXmlElement parent = sdtId.Parent;
                                    // The walk goes up past SdtProperties to the first SdtElement
                                    // ancestor. That ancestor's kind (row, cell, block or other)
                                    // decides the subtype.
                                    while (parent != null && !(parent is SdtElement))
                                    {
                                        parent = parent.Parent;
                                    }
                                    string ccId = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val);
                                    ContentControlSubType subType = ContentControlSubType.Other;
                                    if (parent != null)
                                    {
                                        // Row-level, cell-level and block-level sdt elements map
                                        // to the three rich-text subtypes. Anything else, such as
                                        // a run-level sdt, is Other.
                                        if (parent is SdtRow)
                                            subType = ContentControlSubType.RichTextTableRow;
                                        else if (parent is SdtCell)
                                            subType = ContentControlSubType.RichTextTableCell;
                                        else if (parent is SdtBlock)
                                            subType = ContentControlSubType.RichTextParagraphs;
                                        else
                                            subType = ContentControlSubType.Other;
                                    }
                                    cache[ccId] = subType;
                                }
                            }
                            // If the control's ID was not found in the parsed parts, this indexer
                            // throws KeyNotFoundException to the caller.
                            return cache[cc.ID];
                        }
                    }
                }
            }
        }
    }
}
