/*
 * Builds an XBRL instance from a context report's item mappings and saves it beside a PDF export
 * of the same document. Export asks for a path when none is given, then ExportTo saves the
 * instance first and the PDF second. BuildInstance reads each mapped control's value and adds one
 * fact per non-empty value. It shares two dictionaries with GetContext so that items with the same
 * context id or unit id reuse one object. Only after the loop are those contexts and units added
 * to the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using NetOffice.WordApi;
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Exports an XBRL context report: the XBRL instance built from its item mappings, and the
    /// PDF beside it under the same name.
    /// </summary>
    public static class ExportPDFAndXbrl
    {
        /// <summary>
        /// Scheme of the entity identifier on every context; the identifier's value is XbrlInfo's
        /// ZhengQuanDaiMa, or empty when that is null.
        /// </summary>
        public const string IdentifierScheme = "http://www.sse.com.cn";

        /// <summary>
        /// Exports to pdfPath and the .xbrl of the same name; an empty path asks where to save.
        /// </summary>
        public static void Export(Document wordDoc, string pdfPath)
        {
            if (string.IsNullOrEmpty(pdfPath))
            {
                // A cancelled dialog yields null, so nothing is written.
                pdfPath = ExportPDFFunc.AskTargetPath(wordDoc, "PDF文件|*.pdf", ".pdf");
                if (pdfPath == null)
                {
                    return;
                }
            }
            // A failure in either file write is logged and shown rather than thrown, and the
            // folder opens only after both writes succeed.
            try
            {
                ExportTo(wordDoc, pdfPath);
                ExportPDFFunc.OpenFolder(pdfPath);
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "导出PDF和XBRL出错");
                MessageBoxHelper.Show("导出PDF和XBRL出错：" + ex.Message);
            }
        }

        /// <summary>
        /// Writes the XBRL instance next to pdfPath (same name, .xbrl), then the PDF.
        /// </summary>
        internal static void ExportTo(Document wordDoc, string pdfPath)
        {
            // The instance is built and saved before the PDF, so a missing taxonomy throws before
            // any PDF exists; "D:\r\a.pdf" gives "D:\r\a.xbrl".
            BuildInstance(wordDoc).ToXml().Save(Path.ChangeExtension(pdfPath, ".xbrl"));
            ExportPDFFunc.ExportPdf(wordDoc, pdfPath);
        }

        /// <summary>
        /// One item per mapped control that holds a value: its element, its context (the
        /// mapping's context placeholder resolved for the report year; without one, the report
        /// year itself), the mapping's unit (CNY by default) for numbers, whose thousands
        /// separators are dropped.
        /// </summary>
        internal static XbrlInstance BuildInstance(Document wordDoc)
        {
            var context = DocumentContext.GetContext(wordDoc);
            // Without a taxonomy no element can be resolved; the exception reaches Export's catch.
            if (context == null || context.XbrlTaxonomy == null)
            {
                throw new InvalidOperationException("没有找到报表的XBRL分类标准");
            }
            var xbrlInstance = XbrlInstance.CreateFromTaxonomy(context.XbrlTaxonomy.RootSchemas.Select(s => s.Location.Location).ToArray());
            var xbrlInfo = new XbrlInfo(wordDoc);
            // A positive ReportYear wins; otherwise the year of GongGaoRiQi when it is set;
            // otherwise the current year. This year drives every default period.
            int reportYear = xbrlInfo.ReportYear > 0 ? xbrlInfo.ReportYear
                : (xbrlInfo.GongGaoRiQi > DateTime.MinValue ? xbrlInfo.GongGaoRiQi.Year : DateTime.Now.Year);
            var entity = new Entity { Identifier = new Identifier(IdentifierScheme, xbrlInfo.ZhengQuanDaiMa ?? "") };
            // Keyed by id, so all items naming one context or unit share one object, and each is
            // added to the instance exactly once after the loop.
            var contexts = new Dictionary<string, Context>();
            var units = new Dictionary<string, Unit>();
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);

            foreach (var mapping in new XbrlMapping(wordDoc).ItemMappings)
            {
                ContentControl cc;
                // Mappings whose control no longer exists in the document are skipped without
                // logging.
                if (!ccs.TryGetValue(mapping.CCid, out cc))
                {
                    continue;
                }
                // Controls that are blank after trimming produce no fact at all.
                string value = XbrlUtils.GetCCValue(cc).Trim();
                if (value == "")
                {
                    continue;
                }
                var element = xbrlInstance.Taxonomy.GetElement(mapping.EleName);
                if (element == null)
                {
                    LogHelper.LogErrMsg("分类标准中没有元素{0}", mapping.EleName);
                    continue;
                }
                // The element's period type decides whether GetContext builds an instant or a
                // duration context.
                var itemContext = GetContext(contexts, mapping.ContextId, element.PeriodType == "instant", reportYear, entity);
                Unit unit = null;
                string decimals = null;
                if (element.IsNumeric())
                {
                    // Both ASCII and full-width commas are stripped, so "1,234，5" becomes "12345".
                    value = value.Replace(",", "").Replace("，", "");
                    string unitId = string.IsNullOrEmpty(mapping.Unit) ? "CNY" : mapping.Unit;
                    if (!units.TryGetValue(unitId, out unit))
                    {
                        // pure and shares take the XBRL namespace; every other unit id is treated
                        // as an ISO 4217 currency code.
                        string ns = unitId == "pure" || unitId == "shares" ? XbrlUtilities.NamespaceXbrl : XbrlUtilities.NamespaceIso4217;
                        unit = new Unit(unitId, new Measure(new XmlQualifiedName(unitId, ns)));
                        units.Add(unitId, unit);
                    }
                    // The mapping's decimals override the element default; with neither, the fact
                    // gets "INF".
                    int? d = mapping.Decimals ?? element.GetDefaultDecimals();
                    decimals = d.HasValue ? d.Value.ToString(CultureInfo.InvariantCulture) : "INF";
                }
                xbrlInstance.Facts.Add(new Item(xbrlInstance, element, itemContext, value, unit, decimals, null, null, null));
            }
            xbrlInstance.Contexts.AddRange(contexts.Values);
            xbrlInstance.Units.AddRange(units.Values);
            return xbrlInstance;
        }

        /// <summary>
        /// Returns the cached context for the resolved id, creating and caching it on first use.
        /// </summary>
        private static Context GetContext(Dictionary<string, Context> contexts, string contextId, bool instant, int reportYear, Entity entity)
        {
            DateTime start = new DateTime(reportYear, 1, 1);
            DateTime end = new DateTime(reportYear, 12, 31);
            string id = null;
            if (!string.IsNullOrEmpty(contextId))
            {
                DateTime s, e;
                string realId;
                // A resolvable placeholder supplies both the real id and its dates; an
                // unresolvable one is used as the id itself, with the calendar-year period.
                if (ContextHelper.TryGetRealContextId(contextId, reportYear, out s, out e, out realId))
                {
                    start = s;
                    end = e;
                    id = realId;
                }
                else
                {
                    id = contextId;
                }
            }
            if (string.IsNullOrEmpty(id))
            {
                // With report year Y, an instant item gets Instant_Y1231 and a duration item gets
                // Duration_Y0101_Y1231.
                id = instant ? "Instant_" + end.ToString("yyyyMMdd") : "Duration_" + start.ToString("yyyyMMdd") + "_" + end.ToString("yyyyMMdd");
            }
            Context context;
            if (!contexts.TryGetValue(id, out context))
            {
                // The first item to use an id fixes that context's period. An instant period uses
                // the end date as both start and end.
                var period = instant ? new Period(Enums.ContextPeriodType.Instant, end, end) : new Period(Enums.ContextPeriodType.Duration, start, end);
                context = new Context(id, entity, period, null);
                contexts.Add(id, context);
            }
            return context;
        }
    }
}
