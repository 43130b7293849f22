using System;

namespace GarteLix.Addin
{
   ///  <summary>
   ///  XBRL报送文件信息。
   ///  </summary>
   internal class XbrlReportInfo
    {
        ///证券代码。
        public string SymbolCode { get; set; }
        ///报表代码。
        public string ReportCode { get; set; }
        ///报表日期。
        public DateTime ReportDate { get; set; }
        ///版本号。
        public string Version { get; set; }
    }
}
