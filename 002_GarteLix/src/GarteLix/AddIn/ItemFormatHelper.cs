/*
 * Converts XBRL fact values between the text shown in the Word client and the text stored in the
 * instance, choosing the rules by testing whether the schema element's type name contains a known
 * item type (monetary, float, double, integer, decimal, perShare, pure, date, boolean).
 * GetDecimalsAndFormat settles the decimals, format and unit for a concept, and its results are
 * what callers feed as the decimals, format and unit arguments of the display and store
 * conversions. The display path parses the stored number, rounds it and adds group separators. The
 * store path strips low control characters, parses the typed text, applies the 万元 scale and writes
 * a plain number or a yyyy-MM-dd date. Every numeric path goes through ParseDecimal and the
 * decimal Round overload; the class holds no state, so calls can come in any order.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

using NetOffice.WordApi;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.XbrlMapping;
using XBRLKernel;

namespace GarteLix.Addin
{
    /// <summary>
    /// Has only static members and no fields, so it can be called from any code without setup.
    /// </summary>
    class ItemFormatHelper
    {
        /// <summary>
        /// 判断该科目取显示格式
        /// </summary>
        /// <param name="schemaEle"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static void GetDecimalsAndFormat(PRILATO.Common.XbrlMapping.Item itemMapping, Element schemaEle, CustomFormatSettings customSetting, out int? decimals, out ItemFormat? format, out ItemUnit? unit)
        {
            // All three outputs start as null so that each can be filled on its own by the first
            // source that has a value for it.
            decimals = null;
            format = null;
            unit = null;
            if (customSetting != null && customSetting.Settings != null)
            {
                // A custom setting is matched on the element's QName, and if several entries share
                // a concept only the first one counts.
                CustomFormatSettings.CustomFormatItem cfi = customSetting.Settings.FirstOrDefault(s => s.Concept == schemaEle.QName);
                if (cfi != null)
                {
                    decimals = cfi.Decimals;
                    format = cfi.Format;
                    unit = cfi.Unit;
                }
            }
            // Decimals fall back in three steps: custom setting, then the item mapping, then the
            // element's default; the result can still be null when none of these has a value.
            if (!decimals.HasValue)
            {
                if (itemMapping.Decimals.HasValue)
                {
                    decimals = itemMapping.Decimals;
                }
                else
                {
                    // This schema fallback applies only to decimals; format and unit have no
                    // schema default and fall back only to the mapping.
                    decimals = schemaEle.GetDefaultDecimals();
                }
            }
            // Format and unit are settled separately from decimals, so a custom entry that sets
            // Decimals but leaves Format null still takes its Format from the mapping.
            if (!format.HasValue)
            {
                format = itemMapping.Format;
            }
            if (!unit.HasValue)
            {
                unit = itemMapping.ItemUnit;
            }
        }
        /// <summary>
        /// taxonomy值 转化 客户端显示
        /// </summary>
        /// <param name="item"></param>
        /// <param name="xbrlTaxonomy"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static string FormatFactValueToDisplay(XBRLKernel.Item item, XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format, ItemUnit? itemUnit)
        {
            // The element is looked up by the fact's name, so item must be a Fact for the cast to
            // succeed.
            Element schemaEle = xbrlTaxonomy.GetElement(((Fact)item).Name);
            string value = item.Value;
            // The stored value is first formatted with group separators, and then re-parsed if it
            // has to be scaled.
            string finalVal = ItemFormatHelper.FormatToDisplay(item.Value, schemaEle, xbrlTaxonomy, decimals, format);
            // For 万元 the formatted text is parsed again and divided by ten thousand, and the
            // grouping and fixed decimals that FormatToDisplay produced are lost in the plain
            // ToString. Example: a monetary "15000.00" with decimals 2 and no format gives
            // "15,000", which parses to 15000, then becomes 1.5 and is shown as "1.5".
            if (itemUnit == ItemUnit.万元)
            {
                // ParseDecimal accepts the group separators that FormatToDisplay inserted; if the
                // text does not parse, the unscaled display string is returned.
                decimal? val = ParseDecimal(finalVal);
                if (val.HasValue)
                {
                    finalVal = (val.Value / 10000m).ToString();
                }
            }
            return finalVal;
        }

        /// <summary>
        /// 解析数字，
        /// 括号代表负数
        /// 千分符  100,000,000
        /// 百分号  100%
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        ///
        private static decimal? ParseDecimal(string str)
        {
            // Null or empty text gives null, and every caller treats that as "not a number".
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            decimal result;
            // Only the text before the first percent sign is parsed, and anything after it is
            // ignored. Example: "12.5%" becomes 12.5, which is returned as 0.125.
            if (str.Contains("%"))
            {
                str = str.Substring(0, str.IndexOf("%"));
                // NumberStyles.Any with a null provider uses the current culture and allows group
                // separators, a currency symbol, an exponent and parentheses, so "(1,000)" parses
                // as -1000.
                if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out result))
                {
                    return result / 100.0m;
                }
                else
                {
                    return null;
                }
            }
            else if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 客户端显示 转化 taxonomy中值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="schemaEle"></param>
        /// <param name="xbrlTaxonomy"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static string FormatToRestore(string value, XBRLKernel.Element schemaEle, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int? decimals)
        {
            // Text made only of ordinary spaces or full-width spaces (U+3000) counts as empty and
            // is stored as null.
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim(new char[] { ' ', '　' })))
            {
                return null;
            }
            // Numeric elements go through DBC_SBC_Converter.ToDBC before parsing, a step the Try
            // variant of this method does not take.
            if (schemaEle.IsNumeric())
            {
                value = DBC_SBC_Converter.ToDBC(value);
                // When decimals is null, the element's default decimals is used, and 0 when the
                // element has none.
                value = ItemFormatHelper.FormatFactValueToStore(value,
                    schemaEle, xbrlTaxonomy,
                    decimals.HasValue ? decimals.Value : (schemaEle.GetDefaultDecimals().HasValue ? schemaEle.GetDefaultDecimals().Value : 0));
            }
            else if (schemaEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                DateTime date;
                // DateTime.TryParse uses the current culture, and only the date part is kept;
                // unparsable dates give null rather than the raw text.
                if (DateTime.TryParse(value, out date))
                {
                    return date.ToString("yyyy-MM-dd");
                }
                else
                {
                    return null;
                }
            }
            // Values that are neither numeric nor dates are returned as typed, without
            // control-character replacement. A numeric value that fails to parse comes back as
            // null from FormatFactValueToStore.
            return value;
        }

        /// <summary>
        /// 根据科目类型格式化值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xbrlEle"></param>
        /// <param name="xbrlTaxonomy"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        private static string FormatFactValueToStore(string value, XBRLKernel.Element xbrlEle,
            XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int decimals)
        {
            // Control characters 0x00–0x09, 0x0B, 0x0C and 0x0E–0x1F become spaces; line feed
            // (0x0A) and carriage return (0x0D) are outside the pattern and stay in the text.
            value = ReplaceLowOrderASCIICharacters(value);

            // With a null element, or a type name that matches no branch, the cleaned text is
            // returned unchanged.
            if (xbrlEle != null)
            {
                // The type name is tested with a case-insensitive "contains", and monetary is
                // checked first, so any name that contains monetaryItemType takes this branch.
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //  货币类型
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        // Here rounding is done by the N format itself, not by Round, and the
                        // commas N inserts are then removed. Example: 1234.567 with decimals 2
                        // gives "1,234.57" and then "1234.57".
                        return d.Value.ToString(String.Format("N{0}", decimals)).Replace(",", "");
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("floatItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("doubleItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        // Round handles negative decimals by rounding to tens, hundreds and so on.
                        // Example: 1234.5 with decimals -2 rounds to 1200.
                        decimal value1 = Round(d.Value, decimals);

                        // A negative precision is not valid for F, so with negative decimals the
                        // already-rounded value is printed with no fraction digits, for example
                        // "1200".
                        if (decimals >= 0)
                            return value1.ToString(String.Format("F{0}", decimals));
                        return value1.ToString("F0");
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // perShare values follow the same rule as the plain numeric types above.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimals);

                        if (decimals >= 0)
                            return value1.ToString(String.Format("F{0}", decimals));
                        return value1.ToString("F0");
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // pure values are rounded and printed like the other numeric types, and
                    // unparsable text gives null.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        if (d.HasValue)
                        {
                            decimal value1 = Round(d.Value, decimals);
                            if (decimals >= 0)
                                return value1.ToString(String.Format("F{0}", decimals));
                            return value1.ToString("F0");
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DateTime dt;
                    // A date type is normally caught before this method is reached, but this
                    // branch still lets a direct call store yyyy-MM-dd.
                    if (DateTime.TryParse(value, out dt))
                    {
                        return dt.ToString("yyyy-MM-dd");
                    }
                    return null;
                }
            }
            // Reached for a null element and for type names that match no branch.
            return value;
        }

        /// <summary>
        /// Try form of FormatToRestore: it returns whether the typed text is acceptable, gives the
        /// store text through formattedValue, also takes a 万元 unit, and takes an optional content
        /// control that is used only for booleans.
        /// </summary>
        public static bool TryFormatToRestore(string value, XBRLKernel.Element schemaEle, XBRLKernel.XbrlTaxonomy xbrlTaxonomy,
            int? decimals, ItemUnit? itemUnit, out string formattedValue, ContentControl contentControl = null)
        {
            bool result = true;
            // Blank input counts as success with a null value, so an empty control can be saved as
            // "no value" and is not reported as an error.
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim(new char[] { ' ', '　' })))
            {
                formattedValue = null;
                result = true;
            }
            else
            {
                //decimals参数等于空，若是数值型则取默认小数位(无默认则为零位)，否则小数位为0
                if (!decimals.HasValue)
                {
                    // Decimals resolve the same way as in FormatToRestore for numeric elements;
                    // non-numeric elements get 0, which only the numeric branches read.
                    if (schemaEle.IsNumeric())
                    {
                        decimals = schemaEle.GetDefaultDecimals().HasValue ? schemaEle.GetDefaultDecimals().Value : 0;
                    }
                    else
                    {
                        decimals = 0;
                    }
                }

                // Unlike FormatToRestore, this path does not apply ToDBC, and for dates it goes
                // through the branch in TryFormatFactValueToStore.
                result = ItemFormatHelper.TryFormatFactValueToStore(value,
                    schemaEle, xbrlTaxonomy,
                    decimals.Value, itemUnit, out formattedValue, contentControl);
            }
            return result;
        }

        /// <summary>
        /// 根据科目类型格式化值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xbrlEle"></param>
        /// <param name="xbrlTaxonomy"></param>
        /// <param name="itemUnit"></param>
        /// <param name="decimals"></param>
        /// <param name="formattedValue"></param>
        /// <returns></returns>
        private static bool TryFormatFactValueToStore(string value, XBRLKernel.Element xbrlEle,
            XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int decimals, ItemUnit? itemUnit, out string formattedValue, ContentControl contentControl = null)
        {
            bool result = true;
            string pattern3 = @"/^([1-9][0-9]*(\.[0-9]+)?|0\.[0-9]+)$/";
            // Every branch below, including the pass-through ones, sees the text after control
            // characters have been replaced with spaces.
            value = ReplaceLowOrderASCIICharacters(value);

            if (xbrlEle != null)
            {
                // Branch order matches FormatFactValueToStore, so a given type name selects the
                // same rule on both store paths.
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //  货币类型
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        // A 万元 amount is multiplied by ten thousand before formatting. Example:
                        // "1.5" with decimals 2 becomes 15000, then "15,000.00", then "15000.00".
                        decimal amount = itemUnit == ItemUnit.万元 ? d.Value * 10000 : d.Value;
                        formattedValue = amount.ToString(String.Format("N{0}", decimals)).Replace(",", "");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("floatItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("doubleItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // For float, double, integer and decimal types the 万元 scale is applied before
                    // rounding, so the decimals refer to the stored unit and not the typed one.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1;
                        if (itemUnit == ItemUnit.万元)
                        {
                            value1 = Round(d.Value * 10000, decimals);
                        }
                        else
                        {
                            value1 = Round(d.Value, decimals);
                        }

                        // Negative decimals have already been applied by Round, so F0 only drops
                        // the fraction digits.
                        if (decimals >= 0)
                            formattedValue = value1.ToString(String.Format("F{0}", decimals));
                        else
                            formattedValue = value1.ToString("F0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // perShare values ignore itemUnit and are never scaled.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimals);

                        if (decimals >= 0)
                            formattedValue = value1.ToString(String.Format("F{0}", decimals));
                        else
                            formattedValue = value1.ToString("F0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // pure values also ignore itemUnit.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimals);
                        if (decimals >= 0)
                            formattedValue = value1.ToString(String.Format("F{0}", decimals));
                        else
                            formattedValue = value1.ToString("F0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DateTime dt;
                    // A failed date parse is reported as failure, where FormatToRestore gives
                    // null.
                    if (DateTime.TryParse(value, out dt))
                    {
                        formattedValue = dt.ToString("yyyy-MM-dd");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name == "booleanItemType")
                {
                    //  布尔型
                    if (String.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "true")
                    {
                        // Any casing of "true" is stored as lowercase "true".
                        formattedValue = "true";
                        result = true;
                    }
                    else if (String.Equals(value, "false", StringComparison.OrdinalIgnoreCase) || value == "false")
                    {
                        // A typed "false" is accepted only with a content control to inspect;
                        // without one it is reported as failure.
                        if (contentControl != null)
                        {
                            // The NetOffice Range wraps a COM object and is disposed when the
                            // using block ends.
                            using (NetOffice.WordApi.Range r = contentControl.Range)
                            {
                                //获取段落开始位置
                                int start = r.Start;
                                //获取段落结束位置
                                int end = r.Paragraphs[1].Range.End;
                                // The range is widened from the control's start to the end of the
                                // first paragraph it touches, so the regex sees the text that
                                // follows the control.
                                r.SetRange(start, end);
                                Match mc = Regex.Match(r.Text, pattern3);
                                if (mc.Success)
                                {
                                    // Group 3 of the match decides the result: "true" there stores
                                    // "false", and any other text there stores null, which still
                                    // counts as success.
                                    string needStr = mc.Groups[3].Value;
                                    if (String.Equals(needStr, "true", StringComparison.OrdinalIgnoreCase) || needStr == "true")
                                    {
                                        formattedValue = "false";
                                        result = true;
                                    }
                                    else
                                    {
                                        formattedValue = null;
                                        result = true;
                                    }
                                }
                                else
                                {
                                    // If the paragraph text does not match the pattern, the value
                                    // is rejected.
                                    formattedValue = null;
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            formattedValue = null;
                            result = false;
                        }
                    }
                    else
                    {
                        // Text that is neither true nor false in any casing is rejected for a
                        // boolean element.
                        formattedValue = null;
                        result = false;
                    }
                }
                else
                {
                    // Types not listed above, such as strings, are stored as the cleaned text and
                    // always succeed.
                    formattedValue = value;
                    result = true;
                }
            }
            else
            {
                // With no element there is nothing to check against, so the cleaned text passes as
                // valid.
                formattedValue = value;
                result = true;
            }
            return result;
        }


        /// <summary>
        /// 替换文本中的低位ascii字符
        /// </summary>
        /// <param name="tmp"></param>
        /// <returns></returns>
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            //在XBRL实例文档中，要求忽略回车/换行符，格式化字符(如换页，空格)，制 表符，所有其他低位ASCII码的字符将重新编码，因为这些基本上是不可见的。
            return System.Text.RegularExpressions.Regex.Replace(tmp, @"[\x00-\x09\x0b\x0c\x0e-\x1f]", " ");//去除回车/换行符，格式化字符(如换页，空格)，制  表符
        }

        #region 格式化，目前只处理数字

        /// <summary>
        /// 根据科目类型格式化值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xbrlEle"></param>
        /// <returns></returns>
        public static string FormatToDisplay(string value, XBRLKernel.Element xbrlEle, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format)
        {
            // With a null element, or a type that matches no branch, the input is returned as is,
            // and text that does not parse is also returned unchanged.
            if (xbrlEle != null)
            {
                // Decimals resolve to the value given, then the element default, then 0, the same
                // rule the store paths use.
                int decimalsValue = decimals.HasValue ? decimals.Value : (xbrlEle.GetDefaultDecimals().HasValue ? xbrlEle.GetDefaultDecimals().Value : 0);
                // Branches are tested in this order: monetary, float, perShare, pure, integer or
                // decimal, then double; the first type name that matches wins.
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //  货币类型
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        // The value is rounded to the full decimals first, and the places shown
                        // can then be fewer.
                        decimal value1 = Round(d.Value, decimalsValue);
                        // When no format is given, or the format is 百分比, the shown places are
                        // decimals minus 2. Example: 1234567.891 with decimals 2 rounds to
                        // 1234567.89 and is shown with N0 as "1,234,568".
                        if (!format.HasValue || format == ItemFormat.百分比)
                        {
                            // If decimals minus 2 is negative, it falls back to N0 so that no
                            // negative precision reaches the format string.
                            if (decimalsValue - 2 >= 0)
                                return value1.ToString(String.Format("N{0}", decimalsValue - 2));
                            return value1.ToString("N0");
                        }
                        // Any other format shows all the decimals, or none when decimals is zero
                        // or negative.
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        // Unparsable text is shown unchanged, so the user still sees what was
                        // stored.
                        return value;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("floatItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // float, perShare, integer, decimal and double all use the same rule: round,
                    // then N with the decimals when they are positive, otherwise N0.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (xbrlEle.TypeName.Name.LastIndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // LastIndexOf is used here, but it only tests whether the name contains the
                    // text, so it matches the same names as IndexOf would.
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        // Element names ending in "ratio" or "Ratio" are checked case-sensitively,
                        // and for these the rounded value is printed without group separators or a
                        // fixed number of places.
                        if (xbrlEle.Name.EndsWith("ratio") || xbrlEle.Name.EndsWith("Ratio"))
                        {
                            return value1.ToString();
                        }
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("doubleItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            return value1.ToString(String.Format("N{0}", decimalsValue));
                        return value1.ToString("N0");
                    }
                    else
                    {
                        return value;
                    }
                }
            }
            // Reached for a null element and for non-numeric types such as dates, strings and
            // booleans.
            return value;
        }

        /// <summary>
        /// 判断值能否与保存格式是否对应并格式化
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xbrlEle"></param>
        /// <param name="xbrlTaxonomy"></param>
        /// <param name="decimals"></param>
        /// <param name="format"></param>
        /// <param name="formattedValue"></param>
        /// <returns></returns>
        public static bool TryFormatToDisplay(string value, XBRLKernel.Element xbrlEle, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format, out string formattedValue)
        {
            // Non-numeric types and a null element leave this as true; only a numeric value that
            // fails to parse sets it to false.
            bool result = true;
            if (xbrlEle != null)
            {
                // The decimals fallback and the branch order match FormatToDisplay, so for a value
                // that parses both methods give the same text.
                int decimalsValue = decimals.HasValue ? decimals.Value : (xbrlEle.GetDefaultDecimals().HasValue ? xbrlEle.GetDefaultDecimals().Value : 0);
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //  货币类型
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        // Same 百分比 and no-format rule as FormatToDisplay: the places shown are
                        // decimals minus 2, with a floor of zero.
                        if (!format.HasValue || format == ItemFormat.百分比)
                        {
                            if (decimalsValue - 2 >= 0)
                                formattedValue = value1.ToString(String.Format("N{0}", decimalsValue - 2));
                            else
                                formattedValue = value1.ToString("N0");
                        }
                        else
                        {
                            if (decimalsValue > 0)
                                formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                            else
                                formattedValue = value1.ToString("N0");
                        }
                        result = true;
                    }
                    else
                    {
                        // On failure the caller still gets the original text in formattedValue, so
                        // it can be shown even though it is reported as not numeric.
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("floatItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                        else
                            formattedValue = value1.ToString("N0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                        else
                            formattedValue = value1.ToString("N0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.LastIndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (xbrlEle.Name.EndsWith("ratio") || xbrlEle.Name.EndsWith("Ratio"))
                        {
                            // Ratio elements are printed with plain ToString, as in
                            // FormatToDisplay.
                            formattedValue = value1.ToString();
                        }
                        else if (decimalsValue > 0)
                            formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                        else
                            formattedValue = value1.ToString("N0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                        else
                            formattedValue = value1.ToString("N0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("doubleItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? d = ParseDecimal(value);
                    if (d.HasValue)
                    {
                        decimal value1 = Round(d.Value, decimalsValue);
                        if (decimalsValue > 0)
                            formattedValue = value1.ToString(String.Format("N{0}", decimalsValue));
                        else
                            formattedValue = value1.ToString("N0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else
                {
                    // Types with no display rule are passed through, and result stays true.
                    formattedValue = value;
                }
            }
            else
            {
                // With a null element the value passes through, and this also counts as success.
                formattedValue = value;
            }
            return result;
        }

        /// <summary>
        /// 按指定小数位四舍五入
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static double Round(double value, int decimals)
        {
            // Rounding uses Math.Round's default midpoint rule, which rounds halves to the even
            // neighbour.
            try
            {
                if (decimals >= 0)
                    return Math.Round(value, decimals);
                else
                {
                    // For negative decimals the value is divided by ten to the power of the
                    // absolute value, rounded to an integer and scaled back. Example: decimals -3
                    // turns 123456 into 123.456, then 123, then 123000.
                    double pow = Math.Pow(10, 0 - decimals);
                    return Math.Round(Math.Round(value / pow) * pow);
                }
            }
            catch (Exception)
            {
                // If any step throws, the value is returned unrounded.
                return value;
            }
        }

        /// <summary>
        /// 按指定小数位四舍五入
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static decimal Round(decimal value, int decimals)
        {
            // Decimal overload used by every numeric branch above; it follows the same rules as
            // the double version.
            try
            {
                // Math.Round on a decimal allows at most 28 places, and a larger decimals throws,
                // which the catch turns into the unrounded value.
                if (decimals >= 0)
                    return Math.Round(value, decimals);
                else
                {
                    // The power is computed as a double and cast to decimal. Example: decimals -4
                    // gives 10000, so 123456.7 becomes 12.34567, then 12, then 120000.
                    decimal pow = (decimal)Math.Pow(10, 0 - decimals);
                    // The outer Math.Round has no effect on the integer multiple, since the result
                    // is already whole.
                    return Math.Round(Math.Round(value / pow) * pow);
                }
            }
            catch (Exception)
            {
                // Overflow from a very negative decimals, or from the scaled product, ends here,
                // and the value is returned as passed in.
                return value;
            }
        }
        #endregion 格式化，目前只处理数字
    }
}
