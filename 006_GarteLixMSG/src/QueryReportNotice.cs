/*
 * The request pairs a symbol code with a long LastID, and the reply returns a LastID with a list
 * of message strings.
 */
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class QueryReportNoticeREQ
    {
        public string SymbolCode { get; set; }
        public long LastID{get;set;}
    }

    public class QueryReportNoticeANS
    {
        public long LastID { get; set; }
        public List<string> MesList { get; set; }
    }
}
