/*
 * Converts XBRL-style context IDs between concrete yyyyMMdd dates and placeholders relative to a
 * report year. GetContextPlaceholder replaces each date with a [yearPartSTART] token, a signed
 * year offset and MMdd, but only for the two codes in GlobalConsts.ReportCode. TryGetRealContextId
 * resolves [yearPartSTART±n] and [yearPartEND±n] tokens back to dates through GetContextDatePart.
 * The OldVersionTemplate pair handles underscore-separated IDs and letter-coded placeholders.
 * Input that matches no pattern comes back unchanged, and the Try methods then return false.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ContextHelper
    {
        /// <summary>
        /// Reads the year from the first four characters of the third underscore-separated segment
        /// and replaces that segment, wherever it occurs, with a current-year token. Example:
        /// "a_b_2019x" with reportYear 2021 gives delta 2 and "a_b_[yearPartContextCurrentYear-2]".
        /// With reportYear 2018 the delta is -1 and the token becomes
        /// "[yearPartContextCurrentYear--1]".
        /// </summary>
        public static string GetContextPlaceholderForOldVersionTemplate(string contextId, int reportYear)
        {
            try
            {
                string[] arr = contextId.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                string year = "" + arr[2][0] + arr[2][1] + arr[2][2] + arr[2][3];
                int delta = reportYear - Convert.ToInt32(year);
                if (delta == 0)
                    return contextId.Replace(arr[2], string.Format("[yearPartContextCurrentYear]"));
                else
                    return contextId.Replace(arr[2], string.Format("[yearPartContextCurrentYear-" + delta + "]"));
            }
            catch
            {
                // Fewer than three segments, a third segment shorter than four characters or a
                // non-numeric year throws and lands here, returning the ID unchanged.
                return contextId;
            }
        }

        public static string GetContextPlaceholder(string contextId, int reportYear, string reportType)
        {
            // Any other report type, null included, is returned untouched.
            if (reportType == GlobalConsts.ReportCode.biyearly || reportType == GlobalConsts.ReportCode.biSemiannual)
            {
                if (contextId.Contains(GlobalConsts.Dates.PERIOD_START))
                {
                    // Anchored at both ends, so only an ID made of exactly two eight-digit dates
                    // is converted; m.Value is then the whole ID, and the Replace rebuilds it
                    // completely.
                    Match m = Regex.Match(contextId, @"^(\d{8})\[PERIOD_START\](\d{8})\[PERIOD_END\]$");
                    if (m.Success)
                    {
                        // Example: "20210101[PERIOD_START]20231231[PERIOD_END]" with reportYear
                        // 2021 becomes
                        // "[yearPartSTART]0101[PERIOD_START][yearPartSTART]+21231[PERIOD_END]".
                        string v1 = GetContextDatePartPlaceholder(m.Groups[1].Value, reportYear);
                        string v2 = GetContextDatePartPlaceholder(m.Groups[2].Value, reportYear);
                        return contextId.Replace(m.Value, string.Format("{0}[PERIOD_START]{1}[PERIOD_END]", v1, v2));
                    }
                    else
                    {
                        return contextId;
                    }
                }
                else if (contextId.Contains(GlobalConsts.Dates.INSTANT))
                {
                    Match m = Regex.Match(contextId, @"^(\d{8})\[INSTANT\]$");
                    if (m.Success)
                    {
                        // The whole match, "[INSTANT]" included, is passed, so Substring(4) keeps
                        // "MMdd[INSTANT]": "20211231[INSTANT]" with 2021 gives
                        // "[yearPartSTART]1231[INSTANT]".
                        return contextId.Replace(m.Value, GetContextDatePartPlaceholder(m.Value, reportYear));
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
                return contextId;
            }
        }

        /// <summary>
        /// Every caller passes a string whose first four characters the regex has already checked
        /// as digits. A negative offset takes its sign from the number itself: "20190101" with 2021
        /// yields "[yearPartSTART]-20101".
        /// </summary>
        private static string GetContextDatePartPlaceholder(string dateStr, int reportYear)
        {
            int deltaYear = int.Parse(dateStr.Substring(0, 4)) - reportYear;
            string v1 = GlobalConsts.Dates.YearPartStrToken;
            if (deltaYear > 0)
            {
                v1 = string.Format("{0}+{1}", GlobalConsts.Dates.YearPartStrToken, deltaYear);
            }
            else if (deltaYear < 0)
            {
                v1 = string.Format("{0}{1}", GlobalConsts.Dates.YearPartStrToken, deltaYear);
            }
            v1 += dateStr.Substring(4);
            return v1;
        }

        /// <summary>
        /// Shape: prefix S or _43_d, an underscore, a letter I/F/Y/M (group 3), then -d-, -m- or
        /// -y- (group 5), -N- with N from 1 to 99 (group 9) or -0-, and an optional suffix of E, or
        /// M with digits.
        /// </summary>
        public static bool TryGetRealContextIdForOldVersionTemplate(string contextPlaceholder, string reportCode, int reportYear, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // The outs are preset to the current time so they are assigned on the false path too.
            startDate = DateTime.Now;
            endDate = startDate;
            string pattern = string.Format(@"^([{0}]|(_43_d))[_]([{1}]|[FYM])((([\-][d][\-])|([\-][m][\-])|([\-][y][\-]))|([\-][1-9][0-9]?[\-])|([\-][0][\-]))([{2}]|([{3}][0-9]?[0-9]?[0-9]?[0-9]))?$",
                GlobalConsts.Token.START, GlobalConsts.Token.ENDSINGLE, GlobalConsts.Token.END, GlobalConsts.Token.ENDMULTIPLE);
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                startDate = new DateTime(reportYear, 1, 1);
                int deltaMonth = 0;
                // Any other code leaves deltaMonth at 0, which makes endDate the day before
                // startDate, for example 2021-01-01 and 2020-12-31.
                if (reportCode == GlobalConsts.ReportCode.biyearly)
                {
                    deltaMonth = 12;
                }
                else if (reportCode == GlobalConsts.ReportCode.biSemiannual)
                {
                    deltaMonth = 6;
                }

                // The offset counts years back: "-2-" moves startDate from 2021-01-01 to
                // 2019-01-01, while "-0-", -d-, -m- and -y- leave it at January 1 of reportYear.
                if (m.Groups[9].Success)
                {
                    int deltaYear = int.Parse(m.Groups[9].Value.Trim('-'));
                    startDate = startDate.AddYears(0 - deltaYear);
                }
                // In the example above this gives 2019-12-31 for NDBG and 2019-06-30 for BNDBG.
                endDate = startDate.AddMonths(deltaMonth).AddDays(-1);

                // Period forms hold both dates; instant forms move startDate to endDate and hold
                // only that date. F, Y and M fall to the last branch. Example: "S_I-2-E", "NDBG",
                // 2021 gives "[yearPartSTART]20191231[INSTANT]".
                if (m.Groups[3].Value == GlobalConsts.Token.START)
                {
                    realContextId = string.Format("{0}{2:yyyyMMdd}[PERIOD_START]{3:yyyyMMdd}[PERIOD_END]", GlobalConsts.Dates.yearPartContextSTART, GlobalConsts.Dates.PERIOD_START, startDate, endDate);
                }
                else if (m.Groups[3].Value == GlobalConsts.Token.ENDSINGLE)
                {
                    startDate = endDate;
                    realContextId = string.Format("{0}{2:yyyyMMdd}[INSTANT]", GlobalConsts.Dates.yearPartContextSTART, GlobalConsts.Dates.INSTANT, startDate);
                }
                else if (m.Groups[3].Value == GlobalConsts.Token.END)
                {
                    realContextId = string.Format("{0}{2:yyyyMMdd}[PERIOD_START]{3:yyyyMMdd}[PERIOD_END]", GlobalConsts.Dates.yearPartContextEND, GlobalConsts.Dates.PERIOD_START, startDate, endDate);
                }
                else
                {
                    startDate = endDate;
                    realContextId = string.Format("{0}{2:yyyyMMdd}[INSTANT]", GlobalConsts.Dates.yearPartContextEND, GlobalConsts.Dates.INSTANT, startDate);
                }
                // A -d-, -m- or -y- part is appended as is to the end of the ID.
                if (m.Groups[5].Success)
                {
                    realContextId = realContextId + m.Groups[5].Value;
                }
                return true;

            }
            else
            {
                realContextId = contextPlaceholder;
                return false;
            }

        }

        /// <summary>
        /// Reverses the token form by resolving each token and MMdd into yyyyMMdd and parsing the
        /// dates. On a shape mismatch it returns false and leaves newContextId equal to the
        /// placeholder.
        /// </summary>
        public static bool TryGetRealContextId(string contextPlaceholder, int reportYear, out DateTime startDate, out DateTime endDate, out string newContextId)
        {
            startDate = DateTime.Now;
            endDate = startDate;
            newContextId = contextPlaceholder;
            if (contextPlaceholder.Contains(GlobalConsts.Dates.PERIOD_START))
            {
                // A period needs the START token first and the END token second; groups 1 and 3
                // are each whole token together with its MMdd.
                Match m = Regex.Match(contextPlaceholder, @"^(\[yearPartSTART([+-]\d{1,2})?\]\d{4})\[PERIOD_START\](\[yearPartEND([+-]\d{1,2})?\]\d{4})\[PERIOD_END\]$");
                if (m.Success)
                {
                    string v1 = GetContextDatePart(m.Groups[1].Value, reportYear);
                    string v2 = GetContextDatePart(m.Groups[3].Value, reportYear);
                    newContextId = contextPlaceholder.Replace(m.Value, string.Format("{0}[PERIOD_START]{1}[PERIOD_END]", v1, v2));
                    // If a resolved month and day is not a real date, ParseExact throws, and the
                    // exception leaves this method instead of a false result.
                    startDate = DateTime.ParseExact(v1, "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = DateTime.ParseExact(v2, "yyyyMMdd", CultureInfo.CurrentCulture);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (contextPlaceholder.Contains(GlobalConsts.Dates.INSTANT))
            {
                Match m = Regex.Match(contextPlaceholder, @"^(\[yearPartSTART([+-]\d{1,2})?\]\d{4})\[INSTANT\]$");
                if (m.Success)
                {
                    string v1 = GetContextDatePart(m.Groups[1].Value, reportYear);
                    // Only group 1 is replaced, so "[INSTANT]" stays:
                    // "[yearPartSTART-1]1231[INSTANT]" with 2021 gives "20201231[INSTANT]".
                    // Instants accept only the START token.
                    newContextId = contextPlaceholder.Replace(m.Groups[1].Value, v1);
                    startDate = DateTime.ParseExact(v1, "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = startDate;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Group 1 is the signed offset, such as "+2", and groups 3 and 4 are month and day. The
        /// evaluator adds the offset to reportYear and appends MMdd. Example: with 2021,
        /// "[yearPartSTART+2]0415" gives "20230415" and "[yearPartEND]1231" gives "20211231".
        /// </summary>
        private static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            //contextDatePlaceholder样式为：[yearPartSTART+2]0415
            string pattern = @"\[yearPart(?:START|END)((?:\+|(\-))\d{1,2})?\]" + @"(?:(\d{2})(\d{2}))|[0]";

            if (Regex.IsMatch(contextDatePlaceholder, pattern))
            {
                MatchEvaluator evaluator = m =>
                {
                    if (m.Groups[1].Success)//+ 或者-1
                    {
                        string deltaYearStr = m.Groups[1].Value.Replace("[yearPartSTART", "");
                        return (reportYear + int.Parse(deltaYearStr)).ToString() + m.Groups[3].Value + m.Groups[4].Value;
                    }
                    else
                    {
                        return reportYear.ToString() + m.Groups[3].Value + m.Groups[4].Value;
                    }
                };

                return Regex.Replace(contextDatePlaceholder, pattern, evaluator);//匹配替换
            }
            else
            {
                // A string with no token comes back unchanged.
                return contextDatePlaceholder;
            }
        }
    }
}
