using System;

namespace GarteLix.MSG
{
    //- LogInREQ.cs
    //- LogInANS.cs
    //服务端接口，用来登陆及获取个人信息
    //请求参数
    public class LogInREQ
    {
        /// <summary>
        /// On bad credentials UserInfo carries no user details and an error message is returned
        /// instead.
        /// </summary>
        public string UserName { get; set; }//用户ID
        public string Password { get; set; }//登陆密码
    }
    //响应参数
    public class LogInANS
    {
        public UserInfo UserInfo { get; set; } //返回用户登陆后详细信息，如果用户名密码不正确，返回错误消息
        /// <summary>
        /// Token identifies the session created by this sign-in.
        /// </summary>
        public Guid Token { get; set; } //会话的GUID，是一个会话的唯一标识
    }
}
