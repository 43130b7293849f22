/*
 * Looks up one user's membership by name and returns the VIP level and two nullable expiry dates.
 * Here the notice date is named ReportNoticeExpireDate.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    public class GetUsersServicesREQ
    {
        public string UserName { get; set; }
    }
    public class UserServiceInfo {
        public string UserName { get; set; }
        public VipType VipType { get; set; }
        public DateTime? ExpireDate { get; set; }
        public DateTime? ReportNoticeExpireDate { get; set; }
    }
    public class GetUsersServicesANS
    {
        public UserServiceInfo UsersService { get; set; }
    }
}
