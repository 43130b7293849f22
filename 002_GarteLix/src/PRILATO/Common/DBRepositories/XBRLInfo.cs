using System;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// The report a recent file belongs to, stored with its file history entry.
    /// </summary>
    public class XBRLInfo
    {
        public string ReportCode { get; set; }
        /// <summary>
        /// 公告日期
        /// </summary>
        public DateTime ReportDate { get; set; }
        /// <summary>
        /// 公告编号
        /// </summary>
        public string SN { get; set; }
        public int ReportYear { get; set; }
        public string WordTemplateName { get; set; }
        /// <summary>
        /// 证券代码
        /// </summary>
        public string SymbolCode { get; set; }
        /// <summary>
        /// 证券简称
        /// </summary>
        public string SymbolName { get; set; }
    }
}
