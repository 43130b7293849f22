/*
 * Records Word documents in a file-history store once their windows close, and tells a separate
 * main program that the list changed. Register hooks Word's before-close and quit events.
 * Before-close subscribes a one-shot window-deactivate handler, which keys a DocInfo by the
 * document's window handle and watches that window for destruction. Destruction starts a worker
 * thread that writes the history entry and sets the DocInfo's Saved signal. The quit handler and
 * Unregister wait on those signals, sharing one 120-second limit.
 */
using PRILATO.Common;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace GarteLix.Addin
{
    /// <summary>
    /// All state is static, so a single set of registrations and a single window-handle map serve
    /// every open document.
    /// </summary>
    class DocumentCloseHandler
    {
        /// <summary>
        /// Saved is null until a save thread has been started for this entry, and it is set when
        /// that thread finishes.
        /// </summary>
        class DocInfo
        {
            /// <summary>
            /// 任务相关信息
            /// </summary>
            public XBRLInfo XbrlInfo { get; set; }
            /// <summary>
            /// 文件名
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// 上一次修改时间
            /// </summary>
            public DateTime LastModifyTime { get; set; }
            /// <summary>
            /// 文件保存信号
            /// </summary>
            public ManualResetEvent Saved { get; set; }
        }

        /// <summary>
        ///主程序的进程名称
        /// </summary>
        static private string ProcessNameOfMainProgram;

        /// <summary>
        /// Shared by all handlers, and disposed in Unregister only if it is not already disposed or
        /// disposing.
        /// </summary>
        static NetOffice.WordApi.Application wordApp;

        // <HWND, DocInfo>
        static Dictionary<IntPtr, DocInfo> DocInfoDic = new Dictionary<IntPtr, DocInfo>();

        /// <summary>
        /// 本类中等待异步线程完成的最大时间
        /// </summary>
        static int WaitMS = 120000;

        /// <summary>
        /// Must run before any close handling, because it assigns wordApp and the process name that
        /// the other methods read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register()
        {
            wordApp = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application;

            // Looked up with Process.GetProcessesByName when a save finishes.
            ProcessNameOfMainProgram = "理文word智能助手";

            // doc 关闭之前的处理
            wordApp.DocumentBeforeCloseEvent += new NetOffice.WordApi.Application_DocumentBeforeCloseEventHandler(Application_DocumentBeforeCloseEvent);
            wordApp.QuitEvent += new NetOffice.WordApi.Application_QuitEventHandler(WordApp_QuitEvent);
        }

        /// <summary>
        /// Waits only on saves already started; documents whose windows were not yet destroyed are
        /// not saved from here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WordApp_QuitEvent()
        {
            if (DocInfoDic.Count > 0)
            {
                List<ManualResetEvent> signList = new List<ManualResetEvent>();
                foreach (var docInfo in DocInfoDic.Values)
                {
                    if (docInfo.Saved != null)
                    {
                        signList.Add(docInfo.Saved);
                    }
                }

                // Skipped when no entry has a started save, so quitting with only pending entries
                // returns at once.
                if (signList != null && signList.Count > 0)
                {
                    WaitAllSignals(signList.ToArray(), WaitMS);
                }
            }
        }

        /// <summary>
        /// 取消事件监听器
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            // Starts a save for each entry whose window was never destroyed, so every entry has a
            // signal before the wait below.
            foreach (var docInfo in DocInfoDic.Values)
            {
                if (docInfo.Saved == null)
                {
                    SaveRecentFileAsync(docInfo);
                }
            }

            var signList = DocInfoDic.Values.Select(r => r.Saved).ToArray();
            if (signList != null && signList.Length > 0)
            {
                WaitAllSignals(signList, WaitMS);
            }

            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing)
            {
                wordApp.Dispose(true);
            }
        }

        /// <summary>
        /// Waits for each signal in turn, sharing one overall time limit.
        /// </summary>
        private static void WaitAllSignals(WaitHandle[] handles, int timeoutMs)
        {
            // With a 120000 ms budget, if the first handle takes 100000 ms, the second gets 20000
            // ms, and once the budget is spent every later WaitOne(0) only checks the state. A
            // handle that times out is not reported.
            var sw = Stopwatch.StartNew();
            foreach (var h in handles)
            {
                int remaining = Math.Max(0, timeoutMs - (int)sw.ElapsedMilliseconds);
                h.WaitOne(remaining);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Application_DocumentBeforeCloseEvent(Document wordDoc, ref bool cancel)
        {
            // Closes the floating menu for this document before the wrapper is disposed on the
            // next line.
            WpfParts.Run(() => FloatingMenu.CloseMenu(wordDoc));
            wordDoc.Dispose();

            // Recording is deferred to the next window-deactivate event, where the saved state and
            // the window are read. Each before-close adds one subscription and each deactivate run
            // removes one.
            wordApp.WindowDeactivateEvent += new NetOffice.WordApi.Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Application_WindowDeactivateEvent(Document wordDoc, NetOffice.WordApi.Window window)
        {
            // Disposes the document wrapper passed in by the event once the handler is done.
            using (wordDoc)
            {
                try
                {
                    // Only a document with no unsaved changes is recorded, so closing after
                    // discarding edits records nothing.
                    if (wordDoc.Saved)
                    {
                        DocumentInfo di = DocumentInfo.Get(wordDoc);
                        var mapping = di.Mapping;
                        var config = di.Config;
                        if (mapping != null && config != null
                            && !string.IsNullOrEmpty(wordDoc.FullName)
                            && File.Exists(wordDoc.FullName)
                            && wordDoc.Type == NetOffice.WordApi.Enums.WdDocumentType.wdTypeDocument)
                        {
                            var dir = System.IO.Path.GetDirectoryName(wordDoc.FullName);//可能为空，应该是wps的插件用新建文档触发了
                            var temp = Path.GetTempPath();
                            // Documents located in the system temp folder are not recorded.
                            if (!PathHelper.IsPathEqual(dir, temp))
                            {
                                var input = di.XbrlInfo;

                                // The document window is found from the active Word window and the
                                // window caption, and a zero handle means no match, so nothing is
                                // recorded.
                                IntPtr hwnd = WordHelper.GetDocHwnd(WordHelper.GetActiveWordHwnd(wordApp.Application), window.Caption);
                                if (hwnd != IntPtr.Zero)
                                {
                                    var template = input.Template;
                                    // When the task info has no template, the template name is
                                    // taken from the document itself.
                                    if (string.IsNullOrEmpty(template))
                                    {
                                        template = WordHelper.GetTemplateName(wordDoc);
                                    }
                                    XBRLInfo xbrlInfo = new XBRLInfo
                                    {
                                        ReportCode = input.ReportCode,
                                        ReportDate = input.GongGaoRiQi,
                                        SN = input.GongGaoBianHao,
                                        ReportYear = input.ReportYear,
                                        WordTemplateName = template,
                                        SymbolCode = input.ZhengQuanDaiMa,
                                        SymbolName = input.ZhengQuanJianCheng
                                    };

                                    FileInfo fi = new FileInfo(wordDoc.FullName);
                                    // LastModifyTime captures the file's write time now, and the
                                    // save thread compares against it to detect a later write.
                                    DocInfo docInfo = new DocInfo
                                    {
                                        FileName = wordDoc.FullName,
                                        XbrlInfo = xbrlInfo,
                                        LastModifyTime = fi.LastWriteTime,
                                    };
                                    DocInfoDic[hwnd] = docInfo;

                                    NativeWindowWrapper wrapper = new NativeWindowWrapper();
                                    // Subclasses the document window so its destruction raises
                                    // WindowDestroy, which starts the save.
                                    wrapper.AssignHandle(hwnd);
                                    wrapper.WindowDestroy += new Action<NativeWindowWrapper, IntPtr>(Wrapper_WindowDestroy);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {//有时候执行出错：试图引用已释放的 RCW。//已处理
                    LogHelper.LogErrMsg(ex, "Application_WindowDeactivateEvent");
                }
                // Runs even after a caught exception, so each subscription fires once. Removal
                // with a new delegate works because delegates compare by target and method.
                wordApp.WindowDeactivateEvent -= new NetOffice.WordApi.Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
            }
            // The window is released after the using block has already disposed the document.
            window.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Wrapper_WindowDestroy(NativeWindowWrapper sender, IntPtr hwnd)
        {
            //这里执行时hwnd已经指向其主窗口
            if (DocInfoDic.TryGetValue(hwnd, out DocInfo docInfo))
            {
                SaveRecentFileAsync(docInfo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveRecentFileAsync(DocInfo docInfo)
        {
            // A fresh unsignalled event is created per save, and the waiters in WordApp_QuitEvent
            // and Unregister block on it.
            docInfo.Saved = new ManualResetEvent(false);
            // A new Thread is a foreground thread by default, so it can keep the process alive
            // until the save ends.
            Thread thread = new Thread(SaveRecentFile);
            thread.Start(docInfo);
            // Yields the rest of the time slice so the new thread can start.
            Thread.Sleep(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SaveRecentFile(object state)
        {
            var docInfo = state as DocInfo;//try中不做释放
            SaveRecentFile(docInfo);
            // The signal is set only after the save method returns.
            docInfo.Saved.Set();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveRecentFile(DocInfo docInfo)
        {
            if (File.Exists(docInfo.FileName))
            {
                // Polls every 500 ms, at least once, until the file's write time differs from the
                // captured one or the file is no longer open. For example, if Word is still
                // writing the file, the loop keeps waiting until the write time changes.
                do
                {
                    Thread.Sleep(500);
                } while (new FileInfo(docInfo.FileName).LastWriteTime == docInfo.LastModifyTime && WinAPI.IsFileOpened(docInfo.FileName));

                try
                {
                    //用对象创建数据库连接，应该可以被复用
                    //sqlite数据在网络共享文件夹中的时候可以正常读写，应该只允许单用户使用，应该严格区别于csv的FileUtils.AccessTextFile多用户写入方式
                    using (new ProcessTimer(typeof(LogHelper), "理文word助手用户工具_保存文件历史记录", 0))
                    {
                        // The history entry stores the path, the current time and the task info
                        // captured at deactivate.
                        new FileInfoRepository()
                            .Add(new FileHistory { FileFullPath = docInfo.FileName, LastAccessTime = DateTime.Now, XbrlInfo = docInfo.XbrlInfo });
                    }
                    //通知主程序更新
                    InformMainProgramRecentFileSaved();
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);

                    // Repair is tried only when the inner exception carries this specific message.
                    // Other failures are just logged.
                    if (ex.InnerException != null
                        //可能是数据文件损坏或者文件正在被另一个进程使用。
                        && ex.InnerException.Message.Contains("文件系统错误，数据库已损坏"))
                    {
                        try
                        {
                            FileInfoRepository db = new FileInfoRepository();
                            using (new ProcessTimer(typeof(LogHelper), "理文word助手用户工具_修复文件历史记录", 0))
                            {
                                db.RepairDB();
                            }
                            //重新添加
                            db.Add(new FileHistory { FileFullPath = docInfo.FileName, LastAccessTime = DateTime.Now, XbrlInfo = docInfo.XbrlInfo });
                            InformMainProgramRecentFileSaved();
                        }
                        catch (Exception ex2)
                        {
                            // This path is built from the DLL location, and the file is renamed
                            // only if repair or re-adding fails.
                            string path = Path.Combine(DllPathHelper.GetDllLocation(), "FileInfo.csb.config", "FileInfo.csb");

                            try
                            {
                                // Renames the store with a suffix formatted as yyyyMMddHHmmss.
                                // Move errors are swallowed so that ex2 is still logged.
                                File.Move(path, path + "_损坏文件备份_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csb");
                            }
                            catch
                            {
                            }

                            LogHelper.LogErrMsg(ex2);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InformMainProgramRecentFileSaved()
        {
            // Only the first process with the main program's name is notified, and none is
            // notified if it is not running.
            var ps = Process.GetProcessesByName(ProcessNameOfMainProgram);
            if (ps != null)
            {
                var p = ps.FirstOrDefault();
                if (p != null)
                {
                    var hWnd = ApplicationHelper.GetRunningInstanceMainWindowHandle(p);

                    //发送消息通知定时收集本地财报信息的线程
                    int res = WinAPI.PostMessage(hWnd, 0xC001, new IntPtr(0), new IntPtr(0));
                    LogHelper.LogDebugMsg("通知主程序更新_发送消息通知定时收集本地财报信息的线程", new object[] { hWnd, res });
                }
            }
        }
    }
}
