/*
 * Keeps one custom task pane per Word window and one remembered visibility flag per document, so
 * the pane follows the document shown. Register must run first, because creating a pane uses the
 * stored add-in and pane type. Update and IsShowingTaskPane hold a shared lock, record the flag,
 * then find or create the window's pane and show or hide it. When the user closes or hides a pane,
 * the VisibleStateChange handler copies its state back into the flags, or drops the pane once its
 * window is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRILATO.Common.WordAddin;

using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class DelesFunc
    {
        /// <summary>
        /// Guards both dictionaries during Update and IsShowingTaskPane.
        /// </summary>
        static object syncObj = new object();
        //保存活动窗口的CTP
        static Dictionary<Window, CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Keys are document proxies compared with ==; a comparison that throws is caught so one
        /// dead entry does not stop the scan.
        /// </summary>
        static Dictionary<Document, bool> taskPaneVisibleDic = new Dictionary<Document, bool>();
        static WordAddinBase wordAddin;
        static Application wordApp;
        static Type taskpaneType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            // The application is reached through the _Application cast of the add-in's host and
            // kept so Unregister can dispose it.
            wordApp = ((_Application)wordAddin.Application).Application;
            taskpaneType = paneType;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            if (wordApp != null) wordApp.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                // A document not found here is added with false, so later calls find it and the
                // pane starts out hidden.
                foreach (KeyValuePair<Document, bool> keyValuePair in taskPaneVisibleDic)
                {
                    try
                    {
                        if (keyValuePair.Key == wordDoc)
                        {
                            return keyValuePair.Value;
                        }
                    }
                    catch
                    {

                    }
                }
                // The stored key is the proxy from DuplicateDocProxy, not the caller's object.
                Document dupWordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(dupWordDoc, false);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateDic(Document wordDoc, bool visible)
        {
            bool findKey = false;
            //已显示：此对象已经使用了自己的【辅助窗格】（列表存在）
            foreach (KeyValuePair<Document, bool> keyValuePair in taskPaneVisibleDic)
            {
                try
                {
                    if (keyValuePair.Key == wordDoc)
                    {
                        // Writing to the dictionary changes the enumerated collection, so the loop
                        // must break right after it.
                        taskPaneVisibleDic[keyValuePair.Key] = visible;
                        findKey = true;
                        break;
                    }
                }
                catch
                {

                }
            }
            if (!findKey)
            {
                Document dupWordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(dupWordDoc, visible);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document key = null;
            try
            {
                // Looked up again after UpdateDic; null means the comparison failed, which the
                // catch turns into a hidden pane and an early return.
                key = taskPaneVisibleDic.Keys.FirstOrDefault(k => k == wordDoc);
            }
            catch
            {

            }
            // Finding or creating the pane before the null check means even a dead document's
            // window ends up with a hidden pane.
            CustomTaskPane taskPane = GetTaskPane(wordDoc);
            if (key == null) //遇到过一次！关闭文档继续操作后， 下面的Visible属性会访问到被释放的文档对象->访问UncastedObject->报错
            {
                taskPane.Visible = false;
                return;
            }
            // Content is refreshed only when the pane turns from hidden to shown; re-showing a
            // visible pane does nothing.
            if (taskPane.Visible != visible)
            {
                taskPane.Visible = visible;
                if (visible)
                {
                    // SetViewInfo is called at runtime through dynamic because the pane type is
                    // only known from Register; any failure is ignored.
                    dynamic paneControl = taskPane.ContentControl;
                    try
                    {
                        paneControl.SetViewInfo(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                    }
                    catch
                    {
                    }

                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateView(Document wordDoc)
        {
            //当当前活动文档有修改时，因激活下一个文档导致的关闭文档也会触发此方法
            if (IsShowingTaskPane(wordDoc))
            {
                dynamic paneControl = GetTaskPane(wordDoc).ContentControl;
                try
                {
                    paneControl.SetViewInfo(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                }
                catch
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // Panes are keyed by the document's active window, so a second window on the same
            // document gets its own pane.
            using (Window curWindow = wordDoc.ActiveWindow)
            {
                foreach (KeyValuePair<Window, CustomTaskPane> keyValuePair in taskPanes)
                {
                    try
                    {
                        if (keyValuePair.Key == curWindow)
                        {
                            return keyValuePair.Value;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            CustomTaskPane customTaskPane = ConstructTaskPane();
            // Stored under the pane's own Window, which the next lookup compares against the
            // document's active window.
            taskPanes.Add(customTaskPane.Window as Window, customTaskPane);
            return customTaskPane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CustomTaskPane ConstructTaskPane()
        {
            // Uses the add-in and pane type saved by Register; calling this before Register fails.
            NetOffice.OfficeApi.Tools.TaskPaneInfo taskPaneInfo = wordAddin.TaskPanes.Add(taskpaneType, "工具箱");
            taskPaneInfo.Visible = false;
            taskPaneInfo.DockPosition = NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionRight;
            //向Pane控件传入自定义参数
            taskPaneInfo.Arguments = new object[] { wordAddin };

            taskPaneInfo.DockPositionRestrict = NetOffice.OfficeApi.Enums.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            CustomTaskPane customTaskPane = wordAddin.TaskPaneFactory.CreateCTP(taskPaneInfo.Type.FullName, "工具箱") as CustomTaskPane;
            customTaskPane.Width = 400;

            //保存CTP引用，待AddIn关闭时统一销毁
            taskPaneInfo.Pane = customTaskPane;
            //绑定事件
            taskPaneInfo.AssignEvents();
            //标记CTP（以便销毁）
            taskPaneInfo.IsLoaded = true;
            // Lets pane visibility changes flow back into taskPaneVisibleDic and the ribbon.
            customTaskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return taskPaneInfo.Pane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            // The handler's pane reference is disposed when the handler ends, whatever path it
            // takes.
            using (CustomTaskPaneInst)
            {
                foreach (KeyValuePair<Window, CustomTaskPane> keyValuePair in taskPanes)
                {
                    if (keyValuePair.Value == CustomTaskPaneInst)
                    {
                        // A pane with no window belongs to a closed window, so it is deleted and
                        // its entry removed.
                        if (CustomTaskPaneInst.Window == null)
                        {
                            keyValuePair.Value.Delete();
                            taskPanes.Remove(keyValuePair.Key);
                        }
                        else
                        {
                            try
                            {
                                using (Document doc = keyValuePair.Key.Document)
                                {
                                    foreach (KeyValuePair<Document, bool> kvp in taskPaneVisibleDic)
                                    {
                                        if (kvp.Key == doc)
                                        {
                                            taskPaneVisibleDic[kvp.Key] = CustomTaskPaneInst.Visible;
                                            break;
                                        }
                                    }
                                    // The ribbon is refreshed so buttons tied to pane visibility
                                    // show the new state.
                                    wordAddin.RibbonUI.Invalidate();
                                }
                            }
                            catch
                            {
                                // If the window's document cannot be reached, the pane is treated
                                // as orphaned and removed.
                                keyValuePair.Value.Delete();
                                taskPanes.Remove(keyValuePair.Key);
                            }
                        }
                        // The return right after any Remove stops the loop before the changed
                        // dictionary is enumerated again.
                        return;
                    }
                }
            }
        }
    }
}
