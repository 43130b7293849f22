using GarteLix.MSG;
using System;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// A user stored on this computer when signing in.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public VipType VipType { get; set; }
        /// <summary>
        /// 会员到期日; null when the membership has none.
        /// </summary>
        public DateTime? ExpireDate { get; set; }
        public DateTime? LastLoginTime { get; set; }
    }
}
