/*
 * Paged broker listing: the request holds a PageInfo, and the reply holds BrokerInfo entries with
 * a short name, code, full name and a string Id.
 */
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class BrokerInfo {
        public string ShortName { get; set; }
        public string Code { get; set; }
        public string FullName { get; set; }
        public string Id { get; set; }
    }
    public class GetAllBrokersREQ
    {
        public PageInfo PageInfo { get; set; }
    }

    public class GetAllBrokersANS
    {
        public List<BrokerInfo> Brokers { get; set; }
    }
}
