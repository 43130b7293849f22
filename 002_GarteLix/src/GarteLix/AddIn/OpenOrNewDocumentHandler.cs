/*
 * Handles Word or WPS opening or creating a document: after Register hooks the application events,
 * each event (unless SkipProcess is set) works on a duplicated document proxy, runs
 * ProcessDocument and then refreshes the ribbon. ProcessDocument reads the one-shot parameters
 * from AppParas, clears them, and keeps them only if they came from a wps or winword process that
 * listed this process. With valid parameters it writes XBRL info and then builds, imports,
 * combines, splits or compares by operation type. Without them, an opened document is checked,
 * repaired and upgraded instead. Report documents then get their caches initialised and their
 * multi-mapping info reloaded, and the undo history is cleared even after an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.XbrlMapping;
namespace GarteLix.Addin
{
    class OpenOrNewDocumentHandler
    {
        /// <summary>
        /// 取消处理新文档或打开文档的事件
        /// </summary>
        public static bool SkipProcess = false;
        /// <summary>
        /// Register and Unregister must be paired; calling Register twice attaches each handler
        /// twice.
        /// </summary>
        public static void Register()
        {
            WordAddinBase.Instance.Application.DocumentOpenEvent += Application_DocumentOpenEvent;
            WordAddinBase.Instance.Application.NewDocumentEvent += Application_NewDocumentEvent;
        }

        public static void Unregister()
        {
            WordAddinBase.Instance.Application.DocumentOpenEvent -= Application_DocumentOpenEvent;
            WordAddinBase.Instance.Application.NewDocumentEvent -= Application_NewDocumentEvent;
        }

        private static void Application_NewDocumentEvent(Document doc)
        {
            // When SkipProcess is true the event is ignored entirely, including the ribbon
            // refresh.
            if (SkipProcess) return;

            // The parameter is reassigned to a duplicated proxy, which is disposed when the using
            // block ends.
            using (doc = doc.DuplicateDocProxy())
            {
                ProcessDocument(doc, true);
                //刷新功能区，用于控制显示隐藏按钮
                UpdateRibbon(doc);
            }
        }

        private static void Application_DocumentOpenEvent(Document doc)
        {
            if (SkipProcess) return;

            using (doc = doc.DuplicateDocProxy())
            {
                ProcessDocument(doc, false);
                //刷新功能区，用于控制显示隐藏按钮
                UpdateRibbon(doc);
            }
        }


        /// <summary>
        /// 处理文档
        /// </summary>
        public static void ProcessDocument(Document wordDoc, bool isNewDoc)
        {
            try
            {
                // Parameters are cleared right after being read and before validation, so even
                // rejected parameters are consumed by this event.
                var appParas = AppParas.Get();
                AppParas.ClearAppParas();
                if (appParas != null)
                {
                    // Rejected parameters are dropped, and the document is then handled as if no
                    // parameters had been given.
                    if (!ValidateAppParas(appParas))
                        appParas = null;
                }

                // Set only for an XBRL import, because ImportXBRL runs Init itself and the general
                // Init below must then be skipped.
                bool isImportXbrl = false;
                if (appParas != null)
                {
                    //除了合并报告、拆分报告功能外，其它需要生成、导入、比较操作的需保存XbrlInfo
                    if (appParas.OpType != OperationType.CombineWord)
                    {
                        // Every operation except CombineWord gets its XBRL info written before its
                        // own step runs.
                        SetXbrlInfo(wordDoc, appParas);

                    }

                    switch (appParas.OpType)
                    {
                        //用于解决4S-D中已生成的报告无法获知扩展文档标签信息的问题
                        case OperationType.BuildReport:
                            BuildReport(wordDoc, appParas);
                            break;
                        //导入报告
                        case OperationType.ImportXBRLInstance:
                            isImportXbrl = true;
                            ImportXBRL(wordDoc, appParas);
                            break;
                        //合并报告
                        case OperationType.CombineWord:
                            CombineReport(wordDoc, appParas);
                            break;
                        //拆分报告
                        case OperationType.ParseCleanDoc:
                            ParseCleanDoc(wordDoc, appParas);
                            break;
                        //比较报告
                        case OperationType.CompareReports:
                            //直接将比较结果保存在文档批注中，刷新文档批注即时显示
                            ShowReportCompareReuslt(wordDoc, appParas);
                            break;
                        default:
                            break;
                    }

                }
                //对旧版本报告是否需要进行检查修复
                else if (!isNewDoc)
                {
                    // Only an opened document without valid parameters is repaired and upgraded;
                    // new documents skip both steps.
                    CheckBoxFix.TryCheckAndFix(wordDoc);
                    //检查升级
                    VersionHelper.CheckAndUpgrade(wordDoc);
                }

                //除了新建文档，其它情况，如果是报告文档，则需要重新初始化目录
                //在后台导入Xbrl实例时，初始化未统一单元格任务，并在完成后初始化目录
                var docInfo = DocumentInfo.Get(wordDoc);
                // isImportXbrl prevents a second Init after ImportXBRL has already called Init
                // with sync true.
                if (docInfo.IsReport && !isImportXbrl)
                {
                    Init(wordDoc, false);
                }

                //重新载入文档中信息
                if (docInfo.IsReport)
                {
                    // Reloaded after any operation, so Sync works with the groups from the
                    // document's current mappings.
                    ConsistenceHelper.ReloadMultiMappingInfo(wordDoc);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than passed back into the Word event.
                ex.LogErrMsg();
            }
            finally
            {
                // Runs even after an error, so none of the changes made above can be undone by the
                // user.
                wordDoc.UndoClear();
            }
        }

        /// <summary>
        /// 初始化相关参数
        /// </summary>
        /// <param name="wordDoc"></param>
        private static void Init(Document wordDoc, bool sync)
        {
            //初始化文档隐藏属性ID对应内容快缓存
            var template = wordDoc.AttachedTemplate as Template;
            // The content-block cache is filled from the attached template only when that template
            // file exists on disk.
            if (template != null && File.Exists(template.FullName))
                DocPartCCIdCache.Init(template.FullName);

            // The import path passes true and gets InitSync; every other caller gets Init.
            if (sync)
            {
                UnuniformedTableCache.Get(wordDoc).InitSync();
            }
            else
            {
                //初始化未统一单元格任务
                UnuniformedTableCache.Get(wordDoc).Init();
            }
        }

        /// <summary>
        /// 将文档窗口置于最前端
        /// </summary>
        private static void BringToTop()
        {
            try
            {
                //使Wps以及Office都获取焦点，不然的话UI可能无法立即显示
                using (var wind = WordAddinBase.Instance.Application.ActiveWindow)
                {
                    // Setting and then clearing topmost brings the window to the front without
                    // leaving it pinned above other windows.
                    int hwnd = wind.Hwnd;

                    //置于顶端
                    WinAPI.SetTopmost(new IntPtr(hwnd));
                    WinAPI.SetNoTopmost(new IntPtr(hwnd));
                }
            }
            catch (Exception ex)
            {
                ex.LogErrMsg();
            }
        }

        private static void SetXbrlInfo(Document wordDoc, AppParas appParas)
        {
            var xbrlInfo = new XbrlInfo(wordDoc);
            // The report type comes from configuration looked up by report code; the remaining
            // fields are copied from the parameters.
            var reportConfig = Configuration.GetReportConfigByCode(appParas.ReportCode);
            xbrlInfo.ReportType = reportConfig.Type;
            xbrlInfo.ReportCode = appParas.ReportCode;
            xbrlInfo.ZhengQuanDaiMa = appParas.SymbolCode;
            xbrlInfo.ZhengQuanJianCheng = appParas.SymbolName;
            xbrlInfo.CompanyName = appParas.CompanyName;
            xbrlInfo.ZhuBanQuanShang = appParas.HostingBrokerShortName;
            xbrlInfo.GongGaoRiQi = appParas.ReportDate;
            xbrlInfo.ReportYear = appParas.ReportYear;
            xbrlInfo.GongGaoBianHao = appParas.SN;
            xbrlInfo.FinacialStatement = appParas.FinacialStatement;
            // The template name is read from the document itself, not taken from the parameters.
            xbrlInfo.Template = WordHelper.GetTemplateName(wordDoc);

            // The info is saved into the document first and then bound into its content controls.
            xbrlInfo.SaveToWord(wordDoc);

            //将编号值同时设置到指定的单元格中
            XbrlInfoBinding.BindXbrlInfoToCC(wordDoc);
        }

        /// <summary>
        /// 构建和修复文档
        /// </summary>
        /// <param name="appParas"></param>
        private static void BuildReport(Document wordDoc, AppParas appParas)
        {
            // After the switch, PAGEREF fields are refreshed so that later range searches see
            // current page references, and then the window is raised before the success message
            // appears.
            ExtDocPartHelper.Switch(wordDoc);

            //BUG!!!
            //更新目录域，要将此步放进去,修复目录更新不及时的bug
            //该bug会导致后续代码中搜索到的范围内容与目录域中的内容不一致
            UpdateIndex(wordDoc);

            BringToTop();

            MessageBoxHelper.Show("构建成功");
        }

        /// <summary>
        /// Updates only PAGEREF fields. The first failure ends the whole loop and is ignored.
        /// </summary>
        private static void UpdateIndex(Document wordDoc)
        {
            try
            {
                using (var fields = wordDoc.Fields)
                {
                    foreach (NetOffice.WordApi.Field field in fields)
                    {
                        if (field.Type == NetOffice.WordApi.Enums.WdFieldType.wdFieldPageRef)
                            field.Update();
                    }
                }
            }
            catch
            {

            }

        }

        private static void ImportXBRL(Document wordDoc, AppParas appParas)
        {
            //为了实现输入验证，有时要清空所有复选框的状态，需要针对每一个复选框注册相应的事件
            CheckBoxHandler.AttachDocEvents(wordDoc);

            ExtDocPartHelper.Switch(wordDoc);

            //通过后台线程初始化未统一单元格任务，初始化目录
            Init(wordDoc, true);

            // ImportToCurrentDoc returns the flag that decides whether the success message is
            // shown at the end.
            string xbrlInstanceFullPath = appParas.XbrlInstanceFullPath;
            //当前文档有数据的情况下，需要显示提示窗口，如果选择覆盖，则需要清空内容
            var fillResult = RibbonHandlers.ImportXbrl.ImportToCurrentDoc(wordDoc, xbrlInstanceFullPath, false, false);
            // For non-VIP users, all content controls are deleted after the import, the stored
            // XBRL info is replaced by a newly constructed XbrlInfo, and DocumentInfo reloads it.
            if (!UserVipTypeHelper.IsCurrentUserVip())
            {
                //BUG!!! 导入后，删除拓展标签保存的内容，并重新读取
                WordHelper.DeleteContentControls(WordHelper.GetAllContentControls(wordDoc), wordDoc);
                //清空后，重新赋值拓展标签保存的内容
                var xbrlInfo = new XbrlInfo();
                xbrlInfo.SaveToWord(wordDoc);
                DocumentInfo.Get(wordDoc).ReloadXbrlInfo();
            }

            //BUG!!!
            //更新目录域，要将此步放进去，修复目录更新不及时的bug
            //该bug会导致后续代码中搜索到的范围内容与目录域中的内容不一致
            UpdateIndex(wordDoc);

            //告之督导插件，所有的数据都处理完毕
            ImformDudaoAddin(wordDoc);

            // The window is raised only after the indexes are updated and the other add-in is told
            // the data is ready.
            BringToTop();

            // 弹出提示框
            if (fillResult)
            {
                // Shown on a separate task so ImportXBRL returns without waiting for the box to
                // close.
                Task.Factory.StartNew(() => MessageBoxHelper.Show("导入文件成功，请点击关闭按钮，否则会影响后续使用！"));
            }

        }

        /// <summary>
        /// Picks the ProgId by process bitness and finds the matching COM add-in; it asks the
        /// add-in to refresh through IRefreshRibbon only when connected, and the loop stops at the
        /// first match either way.
        /// </summary>
        private static void ImformDudaoAddin(Document wordDoc)
        {
            //发送消息告之督导插件，所有的数据都处理完毕
            string progId = Environment.Is64BitProcess ? "PRILATO.Addin.Dudao.Word64" : "PRILATO.Addin.Dudao.Word";
            foreach (NetOffice.OfficeApi.COMAddIn addin in wordDoc.Application.COMAddIns)
            {
                if (addin.ProgId == progId)
                {
                    if (addin.Connect)
                    {
                        (addin.Object as IRefreshRibbon).Refresh();
                    }
                    break;
                }
            }
        }

        private static void CombineReport(Document wordDoc, AppParas appParas)
        {
            // Combining uses the sub-file path and the proof flag from the parameters.
            GarteLix.Addin.RibbonHandlers.CombineReports.Combine(wordDoc, appParas.SubFilePath, appParas.CombineProof);
        }

        private static void ParseCleanDoc(Document wordDoc, AppParas appParas)
        {
            // Splitting uses the sub-file path and the financial statement from the parameters.
            GarteLix.Addin.RibbonHandlers.ParseCleanDoc.Parse(wordDoc, appParas.SubFilePath, appParas.FinacialStatement);
        }

        /// <summary>
        /// The finally block deletes every content control, replaces and reloads the XBRL info, and
        /// clears undo; it runs on the early returns for missing diffs or missing mapping as well.
        /// </summary>
        private static void ShowReportCompareReuslt(Document dudaoDoc, AppParas appParas)
        {
            try
            {
                ExtDocPartHelper.Switch(dudaoDoc);

                string xmlPath = appParas.XbrlInstanceFullPath;
                //导入，到目标文档
                GarteLix.Addin.RibbonHandlers.ImportXbrl.ImportToCurrentDoc(dudaoDoc, xmlPath, false, false);

                //为空则没有比较结果
                if (appParas.ItemDiffs == null)
                    return;

                //获取文档信息
                var docInfo = DocumentInfo.Get(dudaoDoc);
                //获取映射信息
                var mapping = docInfo.Mapping;
                //非智能报告则退出
                if (mapping == null)
                    return;

                //标记批注期间锁定屏幕
                using (new WordAppLockScreen())
                {
                    // Each diff's context id becomes the placeholder used in mappings for this
                    // report's year and code, and only items whose ContextRef equals it get a
                    // comment.
                    foreach (var itemDiff in appParas.ItemDiffs)
                    {
                        //当前报告上下文
                        string placeholder = ContextHelper.GetContextPlaceholder(itemDiff.ContextId, 
                          docInfo.XbrlInfo.ReportYear, docInfo.XbrlInfo.ReportCode);
                        //获取和比较项对应的映射信息
                        foreach (var mappingElement in mapping.GetMappingsByConcept(itemDiff.Concept))
                        {
                            // Mapping elements that are not Item are skipped.
                            Item itemMapping = mappingElement as Item;
                            if (itemMapping != null && itemMapping.ContextRef == placeholder)
                            {
                                //单值绑定
                                if (itemMapping.IsDirectBinding)
                                {
                                    using (var contentControls = dudaoDoc.SelectContentControlsByTag(itemMapping.Id))
                                    {
                                        foreach (ContentControl contentCtrl in contentControls)
                                        {
                                            // The range is kept before deletion; both locks are
                                            // lifted because a locked control cannot be deleted,
                                            // and Delete(false) removes the control but keeps its
                                            // text so the comment can attach there.
                                            Range ccRange = contentCtrl.Range;
                                            //注：锁定状态下不能删除，需先解除锁定，删除控件时保留内容
                                            contentCtrl.LockContentControl = false;
                                            contentCtrl.LockContents = false;
                                            contentCtrl.Delete(false);

                                            string comment = "该项为差异项，" + itemDiff.Value;
                                            try
                                            {
                                                // A failure to add one comment is logged and the
                                                // loop continues.
                                                dudaoDoc.Comments.Add(ccRange, comment);
                                            }
                                            catch (Exception ex)
                                            {
                                                ex.LogErrMsg();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //范围绑定
                                    foreach (Cell cell in MappingUtils.GetAllMappingCells(itemMapping, dudaoDoc))
                                    {
                                        // Table-bound items get the same comment on every mapped
                                        // cell.
                                        string comment = "该项为差异项，" + itemDiff.Value;
                                        try
                                        {
                                            dudaoDoc.Comments.Add(cell.Range, comment);
                                        }
                                        catch (Exception ex)
                                        {
                                            ex.LogErrMsg();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogErrMsg();
            }
            finally
            {
                // All content controls are removed here, including ones the import just created,
                // so the comparison result remains only as comments.
                WordHelper.DeleteContentControls(WordHelper.GetAllContentControls(dudaoDoc), dudaoDoc);
                var xbrlInfo = new XbrlInfo();
                xbrlInfo.SaveToWord(dudaoDoc);
                DocumentInfo.Get(dudaoDoc).ReloadXbrlInfo();
                dudaoDoc.UndoClear();
            }

        }

        /// <summary>
        /// 验证操作恩是否合法！
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        private static bool ValidateAppParas(AppParas para)
        {
            try
            {
                // The calling process must be wps or winword and must list the current process id;
                // a missing process or any other error gives false.
                var otherProcess = System.Diagnostics.Process.GetProcessById(para.ProcessId);
                if (string.Equals(otherProcess.ProcessName, "wps", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(otherProcess.ProcessName, "winword", StringComparison.OrdinalIgnoreCase))
                {
                    if (para.WordAppProcessIds != null &&
                        para.WordAppProcessIds.Contains(System.Diagnostics.Process.GetCurrentProcess().Id))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 刷新功能区
        /// </summary>
        /// <param name="wordDoc">可以为空，其它情况不能为空</param>
        public static void UpdateRibbon(Document wordDoc)
        {
            //刷新功能区，用于控制显示隐藏按钮
            var ribbon = WordAddinBase.Instance.RibbonUI;
            if (ribbon != null)
            {
                // The ribbon is always invalidated; the report tab is activated only when the
                // document is a report.
                ribbon.Invalidate();
                try
                {
                    if (wordDoc != null && DocumentInfo.Get(wordDoc).IsReport)
                        ribbon.ActivateTab("tabReportHelper");
                }
                catch (Exception ex)
                {
                    // Errors from reading document info or activating the tab are logged and do
                    // not stop the caller.
                    ex.LogErrMsg();
                }
            }
        }
    }
}
