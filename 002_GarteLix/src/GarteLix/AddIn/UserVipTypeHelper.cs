/*
 * Decides whether the first stored user record has an active paid plan; a missing record, a Free
 * type or no expiry date means the user is not VIP.
 */
using PRILATO.Common;
using PRILATO.Common.DBRepositories;
using GarteLix.MSG;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    public class UserVipTypeHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCurrentUserVip()
        {
            UserInfoRepository repo = new UserInfoRepository();
            var userInfo = repo.GetAllUserInfos().FirstOrDefault();

            if (userInfo == null)
            {
                return false;
            }

            if (userInfo.VipType != VipType.Free &&
                   userInfo.ExpireDate.HasValue)
            {
                // The expiry day itself still counts, since only the date part of the current time
                // is compared.
                return userInfo.ExpireDate.Value >= DateTime.Now.Date;
            }

            return false;
        }
    }
}
