/*
 * Loads report definitions once, in the static constructor, from an XML config file beside the
 * add-in DLL, and serves them through static lookups. LoadConfig reads the version attributes and
 * the BuildBy text, then turns each TempReport, Report and SummaryReport element into a
 * ReportConfig through Parse, tags it with its ReportType and keeps it in a per-type list.
 * Afterwards the three lists are appended to AllReportConfigs in temp, regular, summary order.
 * Code lookups are case-insensitive over that combined list, while SchemaRef matching is exact.
 * ReportConfig holds one parsed definition: name forms, template file names, flags, conditions and
 * parts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;

namespace PRILATO.Common
{
    /// <summary>
    /// 报表配置文件
    /// </summary>
    public class Configuration
    {
        public const string TEMPLATEFOLDER = "Template";

        /// <summary>
        /// 分类标准版本
        /// </summary>
        private static string TaxonomyVersion = string.Empty;
        /// <summary>
        /// Read from extra attributes of the same Taxonomy element as TaxonomyVersion; empty until
        /// the config loads, or when the attribute is absent.
        /// </summary>
        private static string GB0101TaxonomyVersion = string.Empty;
        private static string GB0301TaxonomyVersion = string.Empty;

        /// <summary>
        /// 模板版本
        /// </summary>
        private static string TemplateVersion = string.Empty;

        /// <summary>
        /// 报表配置实例
        /// </summary>
        private static List<ReportConfig> RegularReportConfigs = new List<ReportConfig>();
        /// <summary>
        /// Filled only by LoadConfig. The getters hand out ToList copies, so callers cannot change
        /// these lists, though the ReportConfig objects are shared.
        /// </summary>
        private static List<ReportConfig> TempReportConfigs = new List<ReportConfig>();
        private static List<ReportConfig> SummaryConfigs = new List<ReportConfig>();

        /// <summary>
        /// Public and filled last in LoadConfig, in temp, regular, summary order. The order
        /// matters: when a code appears under more than one type, FirstOrDefault lookups return the
        /// temp entry first.
        /// </summary>
        public static List<ReportConfig> AllReportConfigs = new List<ReportConfig>();


        /// <summary>
        /// 静态构造函数
        /// </summary>
        static Configuration()
        {
            // The file name is fixed and looked up only in the DLL's own folder.
            string configPath = Path.Combine(DllPathHelper.GetDllLocation(), "GarteLix.Addin.config");

            // With no file, everything stays in its initial state: the lists stay empty, the
            // versions stay empty strings and BuildBy stays null, so the lookups return null or
            // empty lists.
            if (!File.Exists(configPath))
            {
                LogHelper.LogErrMsg("配置文件{0}不存在或不可用", configPath);
                return;

            }
            LoadConfig(configPath);
        }



        /// <summary>
        /// 解配置文件
        /// </summary>
        private static void LoadConfig(string configPath)
        {
            // One try covers the whole load. A missing element throws through the null cast, and a
            // bad IsXBRL value throws in Parse. Configs parsed before the failure stay in their
            // per-type lists, but AllReportConfigs is filled only at the end, so it stays empty.
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(configPath);
                // GetAttribute returns an empty string when the attribute is absent, but a missing
                // Taxonomy element leaves a null to dereference.
                TaxonomyVersion = (xd.DocumentElement.SelectSingleNode("Taxonomy") as XmlElement).GetAttribute("Version");
                BuildBy = (xd.DocumentElement.SelectSingleNode("BuildBy") as XmlElement).InnerText;

                GB0101TaxonomyVersion = (xd.DocumentElement.SelectSingleNode("Taxonomy") as XmlElement).GetAttribute("GB0101Version");
                GB0301TaxonomyVersion = (xd.DocumentElement.SelectSingleNode("Taxonomy") as XmlElement).GetAttribute("GB0301Version");
                TemplateVersion = (xd.DocumentElement.SelectSingleNode("Templates") as XmlElement).GetAttribute("Version");
                // A relative name in SelectNodes matches only direct children of the root element.
                var tempReports = xd.DocumentElement.SelectNodes("TempReport");
                foreach (XmlElement xe in tempReports)
                {
                    var rp = Parse(xe);
                    if (rp != null)
                    {
                        rp.Type = ReportType.Temp;
                        TempReportConfigs.Add(rp);
                    }
                }

                var regularReports = xd.DocumentElement.SelectNodes("Report");
                foreach (XmlElement xe in regularReports)
                {
                    var c = Parse(xe);
                    if (c != null)
                    {
                        c.Type = ReportType.Regular;
                        RegularReportConfigs.Add(c);
                    }
                }

                var summaryReports = xd.DocumentElement.SelectNodes("SummaryReport");
                if (summaryReports != null && summaryReports.Count > 0)
                {
                    foreach (XmlElement xe in summaryReports)
                    {
                        var c = Parse(xe);
                        if (c != null)
                        {
                            c.Type = ReportType.Summary;
                            SummaryConfigs.Add(c);
                        }
                    }
                }

                // From here on, code lookups see all three types.
                AllReportConfigs.AddRange(TempReportConfigs);
                AllReportConfigs.AddRange(RegularReportConfigs);
                AllReportConfigs.AddRange(SummaryConfigs);
            }
            catch (System.Exception ex)
            {

                LogHelper.LogErrMsg(ex, "加载配置文件{0}出错", configPath);
            }
        }


        private static ReportConfig Parse(XmlElement xe)
        {
            var vm = new ReportConfig();
            // The attribute may contain the two-character sequence backslash-n. Name drops it, and
            // FormatName turns it into a real line break: "Cash\nFlow" gives Name "CashFlow" and a
            // two-line FormatName.
            vm.Name = xe.GetAttribute("Name")
                .Replace("\\n", "");

            vm.FormatName = xe.GetAttribute("Name")
                .Replace("\\n", System.Environment.NewLine);
            vm.Code = xe.GetAttribute("Code");
            vm.WordTemplateFileName = xe.GetAttribute("Template");
            vm.XlsxTemplateFileName = xe.GetAttribute("XlsxTemplate");
            vm.WordFinancialTemplateFileName = xe.GetAttribute("FinancialNoteTemplate");
            vm.SummaryTemplateFileName = xe.GetAttribute("SummaryTemplate") ?? "";
            // Convert.ToBoolean accepts only "true" or "false", in any case. An absent IsXBRL
            // attribute yields an empty string, which throws and aborts LoadConfig.
            vm.IsXBRL = System.Convert.ToBoolean(xe.GetAttribute("IsXBRL"));            
            vm.SchemaRef = xe.GetAttribute("SchemaRef");
            vm.Publisher = xe.GetAttribute("Publisher");
            vm.PublishDate = xe.GetAttribute("PublishDate");
            vm.Preview = xe.GetAttribute("Preview");
            vm.Group = xe.GetAttribute("Group");

            // Visible is false only when the attribute parses as false, such as "False". A missing
            // or unparseable value counts as visible.
            if (xe.HasAttribute("Visible"))
            {
                bool visible;

                if (bool.TryParse(xe.GetAttribute("Visible"), out visible))
                {
                    vm.Visible = visible;
                }
                else
                {
                    vm.Visible = true;
                }
            }
            else
            {
                vm.Visible = true;
            }

            // Conditions is always a non-null list, and it is empty when there are no Condition
            // children.
            var conditions = xe.SelectNodes("Condition");
            vm.Conditions = new List<Condition>();
            foreach (XmlElement xe2 in conditions)
            {
                var c = new Condition(xe2);
                vm.Conditions.Add(c);
            }

            // Part elements are read only from inside a Parts wrapper; without the wrapper, Parts
            // is an empty list.
            var formParts = xe.SelectSingleNode("Parts");

            vm.Parts = new List<Part>();
            if (formParts != null)
            {
                foreach (XmlElement xe2 in formParts.SelectNodes("Part"))
                {
                    var part = new Part(xe2);
                    vm.Parts.Add(part);
                }
            }

            return vm;
        }



        #region 配置公共类成员

        /// <summary>
        /// 获取分类标准版本
        /// </summary>
        /// <returns></returns>
        public static string GetTaxonomyVersion()
        {
            return TaxonomyVersion;
        }

        public static string GetGB0101TaxonomyVersion()
        {
            return GB0101TaxonomyVersion;
        }

        public static string GetGB0301TaxonomyVersion()
        {
            return GB0301TaxonomyVersion;
        }

        /// <summary>
        /// 获取模板版本
        /// </summary>
        /// <returns></returns>
        public static string GetTemplateVersion()
        {
            return TemplateVersion;
        }
        /// <summary>
        /// Set from the InnerText of the BuildBy element; null if the config file was missing or
        /// loading failed before this step.
        /// </summary>
        public static string BuildBy { get; private set; }

        /// <summary>
        /// 返回所有正式报表的配置
        /// </summary>
        public static IList<ReportConfig> GetAllRegularReportConfigs()
        {
            // A new list on each call, so callers may sort or edit it freely.
            return RegularReportConfigs.ToList();
        }

        /// <summary>
        /// 返回所有临时报表配置
        /// </summary>
        /// <returns></returns>
        public static IList<ReportConfig> GetAllTempReportConfigs()
        {
            return TempReportConfigs.ToList();
        }

        /// <summary>
        /// 通过报表代码返回声明过的报表
        /// </summary>
        public static ReportConfig GetReportConfigByCode(string reportCode)
        {
            // Case-insensitive match: "ab01" finds a config coded "AB01". Returns the first match
            // in combined order, or null.
            return AllReportConfigs.FirstOrDefault(c => string.Equals(c.Code, reportCode, System.StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Returns every config sharing the code, in combined order; the list is empty when none
        /// match.
        /// </summary>
        public static List<ReportConfig> GetReportConfigsByCode(string reportCode)
        {
            return AllReportConfigs.Where(c => string.Equals(c.Code, reportCode, System.StringComparison.OrdinalIgnoreCase)).ToList();
        }




        /// <summary>
        /// 通过报表代码，及schemaref的获取配置，判断该代码涉及几个配置，如果大于1个，则判断schemaref，否则直接返回配置
        /// </summary>
        /// <param name="reportCode"></param>
        /// <param name="schemaRef"></param>
        /// <returns></returns>
        public static ReportConfig GetConfig(string reportCode, string schemaRef)
        {
            // SchemaRef breaks ties only when several configs share the code. With one match, that
            // config is returned even if its SchemaRef differs. With two or more, the first whose
            // SchemaRef is equal is returned, with a case-sensitive comparison, else null.
            ReportConfig vm = null;
            var vms = GetReportConfigsByCode(reportCode);
            if (vms.Count == 0)
            {
                vm = null;
            }
            else if (vms.Count == 1)
            {
                vm = vms.First();
            }
            else
            {
                vm = vms.FirstOrDefault(c => string.Equals(c.SchemaRef, schemaRef));
            }
            return vm;
        }

        /// <summary>
        /// 通过报表代码及schemaref获取所有匹配的配置
        /// </summary>
        /// <param name="reportCode"></param>
        /// <param name="schemaRef"></param>
        /// <returns></returns>
        public static List<ReportConfig> GetConfigs(string reportCode, string schemaRef)
        {
            // Unlike GetConfig, SchemaRef always filters here, so a single config with a different
            // SchemaRef gives an empty list.
            return GetReportConfigsByCode(reportCode).Where(c => string.Equals(c.SchemaRef, schemaRef)).ToList();
        }
        #endregion
    }


    /// <summary>
    /// 报表配置类
    /// </summary>
    public class ReportConfig
    {
        /// <summary>
        /// 报表代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 报表名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 报表名称(换行符替换)
        /// </summary>
        public string FormatName { get; set; }

        /// <summary>
        /// 简洁式word模板
        /// </summary>
        public string WordTemplateFileName { get; set; }

        /// <summary>
        /// 简洁式excel模板
        /// </summary>
        public string XlsxTemplateFileName { get; set; }
        /// <summary>
        /// 财务报告式word模板
        /// </summary>
        public string WordFinancialTemplateFileName { get; set; }

        /// <summary>
        /// 审计报告模板
        /// </summary>
        public string SummaryTemplateFileName { get; set; }

        /// <summary>
        /// 是否支持Xbrl
        /// </summary>
        public bool IsXBRL { get; set; }

        /// <summary>
        /// SchemaRef
        /// </summary>
        public string SchemaRef { get; set; }


        /// <summary>
        /// 报表分组名称
        /// </summary>
        public string Group { get; set; }


        /// <summary>
        /// 报表发布人
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// 报表生成日期
        /// </summary>
        public string PublishDate { get; set; }

        /// <summary>
        /// Raw attribute text like the other string properties, an empty string when the attribute
        /// is absent. Type, by contrast, is set by LoadConfig after Parse returns.
        /// </summary>
        public string Preview { get; set; }

        /// <summary>
        /// 该报表可否作为第4章使用 Tiger2014.InnerVisible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// 报表类型
        /// </summary>
        public ReportType Type { get; set; }

        /// <summary>
        /// 报表生成条件，满足任何一个条件都可生成
        /// </summary>
        public List<Condition> Conditions { get; set; }

        /// <summary>
        /// 组成本报表的报表部分
        /// </summary>
        public List<Part> Parts { get; set; }
        
    }


}
