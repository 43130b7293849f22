/*
 * Defines the user record that the login reply returns and the modify request sends, plus the
 * enums for user type and membership level. An extension turns a VipType into a display name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    //接口调用的方法名称及参数约定
    //使用VisualStudio  解决方案为  GarteLix
    public enum UserType {
        /// <summary>
        /// BoardSecretary is 0, so an unset UserType reads as BoardSecretary.
        /// </summary>
        BoardSecretary,
        Supervisor,
        Other
    }
    //用户身份
    [Flags]
    public enum VipType {
        /// <summary>
        /// Under [Flags] the values are powers of two and can be OR-ed; 0 is not a named member.
        /// </summary>
        [Display(Description = "基础版")]
        Free=0x1,
        [Display(Description = "创新版")]
        Vip1=0x2,
        [Display(Description = "VIP版")]
        Vip2=0x4
    }
    public static class VipTypeExt {
        /// <summary>
        /// The switch matches only exact values and ignores the Display attributes. Free gives 免费
        /// and Vip1 gives 创新版. Everything else falls to default and gives VIP版, including Vip2 and
        /// a combined value such as Free|Vip1 (3).
        /// </summary>
        public static string GetName(this VipType vipType) {
            switch (vipType) {
                case VipType.Free:
                    return "免费";
                case VipType.Vip1:
                    return "创新版";
                default:
                    return "VIP版";
            }
        }
    }
    public class UserInfo
    {
        public int ID { get; set; }
        public String UserName { get; set; }
        public String Email { get; set; }//电子邮箱
        public String PhoneNumber { get; set; }
        public String ContactPerson { get; set; }
        public String StockCode { get; set; }
        public String StockShortName { get; set; }
        public int? BrokerID { get; set; }
        public UserType UserType { get; set; }
        public DateTime? RegisterTime { get; set; }
        public VipType VipType { get; set; }//会员种类，标准，
        public DateTime? ExpireDate { get; set; }//会员到期日
        public DateTime? NoticeExpireDate { get; set; }//公告分析到期日
    }
}
