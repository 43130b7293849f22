/*
 * Registers a user from a UserInfo record, a password and a PIN code; the reply has no fields.
 */
namespace GarteLix.MSG
{
    public class UserRegisterREQ
    {
        public string PINCode { get; set; }
        public UserInfo User { get; set; }
        public string Password { get; set;}
    }

    //请求响应值
    public class UserRegisterANS
    {
    }
}
