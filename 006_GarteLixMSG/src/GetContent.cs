namespace GarteLix.MSG
{
    //1.	服务端接口，增加接口
    //协议：
    //方法名： GetContent
    //服务端接口提供广告的文本信息查询，包含：
    //- GetContentREQ.cs
    //- GetContentANS.cs

    //-	GetContentREQ里包含
    //o	MD5：客户端保存的原有MD5值，如果传空值，认为是第一次获取
    //-	GetContentANS里包含
    //o	Content：文本内容
    //服务端比对后，如果一致，返回NULL；否则，返回内容
    //客户端比对内容是否一致，如果不一致，更新内容，并重新缓存
    public class GetContentREQ
    {
        /// <summary>
        /// An empty MD5 means first fetch; a matching MD5 yields a null Content, so null means
        /// "keep cache".
        /// </summary>
        public string MD5 { get; set; }
    }

    public class GetContentANS
    {
        public byte[] Content { get; set; }
    }
}
