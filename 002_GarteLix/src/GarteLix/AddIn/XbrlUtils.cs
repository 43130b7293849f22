/*
 * Helpers for XBRL instance files. GetInfoFromInstanceFileName reads the security code, report
 * code, timestamp and version from the parts of an instance file name. GenerateXbrlInstanceCopy
 * loads an instance, works out the report year if none is given, and rewrites every fact's
 * contextRef to a year-relative placeholder. Periodic reports coded f10 and f10x use ContextHelper
 * for this, and all other report codes use fixed Current/Prev/End/Begin names. The result is saved
 * to a new temporary file whose path is returned, and UpdateContextRef carries each rename to
 * every other element that uses the old reference.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using PRILATO.Common.Utils.Logger;
using System.Runtime.CompilerServices;
namespace GarteLix.Addin
{
    /// <summary>
    /// Xbrl工具
    /// </summary>
    class XbrlUtils
    {
        #region 根据文件名获取相应报告信息
        /// <summary>
        /// 根据文件名获取相应报告信息
        /// </summary>
        /// <param name="xbrlInstanceFullFileName">创建好的vrd报告文件完整文件名</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlReportInfo GetInfoFromInstanceFileName(string xbrlInstanceFullFileName)
        {
            //创建时的文件命名规则：证券代码_报告代码_yyyyMMddHHmmss_版本
            string[] r = System.IO.Path.GetFileName(xbrlInstanceFullFileName).Split('_');
            // The name must split on '_' into exactly four parts; an underscore inside any part,
            // or a missing part, gives a format exception.
            if (r.Length == 4)
            {
                XbrlReportInfo reportInfo = new XbrlReportInfo();
                reportInfo.SymbolCode = r[0];
                reportInfo.ReportCode = r[1];
                DateTime date;
                // The section prefix is removed before the timestamp part is parsed exactly as
                // yyyyMMddHHmmss; any other layout throws.
                if (!DateTime.TryParseExact(r[2].Replace(PRILATO.Common.Constants.SectionPrefix, ""), "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out date))
                {
                    throw new Exception("文件名格式错误");
                }
                reportInfo.ReportDate = date;
                // The last part comes from Path.GetFileName, so it still includes the file
                // extension.
                reportInfo.Version = r[3];
                return reportInfo;
            }
            else
            {
                throw new Exception("文件名格式错误");
            }
        }
        #endregion

        #region 通过复制原xbrl文件，生成上下文id统一的xbrl

        /// <summary>
        /// 通过复制原xbrl文件，生成上下文id统一的xbrl
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateXbrlInstanceCopy(string xbrlInstanceFile, string reportCode, int? reportYear = null)
        {
            // The timer wraps the whole copy so its duration is logged under the given label.
            using (var timer = new PRILATO.Common.Utils.ProcessTimer(typeof(PRILATO.Common.Utils.Logger.LogHelper), "复制并规范xbrl文件", 0))
            {
                // GetTempFileName creates an empty temp file, which Save overwrites; the caller
                // gets the path and owns the file.
                string newFileName = System.IO.Path.GetTempFileName();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xbrlInstanceFile);
                if (!reportYear.HasValue)
                {
                    // The year is inferred from the contexts only when the caller did not pass
                    // one.
                    reportYear = TryGetReportYear(xmlDoc);
                }
                ResetContextAndRef(xmlDoc, reportCode, reportYear.Value);
                xmlDoc.Save(newFileName);
                return newFileName;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int TryGetReportYear(XmlDocument xmlDoc)
        {
            DateTime latestPeriod = DateTime.MinValue;
            //先处理定期报告
            foreach (XmlNode node in xmlDoc.SelectNodes("//*[local-name()='context']//*[local-name()='startDate']|//*[local-name()='context']//*[local-name()='endDate']|//*[local-name()='context']//*[local-name()='instant']|//*[local-name()='context']//*[local-name()='year']"))
            {
                if (node.LocalName == @"year")
                {
                    int year;
                    if (!int.TryParse(node.InnerText, out year))
                    {
                        continue;
                    }
                    return year;
                }
                else if (node.LocalName == @"instant" || node.LocalName == @"endDate")
                {
                    DateTime period;
                    if (DateTime.TryParse(node.InnerText, out period))
                    {
                        if (latestPeriod < period)
                        {
                            latestPeriod = period;
                        }
                    }
                }
            }
            // With no parsable dates, this is DateTime.MinValue.Year, which is 1.
            return latestPeriod.Year;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef(XmlDocument xmlDoc, string reportCode, int reportYear)
        {
            // Only the two periodic report codes use the ContextHelper placeholders; every other
            // code is handled as a temporary report.
            if (reportCode == "f10"|| reportCode== "f10x")
            {
                ResetContextAndRef_RegularReport(xmlDoc, reportCode, reportYear);
            }
            else
            {
                ResetContextAndRef_TempReport(xmlDoc, reportYear);
            }            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef_TempReport(XmlDocument xmlDoc, int reportYear)
        {
            foreach (XmlElement fact in xmlDoc.GetElementsByTagName("fact"))
            {
                // Facts without a contextRef are skipped.
                var contextRef = fact.HasAttribute("contextRef") ? fact.GetAttribute("contextRef") : null ;
                if (contextRef == null)
                {
                    continue;
                }
                if (contextRef.Contains("Duration"))
                {
                    var newContextRef = default(string);
                    if (contextRef.StartsWith("Current"))
                    {
                        newContextRef = "Current";
                    }
                    else if (contextRef.StartsWith("Prev"))
                    {
                        // The year is the first four digits of the first digit run, relative to
                        // the report year: Prev2023Duration with report year 2024 gives -1, so it
                        // becomes Prev-1; 2024 would give plain Prev.
                        var match = System.Text.RegularExpressions.Regex.Match(contextRef, @"[0-9]+");
                        if (match.Success)
                        {
                            var referYear = int.Parse((match.Value).Substring(0, 4));
                            var year = referYear - reportYear;
                            newContextRef = year == 0 ? "Prev" : "Prev" + year.ToString();
                        }

                    }
                    fact.SetAttribute(@"contextRef", newContextRef);
                    // The rename is applied to the fact and then to every element still carrying
                    // the old reference, so facts and their contexts stay consistent.
                    UpdateContextRef(xmlDoc, contextRef, newContextRef);
                }
                else if (contextRef.Contains("Instant"))
                {
                    var newContextRef = default(string);
                    if (contextRef.StartsWith("Current"))
                    {
                        // Current instants become End and earlier instants become Begin, Begin-1
                        // and so on, following the same year arithmetic as durations.
                        newContextRef = "End";
                    }
                    else if (contextRef.StartsWith("Prev"))
                    {
                        var match = System.Text.RegularExpressions.Regex.Match(contextRef, @"[0-9]+");
                        if (match.Success)
                        {
                            var referYear = int.Parse(match.Value.Substring(0, 4));
                            var year = referYear - reportYear;
                            newContextRef = year == 0 ? "Begin" : "Begin" + year.ToString();
                        }
                    }
                    fact.SetAttribute(@"contextRef", newContextRef);
                    UpdateContextRef(xmlDoc, contextRef, newContextRef);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef_RegularReport(XmlDocument xmlDoc, string reportCode, int reportYear)
        {
            foreach (XmlElement fact in xmlDoc.GetElementsByTagName("fact"))
            {
                if (!fact.HasAttribute("contextRef"))
                {
                    continue;
                }
                var contextRef = fact.GetAttribute("contextRef");
                var newContextRef = default(string);
                // The placeholder for periodic reports comes entirely from ContextHelper, given
                // the original reference, report year and report code.
                newContextRef = ContextHelper.GetContextPlaceholder(contextRef, reportYear, reportCode);
                fact.SetAttribute(@"contextRef", newContextRef);
                UpdateContextRef(xmlDoc, contextRef, newContextRef);
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateContextRef(XmlDocument xmlDoc, string oldValue, string newValue)
        {
            // Matches any element whose attribute named by Constants.ContextRefAttrName equals the
            // old value exactly, and rewrites it.
            foreach (XmlElement e in xmlDoc.SelectNodes(string.Format("//*[@{0}='{1}']", PRILATO.Common.Constants.ContextRefAttrName, oldValue)))
            {
                e.SetAttribute(PRILATO.Common.Constants.ContextRefAttrName, newValue);
            }
        }


    }
}
