/*
 * Constant strings, grouped in nested classes, that ContextHelper matches against report type
 * codes, date markers inside context IDs and period letters in old-version template placeholders.
 */
using System.IO;

namespace IxlaLix.ReportSystem.Common
{
    class GlobalConsts
    {
        public class Path
        {
        }

        /// <summary>
        /// xbrl相关常量
        /// </summary>
        public class XBRL
        {
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public class MsgNum
        {
        }

        /// <summary>
        /// 报告类型代码
        /// </summary>
        public class ReportCode
        {
            /// <summary>
            /// ContextHelper converts context IDs only for these two codes. In the old-template
            /// path the first gives a 12-month period and the second a 6-month one.
            /// </summary>
            public const string biyearly = "NDBG";
            public const string biSemiannual = "BNDBG";
        }

        /// <summary>
        /// Context编号中的日期标记
        /// </summary>
        public class Dates
        {
            public const string PERIOD_START = "[PERIOD_START]";
            public const string INSTANT = "[INSTANT]";
            /// <summary>
            /// Holds the same text as yearPartContextSTART; both names are used.
            /// </summary>
            public const string YearPartStrToken = "[yearPartSTART]";
            public const string yearPartContextSTART = "[yearPartSTART]";
            public const string yearPartContextEND = "[yearPartEND]";
        }

        /// <summary>
        /// 旧版模板Context占位符中的期间标记
        /// </summary>
        public class Token
        {
            public const string START = "S";
            public const string ENDSINGLE = "I";
            public const string END = "E";
            public const string ENDMULTIPLE = "M";
        }
    }
}
