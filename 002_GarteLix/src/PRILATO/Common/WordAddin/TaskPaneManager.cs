/*
 * Keeps one Word custom task pane of type TPane per document window, creating it on first request
 * and reusing it afterwards. The static constructor runs once for each closed generic type. It
 * reads TPane's CustomPaneAttribute, or falls back to a default with width 400 and no height, and
 * subscribes to Word's document-open, new-document and document-closed events. GetTaskPane
 * searches the shared list for a pane whose window equals the document's active window; otherwise
 * it builds one through ConstructTaskPane and records it. The three event handlers hide listed
 * panes whose window has no document or shows the affected document, and DisposeAll hides every
 * pane and empties the list.
 */
using GalaSoft.MvvmLight.Ioc;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.Tools;
using NetOffice.OfficeApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// The type parameter names the pane class, and its attribute sets title, size and docking;
    /// each closed type such as TaskPaneManager&lt;A&gt; and TaskPaneManager&lt;B&gt; has its own
    /// static list, lock and attribute.
    /// </summary>
    internal class TaskPaneManager<TPane>
    {
        /// <summary>
        /// Entries are added by GetTaskPane and removed only by DisposeAll, so panes of closed
        /// documents stay in the list, merely hidden.
        /// </summary>
        private static List<CustomTaskPane> taskPanes;

        /// <summary>
        /// Taken only by GetTaskPane around its search-and-add; the event handlers and DisposeAll
        /// walk the list without it.
        /// </summary>
        private static Object syncRoot;

        private static CustomPaneAttribute customPaneAttr;

        static TaskPaneManager()
        {
            taskPanes = new List<CustomTaskPane>();
            syncRoot = new object();
            customPaneAttr = null;
            // Passing false means the attribute must sit on TPane itself, not on a base class;
            // AllowMultiple is false, so at most one is found.
            var attrs = typeof(TPane).GetCustomAttributes(typeof(CustomPaneAttribute), false);
            if (attrs.Length > 0)
            {
                customPaneAttr = attrs.FirstOrDefault() as CustomPaneAttribute;
            }
            else
            {
                // Height int.MinValue is the marker that ConstructTaskPane reads as "leave the
                // height to Word".
                customPaneAttr = new CustomPaneAttribute()
                {
                    Title = null,
                    Width = 400,
                    Height = int.MinValue
                };
            }
            // These subscriptions need WordAddinBase.Instance and its Application to exist when
            // the type is first used; if the static constructor throws, every later use of this
            // closed type fails with a TypeInitializationException.
            DocumentCloseListener.DocumentClosed += DocumentCloseListener_DocumentClosed;
            WordAddinBase.Instance.Application.NewDocumentEvent += Application_NewDocumentEvent;
            WordAddinBase.Instance.Application.DocumentOpenEvent += Application_DocumentOpenEvent;
        }

        /// <summary>
        /// A pane is also hidden when its window no longer reports a document, not only when it
        /// shows the opened one.
        /// </summary>
        private static void Application_DocumentOpenEvent(Document Doc)
        {
            foreach (var item in taskPanes)
            {
                try
                {
                    // If the cast yields null, reading Document throws, and the empty catch skips
                    // that pane as it does any COM error, so the loop goes on to the next pane.
                    using (NetOffice.WordApi.Window windowInTaskPane = item.Window as NetOffice.WordApi.Window)
                    {
                        if (windowInTaskPane.Document == null || windowInTaskPane.Document == Doc)
                        {
                            item.Visible = false;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 关闭task
        /// </summary>
        private static void Application_NewDocumentEvent(Document Doc)
        {
            // Same hiding rule as the open and close handlers, applied when a new document is
            // created.
            foreach (var item in taskPanes)
            {
                try
                {
                    using (NetOffice.WordApi.Window windowInTaskPane = item.Window as NetOffice.WordApi.Window)
                    {
                        if (windowInTaskPane.Document == null || windowInTaskPane.Document == Doc)
                        {
                            item.Visible = false;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 关闭task
        /// </summary>
        private static void DocumentCloseListener_DocumentClosed(Document wordDoc)
        {
            // Closed documents only hide their panes; the entries stay in the list for the window
            // comparisons in GetTaskPane.
            foreach (var item in taskPanes)
            {
                try
                {
                    using (NetOffice.WordApi.Window windowInTaskPane = item.Window as NetOffice.WordApi.Window)
                    {
                        if (windowInTaskPane.Document == null || windowInTaskPane.Document == wordDoc)
                        {
                            item.Visible = false;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获取或新建任务面板
        /// </summary>
        public static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // A null document returns null without touching the list or the lock.
            if (wordDoc == null)
            {
                return null;
            }
            lock (syncRoot)
            {
                foreach (var item in taskPanes)
                {
                    try
                    {
                        using (NetOffice.WordApi.Window windowInTaskPane = item.Window as NetOffice.WordApi.Window)
                        {
                            // Matching is by window, not by document, so a document shown in two
                            // windows gets a separate pane for each window.
                            if (windowInTaskPane == wordDoc.ActiveWindow)
                            {
                                return item;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // ConstructTaskPane returns null when the add-in has no task pane factory; nothing
                // is stored then, and the caller receives null.
                var taskPane = ConstructTaskPane(wordDoc);
                if (taskPane != null)
                {
                    taskPanes.Add(taskPane);
                }
                return taskPane;
            }
        }

        /// <summary>
        /// ConstructTaskPane
        /// </summary>
        private static CustomTaskPane ConstructTaskPane(Document wordDoc)
        {
            if (WordAddinBase.Instance.TaskPaneFactory == null)
                return null;
            // The pane is first registered in the add-in's TaskPanes collection with TPane's type
            // and title, then created by the factory in the document's active window and stored
            // back into that registration.
            var taskPaneInfo = WordAddinBase.Instance.TaskPanes.Add(typeof(TPane),
                TaskPaneManager<TPane>.customPaneAttr.Title);
            // Panes start hidden; callers decide when to show them.
            taskPaneInfo.Visible = false;
            taskPaneInfo.DockPosition = customPaneAttr.DockPosition;
            // The add-in instance is handed to the pane type as its constructor argument.
            taskPaneInfo.Arguments = new object[] { WordAddinBase.Instance };
            taskPaneInfo.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            var taskPane = WordAddinBase.Instance.TaskPaneFactory.CreateCTP(
                taskPaneInfo.Type.FullName,
                TaskPaneManager<TPane>.customPaneAttr.Title,
                wordDoc.ActiveWindow) as CustomTaskPane;
            taskPaneInfo.Pane = taskPane;
            taskPane.DockPosition = customPaneAttr.DockPosition;
            taskPaneInfo.AssignEvents();
            taskPaneInfo.IsLoaded = true;
            // Example: the default attribute has Width 400 and Height int.MinValue, so the width
            // is set to 400 and the height keeps Word's value.
            if (customPaneAttr.Width != int.MinValue)
            {
                taskPaneInfo.Pane.Width = customPaneAttr.Width;
            }
            if (customPaneAttr.Height != int.MinValue)
            {
                taskPaneInfo.Pane.Height = customPaneAttr.Height;
            }
            return taskPaneInfo.Pane;
        }

        /// <summary>
        /// 释放所有
        /// </summary>
        public static void DisposeAll()
        {
            // A pane that fails to hide is ignored, so the list is cleared whatever happens to the
            // individual panes.
            foreach (var item in taskPanes)
            {
                try
                {
                    item.Visible = false;
                }
                catch
                {
                }
            }
            taskPanes.Clear();
        }
    }

    /// <summary>
    /// Read once per pane type by TaskPaneManager's static constructor; placing it on a class is
    /// optional.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class CustomPaneAttribute : Attribute
    {
        private string title;

        private int height;

        /// <summary>
        /// default 400
        /// </summary>
        private int width;

        private MsoCTPDockPosition dockPosition;

        private MsoCTPDockPositionRestrict dockPositionRestrict;

        /// <summary>
        /// Defaults are docked right, no docking restriction, width 400, and Height int.MinValue
        /// meaning the height is not set.
        /// </summary>
        public CustomPaneAttribute()
            : base()
        {
            this.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            this.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            this.Width = 400;
            this.Height = int.MinValue;
        }

        public string Title { get => title; set => title = value; }
        public int Height { get => height; set => height = value; }
        public int Width { get => width; set => width = value; }
        public MsoCTPDockPosition DockPosition { get => dockPosition; set => dockPosition = value; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get => dockPositionRestrict; set => dockPositionRestrict = value; }
    }
}
