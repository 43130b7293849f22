/*
 * Converts XBRL context ids between real dates and placeholders relative to a report year, and
 * turns placeholders back into real ids with their start and end dates. GetContextPlaceholder
 * rewrites each eight-digit date in a _D_ or _I_ id as END, END+n or END-n followed by its month
 * and day, and GetContextDatePart reverses that for a given year. The two TryGetRealContextId
 * overloads each try a fixed series of Try strategies and return the first that succeeds. One
 * overload reads a Word document's mapping and content controls; the other reads an XBRL instance
 * and a mapping. Every strategy sets all three out values, using defaults and null on failure, so
 * the next strategy can simply overwrite them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using XBRLKernel;
using Item = XBRLKernel.Item;

namespace GarteLix.Addin
{
    /// <summary>
    /// A static helper with no instance state. The only shared data is the set of fact names below,
    /// which is read and never changed.
    /// </summary>
    internal class ContextHelper
    {
        /// <summary>
        /// Fact names that TryGetReportYear looks for when the caller supplies no report year.
        /// </summary>
        private static HashSet<String> ReportYearConcepts = new HashSet<String>()
        {
            GarteLixConstant.DEI_DOCUMENT_PERIOD_END_DATE,
            GarteLixConstant.LAND_APPRAISAL_REPORT_DATE,
            GarteLixConstant.DOCUMENT_AND_REPORT_DATE
        };


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetContextPlaceholderForOldVersionTemplate(String contextId, Int32 reportYear)
        {
            try
            {
                // RemoveEmptyEntries means doubled underscores do not shift which segment is taken
                // as the third.
                String[] list = contextId.Split(new Char[1] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                // The first four characters of the segment are read as the year, for example 2022
                // from 20221231.
                String year = $"{list[2][0]}{list[2][1]}{list[2][2]}{list[2][3]}";
                var t = reportYear - Convert.ToInt32(year);
                if (t == 0)
                {
                    // String.Replace swaps every occurrence of the segment's text in the id, not
                    // only the one in third position.
                    return contextId.Replace(list[2], "END");
                }
                else
                {
                    return contextId.Replace(list[2], "END" + t.ToString());
                }
            }
            catch
            {
                // Any failure returns the id unchanged. This covers fewer than three segments, a
                // segment shorter than four characters and a year that is not a number.
                return contextId;
            }
        }


        /// <summary>
        /// 提取Context占位符，转换数据由Date类型转为占位符
        /// </summary>
        /// <param name="contextId"></param>
        /// <param name="reportYear"></param>
        /// <param name="reportType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetContextPlaceholder(String contextId, Int32 reportYear, String reportType)
        {
            //当报告类型为企业年报时，执行以下逻辑
            if (reportType == "EnterpriseReport" || reportType == "OfficeReport")
            {
                // Duration ids are checked first. An id containing _D_ whose dates do not fit the
                // pattern is returned unchanged and is never tried as an instant.
                if (contextId.Contains("_D_"))
                {
                    // Only the first _D_ followed by two eight-digit dates is used. With report
                    // year 2023, "X_D_20220101-20221231" becomes "X_D_END-10101-END-11231".
                    Match match = Regex.Match(contextId, @"_D_(\d{8})-(\d{8})");
                    if (match.Success)
                    {
                        String start = GetContextDatePartPlaceholder(match.Groups[1].Value, reportYear);
                        String end = GetContextDatePartPlaceholder(match.Groups[2].Value, reportYear);
                        // Replace swaps every copy of the matched text, so a repeated date span is
                        // rewritten everywhere in the id.
                        return contextId.Replace(match.Value, $"_D_{start}-{end}");
                    }
                    else
                    {
                        return contextId;
                    }
                }
                else if (contextId.Contains("_I_"))
                {
                    Match match = Regex.Match(contextId, @"_I_(\d{8})");
                    if (match.Success)
                    {
                        // A date in the report year gets no sign. With report year 2023,
                        // "X_I_20231231" becomes "X_I_END1231".
                        return contextId.Replace(match.Value, "_I_" + GetContextDatePartPlaceholder(match.Groups[1].Value, reportYear));
                    }
                    else
                    {
                        return contextId;
                    }
                }
                else
                {
                    return contextId;
                }
            }
            else
            {
                // Any other report type, null included, keeps the id with its real dates.
                return contextId;
            }
        }

        /// <summary>
        /// 提取Context中的日期部分，将其转换为占位符
        /// </summary>
        /// <param name="dateStr"></param>
        /// <param name="reportYear"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static String GetContextDatePartPlaceholder(String dateStr, Int32 reportYear)
        {
            // Callers pass the eight digits captured by a regex, so the first four are the year.
            // Shorter or non-numeric input would throw here.
            Int32 year = Int32.Parse(dateStr.Substring(0, 4));
            // The difference is positive when the date lies after the report year, so 2024 against
            // 2023 gives END+1.
            Int32 diff = year - reportYear;
            String placeholder = "END";
            if (diff > 0)
            {
                placeholder = String.Format("END+{0}", diff);
            }
            else if (diff < 0)
            {
                placeholder = String.Format("END-{0}", Math.Abs(diff));
            }

            // The remaining MMdd is appended directly after the offset, so "20241231" with 2023
            // becomes "END+11231". GetContextDatePart depends on these last four digits to
            // separate the offset from the month and day.
            placeholder += dateStr.Substring(4);
            return placeholder;
        }



   

        /// <summary>
        /// 根据context日期占位符以及报告年份算出实际日期
        /// </summary>
        /// <param name="contextDatePlaceholder"></param>
        /// <param name="reportYear"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static String GetContextDatePart(String contextDatePlaceholder, Int32 reportYear)
        {
            // The lazy offset and the lookahead make the offset stop exactly four digits before
            // the end of the digit run. This lets a two-digit offset parse as well: "END-101231"
            // gives an offset of -10 and a month and day of 1231.
            String p = @"END([-+](\d+?))?(?=(\d{4})?(?!\d))";
            if (Regex.IsMatch(contextDatePlaceholder, p))
            {
                // The "+" is stripped before parsing and the minus is kept, so the offset is added
                // or subtracted. With report year 2023, "END+1" yields "2024" and a bare "END"
                // yields "2023". The offset ends before the four month and day digits that
                // GetContextDatePartPlaceholder writes, so "END-11231" yields "20221231".
                MatchEvaluator evaluator = m =>
                {
                    //计算报告年份加上偏差值以得到日期中的年份
                    if (m.Groups[1].Success)
                    {
                        String s = m.Groups[1].Value.Replace("+", "");
                        return (reportYear + Int32.Parse(s)).ToString();
                    }

                    return reportYear.ToString();
                };
                // Every END token in the input is replaced, so a single call can handle a string
                // that holds several tokens.
                return Regex.Replace(contextDatePlaceholder, p, evaluator);
            }
            else
            {
                // Text with no END token is returned as it is.
                return contextDatePlaceholder;
            }
        }



        /// <summary>
        /// 根据context占位符和报告年份尽可能的推断出实际的context id
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="contextPlaceholder"></param>
        /// <param name="reportYear"></param>
        /// <param name="reportDate"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="realContextId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean TryGetRealContextId(Document wordDoc, String contextPlaceholder,Int32 reportYear, DateTime? reportDate,out DateTime startDate, out DateTime endDate,out String realContextId)
        {
            // A missing or default report date is replaced with the current date. _T uses that
            // date for both the year and the end day.
            if (!reportDate.HasValue||reportDate.Value==default(DateTime))
            {
                reportDate = DateTime.Now;
            }

            //try 以end为结尾的context
            if (TryGetRealContextId_T(contextPlaceholder, reportDate,out startDate, out endDate, out realContextId))
            {
                // The order sets priority. A placeholder that fits several patterns resolves
                // through the first strategy here, so moving a step changes which id is produced.
                return true;
            }

            //try Duration类型的通配context
            if (TryGetRealContextId_Y_Duration(contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try Instant类型的通配context
            if (TryGetRealContextId_Y_Instant(contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try Duration类型，具有特定命名格式的Context
            if (TryGetRealContextId_C_Duration(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId))
            {
                // The custom-control strategies need both the document's mapping and a content
                // control whose text holds a year.
                return true;
            }

            //try Instant类型，具有特定命名格式的Context
            if (TryGetRealContextId_C_Instant(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try 一般的Context
            if (TryGetRealContextId_C(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            // When every strategy fails, the out values are the defaults and null set by the last
            // one.
            return false;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_T(String contextPlaceholder, DateTime? reportDate, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            String p = String.Format(@"({0}|{1})(-(\d+))?({2}|{3})", "BEGIN", "END", "D", "I");
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                // Without an offset, the period runs from 1 January of the report date's year to
                // the report date itself.
                startDate = new DateTime(reportDate.Value.Year, 1, 1);
                endDate = reportDate.Value;

                if (match.Groups[3].Success)
                {
                    Int32 years = Int32.Parse(match.Groups[3].Value);//偏移的年数
                    //年份往前进
                    startDate = new DateTime(reportDate.Value.Year - years, 1, 1);
                    // With an offset n, both ends move back n years and the end keeps the report
                    // date's month and day. Report date 2023-06-30 with "END-1D" gives 2022-01-01
                    // to 2022-06-30.
                    endDate = new DateTime(startDate.Year, reportDate.Value.Month, reportDate.Value.Day);//日期不变
                }


                if (match.Groups[1].Value == "BEGIN" && match.Groups[4].Value == "D")
                {
                    realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}-{3:yyyyMMdd}", "PBD", "_D_", startDate, endDate);
                }
                else if (match.Groups[1].Value == "BEGIN")
                {
                    realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}", "PBD", "_I_", endDate);
                }
                else if (match.Groups[4].Value == "D")
                {
                    realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}-{3:yyyyMMdd}", "PED", "_D_", startDate, endDate);
                }
                else
                {
                    realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}", "PED", "_I_", endDate);
                }

                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = null;
                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_Y_Duration(String contextPlaceholder, Int32 reportYear, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            // The form GetContextPlaceholder writes for an earlier or later year: with report year
            // 2023, "X_D_END-10101-END-11231" becomes "X_D_20220101-20221231".
            String p = @"_D_(END[-+]\d+)-(END[-+]\d+)";
            // Both offsets need a sign. A same-year token such as END0101, which
            // GetContextPlaceholder writes without one, is not matched here.
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                String start = GetContextDatePart(match.Groups[1].Value, reportYear);
                String end = GetContextDatePart(match.Groups[2].Value, reportYear);
                // Only the matched span is replaced by the computed dates, so the rest of the id,
                // such as its prefix, is kept.
                realContextId = contextPlaceholder.Replace(match.Value, $"_D_{start}-{end}");
                // ParseExact throws if the computed text is not a valid yyyyMMdd date, and nothing
                // here catches it.
                startDate = DateTime.ParseExact(start, "yyyyMMdd", CultureInfo.CurrentCulture);
                endDate = DateTime.ParseExact(end, "yyyyMMdd", CultureInfo.CurrentCulture);
                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = null;
                return false;
            }
        }

        /// <summary>
        /// Resolves a single signed END token that carries a month and day into one date and puts
        /// that date into the id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_Y_Instant(String contextPlaceholder, Int32 reportYear, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            // The greedy \d+ backs off to leave four digits, so the token needs at least one
            // offset digit plus a month and day. With report year 2023, "END-11231" becomes
            // "20221231".
            String p = @"(END[-+]\d+\d{4})(_I)?";
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                String start = GetContextDatePart(match.Groups[1].Value, reportYear);
                // If _I follows the token, it is part of the match and is removed together with
                // the token.
                realContextId = contextPlaceholder.Replace(match.Value, start);

                // Only a token with month and day digits matches, so the computed text is a
                // yyyyMMdd date. Tokens without them, such as the custom-control forms "END-1_D"
                // and "END-1_I", are left to the strategies below.
                startDate = DateTime.ParseExact(start, "yyyyMMdd", CultureInfo.CurrentCulture);
                // An instant has a single date, so both out values carry it.
                endDate = startDate;
                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = null;
                return false;
            }
        }

        /// <summary>
        /// 根据中类Context的id命名特征（文字＋数字）推断出实际context id
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="contextPlaceholder"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="realContextId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_C_Duration(Document wordDoc, String contextPlaceholder, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            // Matches a signed offset followed directly by _D, such as "END-1_D".
            String p = @"END([-+]\d+)_D";
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;

                //找到对应的自定义控件
                CustomContext customContext = mapping.GetMappingElements<CustomContext>().FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                // The placeholder must equal a CustomContext's ContextRef exactly; otherwise the
                // method fails.
                if (customContext!=null)
                {
                    Int32 year = 0;
                    // Scans the content controls tagged with the custom context's Id. The first
                    // control whose text parses as a year above 2000 and below 3000 ends the loop.
                    // With no controls, year stays 0.
                    using (var cs = wordDoc.SelectContentControlsByTag(customContext.Id))
                    {
                        //一般情况下，日期类型控件就这一个
                        foreach (ContentControl c in cs)
                        {
                            if (Int32.TryParse(c.Range.Text, out year) && year < 3000 && year > 2000)
                            {
                                break;
                            }
                        }
                    }

                    // A year of 0 means failure. This happens when there are no controls or when
                    // the last control's text is not a number.
                    if (year > 0)
                    {
                        // The mapping's context with the same id supplies the month and day; only
                        // the year is replaced.
                        Context context = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        if (match.Groups[1].Success)
                        {
                            // The plus sign is removed and the minus kept, so control text 2023
                            // with END-1 gives 2022.
                            String diff = match.Groups[1].Value.Replace("+", "");
                            year += Int32.Parse(diff);
                        }

                        // Start and end share one year. A context period of 01-01 to 12-31 with
                        // year 2022 gives "PED_AutoGenerated_D_20220101-20221231".
                        startDate = new DateTime(year, context.Period.StartDate.Month, context.Period.StartDate.Day);
                        endDate = new DateTime(year, context.Period.EndDate.Month, context.Period.EndDate.Day);
                        realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}-{3:yyyyMMdd}", "PED", "_D_", startDate, endDate);
                        return true;
                    }
                }
            }


            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_C_Instant(Document wordDoc, String contextPlaceholder, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            //如果Context是_I类型

            String p = @"END([-+]\d+)_I";
            // Works like the duration variant, but for a signed offset followed by _I, and it uses
            // the mapped context's instant month and day.
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;

                //找到对应的自定义控件
                CustomContext customContext = mapping.GetMappingElements<CustomContext>().FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (customContext != null)
                {
                    Int32 year = 0;
                    using (var cs = wordDoc.SelectContentControlsByTag(customContext.Id))
                    {
                        //一般情况下，日期类型控件就这一个
                        foreach (ContentControl c in cs)
                        {
                            if (Int32.TryParse(c.Range.Text, out year) && year < 3000 && year > 2000)
                            {
                                break;
                            }
                        }
                    }

                    if (year > 0)
                    {
                        Context context = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        if (match.Groups[1].Success)
                        {
                            String diff = match.Groups[1].Value.Replace("+", "");
                            year += Int32.Parse(diff);
                        }

                        // For example, control text 2023 with "END+1_I" and an instant on 12-31
                        // gives "PED_AutoGenerated_I_20241231".
                        startDate = new DateTime(year, context.Period.InstantDate.Month, context.Period.InstantDate.Day);
                        endDate = startDate;
                        realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}", "PED", "_I_", startDate);
                        return true;
                    }
                }
            }


            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_C(Document wordDoc, String contextPlaceholder, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            // Matches the first BEGIN or END anywhere in the placeholder. This is the broadest
            // pattern, so it runs last.
            String p = String.Format(@"({0}|{1})(-(\d+))?",
                                     "BEGIN",
                                     "END");
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;

                //找到对应的自定义控件
                CustomContext customContext = mapping.GetMappingElements<CustomContext>().FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (customContext != null)
                {
                    Int32 year = 0;
                    using (var cs = wordDoc.SelectContentControlsByTag(customContext.Id))
                    {
                        //一般情况下，日期类型控件就这一个
                        foreach (ContentControl c in cs)
                        {
                            if (Int32.TryParse(c.Range.Text, out year) && year < 3000 && year > 2000)
                            {
                                break;
                            }
                        }
                    }


                    if (year > 0)
                    {
                        Context context = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        // BEGIN produces a PED duration from the context's start and end month and
                        // day. END produces a PED instant from its instant month and day. Both use
                        // the year read from the control.
                        if (match.Groups[1].Value == "BEGIN")
                        {
                            startDate = new DateTime(year, context.Period.StartDate.Month, context.Period.StartDate.Day);
                            endDate = new DateTime(year, context.Period.EndDate.Month, context.Period.EndDate.Day);
                            realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}-{3:yyyyMMdd}", "PED", "_D_", startDate, endDate);
                            return true;
                        }
                        else if (match.Groups[1].Value == "END")
                        {
                            startDate = new DateTime(year, context.Period.InstantDate.Month, context.Period.InstantDate.Day);
                            endDate = startDate;
                            realContextId = String.Format("{0}_AutoGenerated{1}{2:yyyyMMdd}", "PED", "_I_", startDate);
                            return true;
                        }
                    }

                }
            }


            // Also reached when no custom context matches or when no control yields a year.
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }


        /// <summary>
        /// Reads its report date from the instance and has no custom-control steps. After _T it
        /// tries the year-based strategies, which can take the year from the instance, and then
        /// looks up an existing fact's context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean TryGetRealContextId(XbrlInstance xbrlInstance, Mapping mapping, String contextPlaceholder, Int32? reportYear, DateTime? reportDate, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            if (reportDate == null)
            {
                // A missing report date is read from the first fact named cn-cs:ReportDate,
                // provided that fact is an item whose value DateTime.TryParse accepts.
                Item retDateItem = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "cn-cs:ReportDate") as Item;
                if (retDateItem != null && !String.IsNullOrEmpty(retDateItem.Value) && DateTime.TryParse(retDateItem.Value, out DateTime d3))
                {
                    reportDate = d3;
                }
            }

            // Unlike the Word overload, this one keeps a passed default(DateTime) and replaces
            // only null.
            if (reportDate == null)
            {
                reportDate = DateTime.Now;
            }

            //try 以end为结尾的context
            if (TryGetRealContextId_T(contextPlaceholder, reportDate, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try Duration类型的通配context
            if (TryGetRealContextId_Y_Duration(xbrlInstance, mapping, contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try Instant类型的通配context
            if (TryGetRealContextId_Y_Instant(xbrlInstance, mapping, contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            //try 一般的Context
            if (TryGetRealContextId_C(xbrlInstance, mapping, contextPlaceholder, out startDate, out endDate, out realContextId))
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_Y_Duration(XbrlInstance xbrlInstance, Mapping mapping, String contextPlaceholder, Int32? reportYear, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            // Uses the same signed-offset pattern as the Word overload. The year is looked up only
            // after the pattern matches, so placeholders that do not match cost no fact search.
            String p = @"_D_(END[-+]\d+)-(END[-+]\d+)";
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                if (reportYear == null)
                {
                    reportYear = TryGetReportYear(xbrlInstance, contextPlaceholder, mapping);
                }

                // If no year can be found, the match is abandoned and the caller moves on to the
                // next strategy.
                if (reportYear != null)
                {
                    String start = GetContextDatePart(match.Groups[1].Value, reportYear.Value);
                    String end = GetContextDatePart(match.Groups[2].Value, reportYear.Value);
                    realContextId = contextPlaceholder.Replace(match.Value, $"_D_{start}-{end}");

                    startDate = DateTime.ParseExact(start, "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = DateTime.ParseExact(end, "yyyyMMdd", CultureInfo.CurrentCulture);
                    return true;
                }
            }

            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_Y_Instant(XbrlInstance xbrlInstance, Mapping mapping, String contextPlaceholder, Int32? reportYear, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            String p = @"(END[-+]\d+\d{4})(_I)?";
            Match match = Regex.Match(contextPlaceholder, p);
            if (match.Success)
            {
                if (reportYear == null)
                {
                    // The year is taken from the instance only when the caller passed none.
                    reportYear = TryGetReportYear(xbrlInstance, contextPlaceholder, mapping);
                }

                if (reportYear != null)
                {
                    String start = GetContextDatePart(match.Groups[1].Value, reportYear.Value);
                    realContextId = contextPlaceholder.Replace(match.Value, start);
                    startDate = DateTime.ParseExact(start, "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = startDate;
                    return true;
                }
            }

            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean TryGetRealContextId_C(XbrlInstance xbrlInstance, Mapping mapping, String contextPlaceholder, out DateTime startDate, out DateTime endDate, out String realContextId)
        {
            String p = @"({0}|{1})(-(\d+))?";
            String regP = String.Format(p,
                                     "BEGIN",
                                     "END");
            Match match = Regex.Match(contextPlaceholder, regP);
            if (match.Success)
            {
                // A CustomContext with this exact ContextRef must exist before any mapping items
                // are examined.
                CustomContext customContext = mapping.GetMappingElements<CustomContext>().FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (customContext != null)
                {
                    // Each mapping item bound to this placeholder is tried in order until one
                    // leads to a fact in the instance.
                    var items = mapping.GetMappingElements<PRILATO.Common.XbrlMapping.Item>().Where(im => im.ContextRef == contextPlaceholder);
                    foreach (var im in items)
                    {
                        Unit unit = null;
                        // An item without a UnitRef, or whose UnitRef names no unit in the
                        // instance, is searched for with a null unit.
                        if (!String.IsNullOrEmpty(im.UnitRef))
                        {
                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);
                        }
                        // Takes the first fact with the item's concept and that unit. A fact
                        // without a context moves the loop on to the next mapping item.
                        if (xbrlInstance.Facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == im.Concept && (f as XBRLKernel.Item).UnitRef == unit) is XBRLKernel.Item item && item.ContextRef != null)
                        {
                            if (item.ContextRef.Period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                            {
                                startDate = item.ContextRef.Period.StartDate;
                                endDate = item.ContextRef.Period.EndDate;
                                // The real id is the existing fact's context name rather than a
                                // generated one, and the dates come from that context's period.
                                realContextId = item.ContextRefName;
                                return true;
                            }
                            else if (item.ContextRef.Period.Type == XBRLKernel.Enums.ContextPeriodType.Instant)
                            {
                                // Period types other than duration or instant fall through to the
                                // next mapping item.
                                startDate = item.ContextRef.Period.InstantDate;
                                endDate = startDate;
                                realContextId = item.ContextRefName;
                                return true;
                            }
                        }
                    }

                }
            }


            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Int32? TryGetReportYear(XbrlInstance xbrlInstance, String contextPlaceholder, Mapping mapping)
        {
            // Only the first fact whose name is in ReportYearConcepts is checked. It must be an
            // item whose value parses as an integer from 1980 to 3000; otherwise null is returned
            // without trying any other fact.
            if (xbrlInstance.Facts.FirstOrDefault(f => ReportYearConcepts.Contains(f.Name)) is XBRLKernel.Item item && !String.IsNullOrEmpty(item.Value) && Int32.TryParse(item.Value, out Int32 year) && year <= 3000 && year >= 1980)
            {
                return year;
            }

            return null;
        }

    }
}
