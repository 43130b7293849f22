/*
 * Drives a ribbon toggle that shows or hides the per-document content control task pane.
 * OnRibbonAction works on the active document and calls Show or Hide according to the toggle
 * state. Show attaches a visibility handler that refreshes the ribbon button and loads the WPF
 * panel whenever the pane becomes visible. GetPressed reports the pane's visibility so the toggle
 * stays in step with the pane.
 */
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common.Utils.Extensions;
using System.Drawing;
using NetOffice.OfficeApi.Enums;
using PRILATO.Common;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 打开内容选择任务窗格
    /// </summary>
    class ShowContentControlPanel : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return new[] { "btnContentControlPane" };
            }
        }

        public static void Show(Document wordDoc)
        {
            var taskPane = TaskPaneManager<ContentControlPanelPanelHolder>.GetTaskPane(wordDoc);
            if (taskPane != null)
            {
                // Removing the handler before adding it keeps a single subscription across
                // repeated Show calls, so Load runs once per visibility change.
                taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;
                taskPane.Visible = true;
            }
        }

        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // Invalidating makes the ribbon query GetPressed again, so a visibility change made
            // outside the button is reflected in the toggle.
            WordAddinBase.Instance.RibbonUI.InvalidateControl("btnContentControlPane");

            var holder = customTaskPaneInst.ContentControl as ContentControlPanelPanelHolder;
            if (customTaskPaneInst.Visible)
            {
                holder.WpfControl.Load();
            }
        }

        public static void Hide(Document wordDoc)
        {
            var taskPane = TaskPaneManager<ContentControlPanelPanelHolder>.GetTaskPane(wordDoc);
            if (taskPane != null)
            {
                taskPane.Visible = false;
            }
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var doc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (doc == null)
                {
                    return;
                }

                // With no pressed value, neither Show nor Hide runs.
                if (pressed.HasValue)
                {
                    if (pressed ?? false)
                    {
                        Show(doc);
                    }
                    else
                    {
                        Hide(doc);
                    }
                }

            }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return null;
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            return true;
        }

        public override bool GetPressed(IRibbonControl control)
        {
            using (var doc = WordAddinBase.Instance.Application.GetHostingDoc(control))
            {
                // The pane is looked up for the document hosting the control; with no pane, the
                // toggle shows as not pressed.
                var taskPane = TaskPaneManager<ContentControlPanelPanelHolder>.GetTaskPane(doc);
                if (taskPane != null)
                {
                    return taskPane.Visible;
                }
                return false;
            }
        }
    }
}
