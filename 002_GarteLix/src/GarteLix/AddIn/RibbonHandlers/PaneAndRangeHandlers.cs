/*
 * Ribbon handlers for a Word add-in that show or hide per-document task panes (a document map, an
 * input-prompt pane, a check-result pane) and delete the current selection. Word calls each
 * handler's RibbonIds, GetImage, GetEnabled and GetPressed when drawing or invalidating the
 * ribbon, and calls OnRibbonAction on a click. Panes are fetched per document from
 * TaskPaneManager, keyed by the holder type. Each Show makes the pane visible, attaches a
 * visibility handler and passes the document to the hosted WPF control. Deletion unlocks content
 * controls inside WordAppLockScreen, TurnoffTrackVersion and CustomRecord scopes.
 */
using PRILATO.Common.Utils.ResultExtensions;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using PRILATO.XBRL;
using PRILATO.XBRL.Metadata;
using PRILATO.XBRL.Metadata.TaxonomyTextRecord;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using GarteLix.Addin.Core;
using GarteLix.Addin.RibbonHandlers;
using GarteLix.Addin.WpfControls;
using GarteLix.Addin.Work.DllLoader.Report;
using GarteLix.Addin.Work.DllLoader.Document;

namespace GarteLix.Addin.RibbonHandlers
{
    //报告映射
    class ShowDocumentMap : RibbonHandlerBase
    {
        //该处理类可处理的控件ID
        public override string[] RibbonIds
        {
            // Returns a new one-element array on every call, so this handler answers only the
            // document-map button.
            get { return new string[] { RibbonIdConst.ShowDocumentMap }; }
        }

        //加载图片，返回null将使用默认图片
        public override Bitmap GetImage(IRibbonControl control)
        {
            return null;
        }

        //是否可用
        public override bool GetEnabled(IRibbonControl control)
        {
            // The hosting document is disposed when the using block ends. The button is enabled
            // only for a report, as judged by DocumentInfo, that holds at least one content
            // control.
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                return DocumentInfo.Get(wordDoc).IsReport
                    && wordDoc.ContentControls.Any();
            }
        }

        //是否被选择
        public override bool GetPressed(IRibbonControl control)
        {
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                // The toggle mirrors the pane's real visibility, so re-reading it after an
                // invalidation keeps the button in step with the pane.
                return GetPaneVisible(wordDoc);
            }
        }

        public static bool GetPaneVisible(NetOffice.WordApi.Document wordDoc)
        {
            var taskPane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            // Returns false when no pane exists for the document as well as when it exists but is
            // hidden.
            return taskPane != null && taskPane.Visible;
        }

        public static void Dispose()
        {
            // Disposes the document-map panes of every document at once, not just one document's
            // pane.
            TaskPaneManager<DocumentMappingPanelHolder>.DisposeAll();
        }

        //点击事件
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // Acts on the active document rather than the control's hosting document, and returns
            // quietly when there is none.
            using (var wordDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (wordDoc == null)
                    return;

                // A null pressed value does nothing; true shows the pane and false hides it.
                if (pressed.HasValue)
                {
                    if (pressed == true)
                    {
                        Show(wordDoc);
                    }
                    else
                    {
                        Hide(wordDoc);
                    }
                }
            }
        }

        //显示工作表
        public static void Show(NetOffice.WordApi.Document wordDoc)
        {
            var taskPane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            if (taskPane != null)
            {
                taskPane.Visible = true;
                taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                // Removing before adding leaves exactly one subscription, even when Show runs many
                // times on the same pane.
                taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

                // 打开任务窗格时, 连带刷新
                var holder = taskPane.ContentControl as DocumentMappingPanelHolder;
                // The map is rebuilt from the document on every Show, which matters because hiding
                // the pane disposes the WPF control.
                holder.WpfControl.Refresh(wordDoc);
            }
        }

        // 任务窗格关闭则按钮状态改变
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // Invalidating makes Word call GetPressed again, so the toggle turns off when the user
            // closes the pane with its own close button.
            WordAddinBase.Instance.RibbonUI.InvalidateControl(RibbonIdConst.ShowDocumentMap);

            // The WPF control is disposed only on hide; the pane itself stays in TaskPaneManager
            // and is refreshed on the next Show.
            if (!customTaskPaneInst.Visible)
            {
                var holder = customTaskPaneInst.ContentControl as DocumentMappingPanelHolder;
                holder?.WpfControl.Dispose();
            }
        }

        //关闭工作表
        public static void Hide(NetOffice.WordApi.Document wordDoc)
        {
            var taskPane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            if (taskPane != null)
            {
                // Only visibility changes here; the visibility handler then invalidates the button
                // and disposes the WPF control.
                taskPane.Visible = false;
            }
        }
    }

    //输入提示
    class ShowPrompt : RibbonHandlerBase
    {
        //该处理类可处理的控件ID
        public override string[] RibbonIds
        {
            // Both buttons share this handler, which is why the visibility handler below
            // invalidates both IDs.
            get { return new string[] { RibbonIdConst.ShowPrompt, RibbonIdConst.ShowPlaceholderPrompt }; }
        }

        //加载图片，返回null将使用默认图片
        public override Bitmap GetImage(IRibbonControl control)
        {
            return null;
        }

        //是否可用
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                // With no hosting document the buttons are disabled before any document check
                // runs.
                if (wordDoc == null)
                    return false;

                // Either test is enough. A document that DocumentContext marks as a report is
                // enabled even when DocumentInfo does not mark it as one or it has no content
                // controls.
                return (DocumentInfo.Get(wordDoc).IsReport && wordDoc.ContentControls.Any()) ||
                    DocumentContext.GetContext(wordDoc).IsReport;
            }
        }

        //是否被选择
        public override bool GetPressed(IRibbonControl control)
        {
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                NetOffice.OfficeApi.CustomTaskPane taskPane = null;
                // DocumentInfo is checked first, so a document that both tests accept uses the
                // input-prompt pane. The placeholder pane is used only otherwise, and a document
                // that neither test accepts reads as not pressed.
                if (DocumentInfo.Get(wordDoc).IsReport)
                {
                    taskPane = TaskPaneManager<InputPromptPanelHolder>.GetTaskPane(wordDoc);
                }
                else if (DocumentContext.GetContext(wordDoc).IsReport)
                {
                    taskPane = TaskPaneManager<PlaceHolderContentControlHolder>.GetTaskPane(wordDoc);
                }

                if (taskPane != null)
                    return taskPane.Visible;

                return false;
            }
        }

        //点击事件
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var wordDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (wordDoc == null)
                    return;

                if (pressed.HasValue)
                {
                    if (pressed == true)
                    {
                        Show(wordDoc);
                    }
                    else
                    {
                        Hide(wordDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the pane type with the same precedence as GetPressed and Hide, so the button
        /// state and the pane that is shown refer to the same pane.
        /// </summary>
        public static void Show(NetOffice.WordApi.Document wordDoc)
        {
            NetOffice.OfficeApi.CustomTaskPane taskPane = null;
            if (DocumentInfo.Get(wordDoc).IsReport)
            {
                taskPane = TaskPaneManager<InputPromptPanelHolder>.GetTaskPane(wordDoc);
                if (taskPane != null)
                {
                    taskPane.Visible = true;
                    taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                    // Remove-then-add keeps a single subscription across repeated Show calls.
                    taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

                    var holder = taskPane.ContentControl as InputPromptPanelHolder;
                    // Binds the prompt pane to this document after it has been made visible.
                    holder.WpfControl.SetHostingDocument(wordDoc);
                }
            }
            else if (DocumentContext.GetContext(wordDoc).IsReport)
            {
                taskPane = TaskPaneManager<PlaceHolderContentControlHolder>.GetTaskPane(wordDoc);
                if (taskPane != null)
                {
                    taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                    // Here the handler is attached and the document bound before Visible is set,
                    // so the control already holds the document when the pane appears.
                    taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

                    var holder = taskPane.ContentControl as PlaceHolderContentControlHolder;
                    holder.WpfControl.SetHostingDocument(wordDoc);

                    taskPane.Visible = true;
                }
            }
        }

        public static void Dispose()
        {
            // Disposes only input-prompt panes; placeholder panes are not covered by this call.
            TaskPaneManager<InputPromptPanelHolder>.DisposeAll();
        }

        /// <summary>
        /// Picks the pane by the same precedence as Show and does nothing when no pane exists.
        /// </summary>
        public static void Hide(NetOffice.WordApi.Document wordDoc)
        {
            NetOffice.OfficeApi.CustomTaskPane taskPane = null;
            if (DocumentInfo.Get(wordDoc).IsReport)
            {
                taskPane = TaskPaneManager<InputPromptPanelHolder>.GetTaskPane(wordDoc);
            }
            else if (DocumentContext.GetContext(wordDoc).IsReport)
            {
                taskPane = TaskPaneManager<PlaceHolderContentControlHolder>.GetTaskPane(wordDoc);
            }

            if (taskPane != null)
                taskPane.Visible = false;
        }

        // 任务窗格关闭则按钮状态改变
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // Both button IDs are invalidated because either could show this pane. Unlike the
            // document map, the WPF control is not disposed on hide.
            WordAddinBase.Instance.RibbonUI.InvalidateControl(RibbonIdConst.ShowPrompt);
            WordAddinBase.Instance.RibbonUI.InvalidateControl(RibbonIdConst.ShowPlaceholderPrompt);
        }
    }

    /// <summary>
    /// 删除区域
    /// </summary>
    class DeleteRange : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get { return new string[] { RibbonIdConst.DeleteRange }; }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            // Loaded from an embedded resource; TryGetImage is expected to cope with a missing
            // image.
            return ResourceHelper.TryGetImage("del.png");
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            // Always enabled; OnRibbonAction decides which delete path applies.
            return true;
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                // Report documents, as judged by DocumentInfo, go through the confirmation path
                // below; all others are handed to DelRangeFunc.
                if (DocumentInfo.Get(wordDoc).IsReport)
                {
                    DelSelectionRange(wordDoc);
                }
                else
                {
                    DelRangeFunc.DelSelectionRange(wordDoc);
                }
            }
        }

        /// <summary>
        /// 删除选中范围
        /// </summary>
        private static void DelSelectionRange(NetOffice.WordApi.Document wordDoc)
        {
            try
            {
                var sel = wordDoc.Application.Selection;
                var selRange = sel.Range;
                // A collapsed selection has nothing to delete, so it returns before asking the
                // user.
                if (selRange.Start == selRange.End)
                    return;

                var msgRes = MessageBoxHelper.Show("请确认是否删除所选范围所在位置？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                // Any answer other than OK, including closing the dialog, cancels the deletion.
                if (msgRes != DialogResult.OK)
                    return;

                Delete(wordDoc, sel);
            }
            catch (Exception ex)
            {
                // Every failure, including one inside Delete, is logged and reported with one
                // generic message.
                LogHelper.LogErrMsg(ex);
                MessageBoxHelper.Show("删除选择范围失败");
            }
        }

        /// <summary>
        /// Deletes a range. When the range's text equals that of its parent content control and
        /// that control still shows placeholder text, the control is removed whole. Otherwise every
        /// content control inside the range is unlocked and the range is deleted.
        /// </summary>
        public static void Delete(NetOffice.WordApi.Document wordDoc, Range selRange)
        {
            using (new WordAppLockScreen())
            using (new TurnoffTrackVersion(wordDoc))
            {
                // Any error while testing the parent control is ignored, and the general delete
                // below still runs.
                try
                {
                    var ccLevel1 = selRange.ParentContentControl;
                    if (ccLevel1 != null)
                    {
                        var ccLevel1Range = ccLevel1.Range;
                        if (ccLevel1.ShowingPlaceholderText && selRange.Text == ccLevel1Range.Text)
                        {
                            //删除一级ContentControl是必须勾选的，否则仍存在
                            using (new CustomRecord(ConstValues.CustomRecordId))
                            {
                                // A content control with LockContentControl set cannot be deleted,
                                // so the lock is cleared first. Delete(true) removes the control
                                // together with its contents.
                                ccLevel1.LockContentControl = false;
                                ccLevel1.Delete(true);
                            }
                            // Returning here skips the general delete, which would otherwise act
                            // on a range that no longer exists.
                            return;
                        }
                    }
                }
                catch
                { }

                using (new CustomRecord(ConstValues.CustomRecordId))
                {
                    // Both locks are cleared on each contained control, so neither the control nor
                    // its contents can block the range delete.
                    using (var ccs = selRange.ContentControls)
                    {
                        foreach (ContentControl cc in ccs)
                        {
                            cc.LockContentControl = false;
                            cc.LockContents = false;
                        }
                        selRange.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Selection variant of Delete with the same placeholder check, plus special handling when
        /// the selection lies inside a table.
        /// </summary>
        public static void Delete(NetOffice.WordApi.Document wordDoc, Selection sel)
        {
            using (new WordAppLockScreen())
            using (new TurnoffTrackVersion(wordDoc))
            {
                // The selection's range is disposed when this block ends, covering the early
                // return too.
                using (var selRange = sel.Range)
                {
                    try
                    {
                        var ccLevel1 = selRange.ParentContentControl;
                        if (ccLevel1 != null)
                        {
                            var ccLevel1Range = ccLevel1.Range;
                            if (ccLevel1.ShowingPlaceholderText && selRange.Text == ccLevel1Range.Text)
                            {
                                //删除一级ContentControl是必须勾选的，否则仍存在
                                using (new CustomRecord(ConstValues.CustomRecordId))
                                {
                                    ccLevel1.LockContentControl = false;
                                    ccLevel1.Delete(true);
                                }
                                return;
                            }
                        }
                    }
                    catch
                    { }

                    using (new CustomRecord(ConstValues.CustomRecordId))
                    {
                        using (var ccs = selRange.ContentControls)
                        {
                            foreach (ContentControl cc in ccs)
                            {
                                cc.LockContentControl = false;
                                cc.LockContents = false;
                            }
                            // Information returns an object, so it is cast to bool. Inside a table
                            // the deletion is first tried as a Backspace keystroke.
                            if ((bool)sel.Information(WdInformation.wdWithInTable))
                            {
                                var begin = sel.Start;
                                var end = sel.End;
                                var docRange = wordDoc.Range();
                                // The document end is recorded before the keystroke so a change in
                                // it can show whether Backspace removed anything.
                                var docEnd = docRange.End;
                                sel.TypeBackspace();
                                var curDocEnd = docRange.End;
                                // The live document range is read again after Backspace. If its
                                // end is unchanged, for example 500 before and 500 after, nothing
                                // was removed, so the original span is restored on selRange and
                                // deleted directly.
                                if (docEnd == curDocEnd)
                                {
                                    selRange.SetRange(begin, end);
                                    selRange.Delete();
                                }
                            }
                            else
                            {
                                selRange.Delete();
                            }
                        }
                    }
                }
            }
        }

        // 选区最后一段落是否位于ContentControl最后一段落之后
        public static bool IsLastParaInSectionCC(Selection sel)
        {
            // Returns true when the selection's last paragraph starts exactly where its parent
            // content control's last paragraph range ends. For example, if the control's last
            // paragraph ends at 120 and the selection's last paragraph starts at 120, the result
            // is true. It is false outside a content control, when there is no parent, or on any
            // exception.
            try
            {
                var isInCC = (bool)sel.Information(WdInformation.wdInContentControl);
                if (!isInCC)
                    return false;

                var selRange = sel.Range;
                var parentCC = selRange.ParentContentControl;
                if (parentCC == null)
                    return false;

                // Both paragraph ranges are disposed once their End and Start have been read.
                using (var ccLastParaRange = parentCC.Range.Paragraphs.Last.Range)
                using (var selLastParaRange = selRange.Paragraphs.Last.Range)
                {
                    var ccRangeEnd = ccLastParaRange.End;
                    var selStart = selLastParaRange.Start;

                    return ccRangeEnd == selStart;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    // 检查和修复
    class CheckAndRepair : RibbonHandlerBase
    {
        //该处理类可处理的控件ID
        public override string[] RibbonIds
        {
            get { return new string[] { RibbonIdConst.CheckAndRepair }; }
        }

        //加载图片，返回null将使用默认图片
        public override Bitmap GetImage(IRibbonControl control)
        {
            // Loads this button's image from the embedded resources.
            return ResourceHelper.TryGetImage("checkAndRepair.png");
        }

        //是否可用
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var hostingDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var wordDoc = hostingDoc;
                // With no hosting document the button is disabled.
                if (wordDoc == null)
                    return false;

                // Enabled only for documents that DocumentInfo marks as reports; DocumentContext
                // is not consulted here.
                return DocumentInfo.Get(wordDoc).IsReport;
            }
        }

        //点击事件
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // The pressed value is ignored, so every click shows the pane, and it is never hidden
            // from here.
            using (var wordDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (wordDoc == null)
                    return;

                Show(wordDoc);
            }
        }

        //显示工作表
        public static void Show(NetOffice.WordApi.Document wordDoc)
        {
            // Shows the pane, attaches a single visibility handler and reruns the check for this
            // document on every Show.
            var taskPane = TaskPaneManager<CheckResultPanelHolder>.GetTaskPane(wordDoc);
            if (taskPane != null)
            {
                taskPane.Visible = true;
                taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

                // 打开任务窗格时, 连带刷新
                var holder = taskPane.ContentControl as CheckResultPanelHolder;
                // The check is rerun on every Show, which matters because hiding the pane disposes
                // the WPF control.
                holder.WpfControl.Refresh(wordDoc);
            }
        }

        public static void Dispose()
        {
            // Disposes the check-result panes of every document.
            TaskPaneManager<CheckResultPanelHolder>.DisposeAll();
        }

        // 任务窗格关闭则按钮状态改变
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // No ribbon invalidation is needed, because this button has no pressed state. Only the
            // WPF control is disposed when the pane is hidden.
            if (!customTaskPaneInst.Visible)
            {
                var holder = customTaskPaneInst.ContentControl as CheckResultPanelHolder;
                holder?.WpfControl.Dispose();
            }
        }
    }
}
