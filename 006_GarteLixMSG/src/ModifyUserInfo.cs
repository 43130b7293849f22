/*
 * Sends a whole UserInfo record to modify a user; the reply is empty.
 */
namespace GarteLix.MSG
{
    //请求参数
    public class ModifyUserInfoREQ
    {
        public UserInfo UserInfo { get; set; }
    }
    //响应参数
    public class ModifyUserInfoANS
    {
    }
}
