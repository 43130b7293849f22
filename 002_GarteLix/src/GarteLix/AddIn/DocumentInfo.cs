/*
 * Finds or builds the report state attached to an open Word document. Get looks in DocumentTags
 * first and only builds a new instance on first access. Building reads XBRL metadata and custom
 * formats from the document, then picks a ReportConfig by report code, using the template name
 * only to choose among several configs. Only when both config and metadata exist does it load the
 * prompt file, the mapping, and then the standard document map. That order matters because
 * ReloadStandardDocumentMap returns early while Mapping is null.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin; 
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.IO; 
using System.Linq;
using System.Text;

namespace GarteLix.Addin
{
    class DocumentInfo
    {
        /// <summary>
        /// Holds the proxy returned by WordHelper.DuplicateDocProxy, which ReloadXbrlInfo uses
        /// later so callers need not pass the document again.
        /// </summary>
        Document WordDoc;

        /// <summary>
        /// 是否是报告
        /// 如果是报告，则包括配置文件、映射关系
        /// </summary>
        public bool IsReport => XbrlInfo != null && Config != null;

        /// <summary> 
        /// 配置文件
        /// </summary>
        public ReportConfig Config { get; private set; }

        /// <summary>
        /// 提示符文件(风格为旧版，用于查找映射关系)
        /// </summary>
        public XbrlPrompt XbrlPrompt { get; private set; }
        /// <summary>
        /// Xbrl元数据
        /// </summary>
        public XbrlInfo XbrlInfo { get; private set; }
        /// <summary>
        /// 映射关系
        /// </summary>
        public Mapping Mapping { get; private set; }
        
        /// <summary>
        /// 自定义格式
        /// </summary>
        public CustomFormatSettings FormatSettings { get; private set; }

        /// <summary>
        /// 标准文档
        /// </summary>
        public DocumentMapInfo DocumentMap { get; private set; }

        /// <summary>
        /// The instance is stored on the document, so later calls for the same document return the
        /// same object and see any Reload calls made on it.
        /// </summary>
        public static DocumentInfo Get(Document wordDoc)
        { 
            DocumentInfo dt =DocumentTags<DocumentInfo>.Get(wordDoc);
            if (dt == null)
            {
                dt = InitDocumentInfo(wordDoc);
                DocumentTags<DocumentInfo>.Set(wordDoc, dt);
            }
            return dt;
        }

        private static DocumentInfo InitDocumentInfo(Document wordDoc)
        {
            DocumentInfo doc = new DocumentInfo();
            doc.WordDoc = WordHelper.DuplicateDocProxy(wordDoc);

            doc.XbrlInfo = XbrlInfo.TryGet(wordDoc);

            
            //自定义格式
            doc.FormatSettings = CustomFormatSettings.ReadFromDoc(wordDoc);

            //如果找不到对应的自定义格式，此时创建一个空的，以免程序崩溃
            if(doc.FormatSettings == null)
            {
                // Settings starts as an empty list, so code that iterates it needs no null check.
                doc.FormatSettings = new CustomFormatSettings()
                {
                    Settings = new List<CustomFormatSettings.CustomFormatItem>()
                };
            }


            //根据元数据的报告编号获取配置文件
            //存在同名的余额表，需要根据word 的文档名称 获取指定的配置文件（因此需要把模板名传过去）
            if (doc.XbrlInfo != null && !string.IsNullOrEmpty(doc.XbrlInfo.ReportCode))
            {
                // A template name stored in the metadata wins, and the document's own template
                // name is only a fallback; GetConfig uses it only when several configs share the
                // report code.
                string templateName = doc.XbrlInfo.Template;
                if (string.IsNullOrEmpty(templateName))
                {
                    templateName = WordHelper.GetTemplateName(wordDoc);
                }
                doc.Config = GetConfig(doc.XbrlInfo.ReportCode, templateName);
            }



            if (doc.Config != null && doc.XbrlInfo != null)
            {
                //读取旧版提示符
                string promptPath = Path.Combine(DllPathHelper.GetDllLocation(), Global.ExtDir, doc.Config.Code, Global.PromptFileName);
                // A missing prompt file is not an error; XbrlPrompt simply stays null.
                if (File.Exists(promptPath))
                {
                    doc.XbrlPrompt = new XbrlPrompt(promptPath);
                }


                
                //获取映射关系                
                doc.ReloadXbrlMapping();



                //获取标准文档结构映射关系
                doc.ReloadStandardDocumentMap();
            }

            return doc;
        }

        /// <summary>
        /// With exactly one config for the code it is returned whatever the template name. With
        /// several, the first whose WordTemplateFileName matches templateName, ignoring extension
        /// and case, is returned, e.g. "Report.docx" matches "REPORT.dotx". With no match, or no
        /// configs at all, the result is null.
        /// </summary>
        public static ReportConfig GetConfig(string reportCode, string templateName)
        {
            List<ReportConfig> configs = Configuration.GetReportConfigsByCode(reportCode);
            if (configs.Count == 1)
            {
                return configs.First();
            }
            if(configs.Count > 1)
            {
                //如果有多个，则根据文档名称找一个最相匹配的
                //结算系统里存在两个余额表的配置文件一个QTZCBZ_YEB.cfg（其他资产表-余额表） 一个QTZCBZ_YEB_ZYB.cfg（其他资产表-余额表-资源表）
                return configs.FirstOrDefault(c => string.Equals(Path.GetFileNameWithoutExtension(c.WordTemplateFileName), Path.GetFileNameWithoutExtension(templateName), StringComparison.OrdinalIgnoreCase));                
            }
            return null;
        }

        /// <summary>
        /// xbrl元数据更新后，重新获取一次
        /// </summary>
        public void ReloadXbrlInfo()
        {
            // Only the metadata is re-read; Mapping and DocumentMap keep their old values until
            // their Reload methods are called, and IsReport turns false if TryGet returns null.
            XbrlInfo = XbrlInfo.TryGet(WordDoc);
        }

        /// <summary>
        /// 重新加载xbrl标准模板映射关系
        /// </summary>
        public void ReloadXbrlMapping()
        {
            //如果没有配置文件 或者 没有报告元数据，则不加载
            if (Config == null || XbrlInfo == null)
            {
                return;
            }

            //找到映射的文件

            string mappingPath = Path.Combine(ReportConfigExt.GetExtDir(Config), string.Format(Global.DocumentMapingFileName, Path.GetFileNameWithoutExtension(Config.WordTemplateFileName), XbrlInfo.Version));
            // The file name is formatted from the template name without extension and the metadata
            // Version, so a version change selects a different mapping file.
            if (File.Exists(mappingPath))
            {
                Mapping mapping;
                // If parsing fails, the previous Mapping is kept and nothing is logged.
                if (Mapping.TryParseFile(mappingPath, out mapping))
                {
                    Mapping = mapping;

                    //更新映射
                    ExtDocPartHelper.MergeMapping(mapping, Config, XbrlInfo);                    
                }
            }
            else
            {
                //映射关系文件不存在
                LogHelper.LogErrMsg("映射关系文件不存在{0}", mappingPath);
            }

        }

        /// <summary>
        /// 加载标准报告文档
        /// </summary>
        public void ReloadStandardDocumentMap()
        {
            // ReloadXbrlMapping must have set Mapping first, or this returns without loading
            // anything.
            if (Config == null || Mapping == null || XbrlInfo == null)
            {
                return;
            }
            try
            {
                string json = File.ReadAllText(Path.Combine(ReportConfigExt.GetExtDir(Config), string.Format(Global.DocumentMapFileName, Path.GetFileNameWithoutExtension(Config.WordTemplateFileName), XbrlInfo.Version)), Encoding.UTF8);
                // DocumentMap is assigned before InitDocumentMap and the merge run, so if either
                // of them throws, it still holds the newly read object; any failure here is only
                // logged.
                DocumentMap = JsonHelper.Deserialize<DocumentMapInfo>(json);
                DocumentMap.InitDocumentMap();

                //更新映射关系
                ExtDocPartHelper.MergeDocumentMap(DocumentMap, Mapping, Config, XbrlInfo);
            }
            catch(Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }


    }
}
