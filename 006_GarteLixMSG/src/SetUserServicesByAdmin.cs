/*
 * Sets a user's PurchasedService list by user id, with an admin password in the request; the reply
 * is empty.
 */
using System;
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class SetUserServicesByAdminREQ
    {
        public int UserId { get; set; }
        public String AdminPassword { get; set; }
        public List<PurchasedService> Services { get; set; }
    }

    public class SetUserServicesByAdminANS { }
}
