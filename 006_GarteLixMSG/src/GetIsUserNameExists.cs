/*
 * Asks whether a user name is already taken; the reply holds a single Exists flag.
 */
namespace GarteLix.MSG
{
    //TFS 14610 服务端提供验证用户注册接口 方法名GetIsUserNameExists
    public class GetIsUserNameExistsREQ
    {
        public string UserName { get; set; }
    }

    public class GetIsUserNameExistsANS
    {
        public bool Exists { get; set; }
    }
}
