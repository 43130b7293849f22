/*
 * Returns a user's services as a list of PurchasedService entries, each a service Guid, a name and
 * a nullable expiry date. The admin request uses the same entry type.
 */
using System;
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class GetUsersServices2REQ
    {
        public string UserName { get; set; }
    }
    public  class PurchasedService {
        public Guid ServiceId { get; set; }
        public String ServiceName { get; set; }
        public DateTime? ExpireDate { get; set; }
    }
    public class GetUsersServices2ANS
    {
        public String UserName { get; set; }
        public List<PurchasedService> Services { get; set; }
    }
}
