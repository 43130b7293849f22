/*
 * Caches one context per Word document, holding report metadata read from the document's variables
 * and its XBRL info. GetContext searches a static list under a lock and returns an entry whose
 * live document equals the one passed; otherwise it builds a context from a duplicated document
 * proxy and adds it to the list. Construction reads the ReportID, DocID and finacialStatement
 * variables, and treats the document as a report only when XbrlInfo gives a report code. For
 * reports it creates any missing IDs, resolves a ReportConfig from the report code and an adjusted
 * template name, and loads the taxonomy. FinacialStatement and SetReportId write changes back into
 * the document's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common;
using PRILATO.Common.Model;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.Office;
using PRILATO.Common.Utils.Xml;
using PRILATO.Common.WordAddin;
using Exception = System.Exception;
using NetOffice.WordApi;
using XbrlInstance = XBRLKernel.XbrlInstance;
using NetOffice.WordApi.Enums;
using XbrlTaxonomy = XBRLKernel.XbrlTaxonomy;
using IxlaLix.ReportSystem.WordAddinCommon.Files;
using System.Text.RegularExpressions;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class DocumentContext
    {
        /// <summary>
        /// Shared by every caller and guarded by locking on the list itself. This class only adds
        /// entries, so lookups must skip entries whose documents are disposed or disposing.
        /// </summary>
        static List<DocumentContext> contextList = new List<DocumentContext>();

        /// <summary>
        /// 文档也类型判断是否为报表，并且读取【文档设置】里设置的报表代码
        /// 是报表则赋值：--ReportID--DocID--finacialStatemen
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static DocumentContext GetContext(Document document)
        {
            if (document == null)
            {
                LogHelper.LogErrMsg("GetContext传入参数为null");
                return null;
            }
            // The lock covers both the lookup and the add, so two concurrent calls for the same
            // document cannot both build and store a context.
            lock (contextList)
            {
                foreach (var item in contextList)
                {
                    // Reading a stale proxy can throw; such entries are passed over silently and
                    // the search goes on.
                    try
                    {
                        if (!item.wordDoc.IsDisposed && !item.wordDoc.IsCurrentlyDisposing && item.wordDoc == document)
                        {
                            return item;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                try
                {
                    if (document.IsDisposed || document.IsCurrentlyDisposing)
                    {
                        LogHelper.LogErrMsg("传入的文档无效");
                        return null;
                    }
                    // The context stores the proxy returned by WordHelper.DuplicateDocProxy rather
                    // than the caller's document object.
                    var context = ConstructDocumentContext(WordHelper.DuplicateDocProxy(document));
                    contextList.Add(context);

                    return context;
                }
                catch (Exception e) 
                {
                    // A failure while building is logged and yields null, and nothing is added to
                    // the list, so a later call will try again.
                    LogHelper.LogErrMsg(e, "GetContext出错");
                    return null; 
                }
               
            }
        }

        private static DocumentContext ConstructDocumentContext(Document wordDoc)
        {
            using (new ProcessTimer(typeof(PRILATO.Common.Utils.Logger.LogHelper),"GetContext出错" ))
            {
                var context = new DocumentContext();
                context.wordDoc = wordDoc;
                using (var variables = wordDoc.Variables)
                {

                    // Names are compared case-insensitively here; if two variables match, the
                    // later one wins.
                    foreach (var item in variables)
                    {
                        if (string.Equals(item.Name, "ReportID", StringComparison.OrdinalIgnoreCase))
                        {
                            context.ReportID = item.Value;
                        }
                        else if (string.Equals(item.Name, "DocID", StringComparison.OrdinalIgnoreCase))
                        {
                            context.DocID = item.Value;
                        }
                        else if (string.Equals(item.Name, "finacialStatement", StringComparison.OrdinalIgnoreCase))
                        {
                            context.finacialStatement = item.Value;
                        }
                    }
                    var xbrlInfo = new XbrlInfo(wordDoc);
                    // Only a non-empty report code marks the document as a report; for other
                    // documents the context holds just the variables read above.
                    if (!string.IsNullOrEmpty(xbrlInfo.ReportCode))
                    {
                        context.IsReport = true;
                    }
                    if (context.IsReport)
                    {
                        // Missing IDs become new GUID strings and are written into the document,
                        // so later contexts for it read the same values.
                        if (!variables.Any(v => v.Name == "DocID"))
                        {
                            context.DocID = Guid.NewGuid().ToString();
                            variables.Add("DocID", context.DocID);
                        }
                        if (!variables.Any(v => v.Name == "ReportID"))
                        {
                            context.ReportID = Guid.NewGuid().ToString();
                            variables.Add("ReportID", context.ReportID);
                        }
                        var templateName = xbrlInfo.Template;
                        if (string.IsNullOrEmpty(templateName))
                        {
                            // The template name from XbrlInfo is preferred; Word's template name
                            // is the fallback, which may itself be null.
                            templateName = WordHelper.GetTemplateName(wordDoc);
                        }

                        if (templateName != null)
                        {
                            // For example, "XBRL2019模板_(简体中文)" matches the first pattern, which
                            // ignores case, and becomes "XBRL2019财务报表简体中文". A name that starts
                            // with "email" and contains "交银" gets "财务报表简体中文" appended instead. All
                            // other names pass through unchanged.
                            if (Regex.Match(templateName, @"^XBRL.*20\d\d", RegexOptions.IgnoreCase).Success)
                            {
                                templateName = templateName.Replace("模板_(简体中文)", "财务报表简体中文");
                            }
                            else if (Regex.Match(templateName, @"^email.*交银.*", RegexOptions.IgnoreCase).Success)
                            {
                                templateName += "财务报表简体中文";
                            }
                        }
                        // A null config is only logged; the context still returns with IsReport
                        // true and no ReportConfig or XbrlTaxonomy.
                        context.ReportConfig = XbrlUtils.GetConfig(xbrlInfo.ReportCode, templateName);
                        if (context.ReportConfig == null)
                        {
                            LogHelper.LogErrMsg("没有找到报表代码对应的文件！{0}", xbrlInfo.ReportCode);
                        }
                        if (context.ReportConfig != null)
                        {
                            // The taxonomy is loaded only for XBRL or summary configs; if that
                            // throws, the error is logged and XbrlTaxonomy stays null.
                            if (context.ReportConfig.IsXBRL || context.ReportConfig.Type == ReportType.Summary)
                            {
                                try
                                {
                                    var xbrlTemplate = new XbrlTemplate(context.ReportConfig);
                                    context.XbrlTaxonomy = XbrlUtils.GetXbrlTaxonomy(xbrlTemplate);
                                }
                                catch (Exception e)
                                {
                                    LogHelper.LogErrMsg(e, "生成xbrlTemplate出错");
                                }
                            }
                        }
                    }

                    return context;
                }

            }
        }

        private DocumentContext()
        {
            // A non-report document with no DocID variable therefore has an empty DocID rather
            // than null, while ReportID stays null.
            DocID = string.Empty;
        }

        public bool IsReport { get; private set; }

        public ReportConfig ReportConfig { get; private set; }

        public Document Doc{get { return wordDoc; }}

        /// <summary>
        /// 报告ID(同一份文档保持不变)
        /// </summary>
        public string ReportID { get; private set; }
        
        /// <summary>
        /// 文档ID(每次复制文档都会重新生成,XBRL导航数据库里存储的Key)
        /// </summary>
        public string DocID { get; private set; }

        public XbrlTaxonomy XbrlTaxonomy { get; private set; }

        private Document wordDoc;

        private string finacialStatement;

        /// <summary>
        /// 文档绑定的财报名称
        /// 这个在打开或者新建的时候必须读取和绑定
        /// </summary>
        public string FinacialStatement
        {
            get
            {
                return finacialStatement;
            }
            // The value goes to three places: the field, the document variable and the custom
            // property. A null or empty value deletes an existing variable of that name.
            set
            {
                finacialStatement = value;
                SetVariable(wordDoc, "finacialStatement", value);
                CustomPropertyHelper.TrySetCustomPropertyValue(wordDoc, "finacialStatement", value);
            }
        }


        /// <summary>
        /// Does nothing for a null, disposed or disposing document. Only the first variable whose
        /// name matches exactly, with case, is updated or deleted. When none matches, the name is
        /// added with the given value even if that value is empty.
        /// </summary>
        static void SetVariable(Document wordDoc, string name, string value)
        {
            if (wordDoc != null && !wordDoc.IsDisposed && !wordDoc.IsCurrentlyDisposing)
            {
                using (Variables vars = wordDoc.Variables)
                {
                    foreach (var item in vars)
                    {
                        if (item.Name == name)
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                item.Value = value;
                            }
                            else
                            {
                                //删除了，修复TFS 530
                                item.Delete();    
                            }
                            return;
                        }
                    }
                    vars.Add(name, value);
                }
            }
        }

        /// <summary>
        /// Sets the property and then updates the ReportID variable, adding it if absent. Unlike
        /// SetVariable, it does not check whether the document is disposed.
        /// </summary>
        public void SetReportId(Guid reportId)
        {
            ReportID = reportId.ToString();
            using (var variables = wordDoc.Variables)
            {
                var variable = variables.FirstOrDefault(v => v.Name == "ReportID");
                if (variable != null)
                {
                    variable.Value = reportId.ToString();
                }
                else
                {
                    variables.Add("ReportID", reportId.ToString());
                }
            }
        }
    }
}
