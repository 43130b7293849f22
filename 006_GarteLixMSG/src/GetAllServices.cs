/*
 * Lists services with an empty request. Each UserService entry pairs a Guid and a name with a flag
 * for whether the service has an expiry date.
 */
using System;
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class GetAllServicesREQ
    {
    }
    public class UserService
    {
        public Guid ServiceId { get; set; }
        public string ServiceName { get; set; }
        public bool HasExpireDate { get; set; }
    }
    public class GetAllServicesANS
    {
        public List<UserService> Services { get; set; }
    }
}
