/*
 * Holds the parameters for one run in a JSON file beside the DLL. Set stamps the current process
 * id, serializes the object and overwrites the file. Get reads the file back, and ClearAppParas
 * deletes it. All three build the same path from DllPathHelper.GetDllLocation and
 * AppConfig.AppParaFileName, so that path must be the same for writer and reader. Get returns null
 * both when the file is missing and when it is empty, so callers must handle a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRILATO.Common.Utils;
using Newtonsoft.Json;

namespace GarteLix
{
    /// <summary>
    /// Every property has a public setter so the object can be rebuilt from JSON; list properties
    /// stay null unless the caller or the JSON supplies them.
    /// </summary>
    class AppParas
    {
        /// <summary>
        ///  当前进程id
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// 用于存储当前所有的WordApp的Id
        /// </summary>
        public List<int> WordAppProcessIds { get; set; }

        /// <summary>
        /// Extract ：抽取
        /// Income ：收益披露
        /// Position ：头寸披露
        /// </summary>
        public OperationType OpType { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string SymbolCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string SymbolName { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 工商号
        /// </summary>
        public string HostingBrokerId { get; set; }

        /// <summary>
        /// 托管人简称
        /// </summary>
        public string HostingBrokerShortName { get; set; }

        /// <summary>
        /// 托管人全称
        /// </summary>
        public string HostingBrokerFullName { get; set; }

        /// <summary>
        /// 托管人代码(第三位)
        /// </summary>
        public string HostingBrokerCode { get; set; }

        /// <summary>
        /// 报告代码
        /// </summary>
        public string ReportCode { get; set; }

        /// <summary>
        /// 报告日期
        /// </summary>
        public DateTime ReportDate { get; set; }

        /// <summary>
        /// 报告年度
        /// </summary>
        public int ReportYear { get; set; }

        /// <summary>
        /// 存储的唯一的序列号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 存储实例文档的目录
        /// </summary>
        public string XbrlInstanceFullPath { get; set; }

        /// <summary>
        /// 报告模板，对应word文件的模板
        /// </summary>
        public string ReportTemplate { get; set; }

        /// <summary>
        /// 业绩表现使用哪个报表，是什么的结构化数据
        /// </summary>
        public string FinacialStatement { get; set; }

        /// <summary>
        /// 需要拆分的文档子文件目录
        /// </summary>
        public string SubFilePath { get; set; }

        /// <summary>
        /// 合并证明文档范围
        /// </summary>
        public List<bool> CombineProof { get; set; }

        /// <summary>
        /// 差异定位的结果，用于生成差异位置
        /// </summary>
        public List<ItemDiff> ItemDiffs { get; set; }

        /// <summary>
        /// 序列化
        /// </summary>
        public string Serialize()
        {
            return JsonHelper.Serialize(this);
        }

        ///<summary>
        ///反序列化
        ///</summary>
        public static AppParas Deserialze(string str)
        {
            return JsonHelper.Deserialize<AppParas>(str);
        }

        /// <summary>
        /// 设置参数到文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Set(AppParas appParas)
        {
            // Same path expression as in Get and ClearAppParas; changing one without the others
            // breaks the round trip.
            string paraFile = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), AppConfig.AppParaFileName);
            string str = string.Empty;
            if (appParas != null)
            {
                // Any ProcessId the caller set is overwritten here, so the stored value is always
                // the id of the process that called Set.
                appParas.ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
                // The id is stamped before serializing so that it appears in the JSON.
                str = appParas.Serialize();
            }

            // For a null argument, str stays empty and the file is truncated rather than deleted.
            // Get then returns null for it, just as it does for a missing file.
            File.WriteAllText(paraFile, str, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// 从文件获取存储的参数
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AppParas Get()
        {
            string paraFile = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), AppConfig.AppParaFileName);
            if (File.Exists(paraFile))
            {
                var str = File.ReadAllText(paraFile, System.Text.Encoding.UTF8);
                // An empty file, such as one written by Set(null), is reported as null instead of
                // being passed to the deserializer.
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                else
                {
                    // Content that is not valid JSON reaches the deserializer here, and no
                    // exception handling surrounds this call.
                    return AppParas.Deserialze(str);
                }
            }

            // A missing file also yields null, so callers cannot tell "never set" from "cleared".
            return null;
        }

        /// <summary>
        /// 清理文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearAppParas()
        {
            string paraFile = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), AppConfig.AppParaFileName);
            // Exceptions from both the existence check and the delete are swallowed, so the file
            // may still exist after this returns.
            try
            {
                if (File.Exists(paraFile))
                {
                    File.Delete(paraFile);
                }
            }
            catch
            { }
        }
    }

    /// <summary>
    /// 差异定位结果
    /// </summary>
    class ItemDiff
    {
        /// <summary>
        /// 科目
        /// </summary>
        [JsonConverter(typeof(PRILATO.Common.QNameConverter))]
        public System.Xml.XmlQualifiedName Concept { get; set; }

        /// <summary>
        /// 上下文
        /// </summary>
        public string ContextId { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }
}
