using System.Collections.Generic;

namespace GarteLix.MSG
{
    //1.	服务端接口，接口查询
    //协议：
    //方法名： QueryAD
    //服务端接口提供广告的查询，包含：
    //- QueryADREQ.cs
    //- QueryADANS.cs

    //-	QueryADREQ里包含
    //o	OnlyOnline：true，则只查询当前有效期内的广告
    //-	QueryADANS里包含
    //o	List<AD> ADs：查询结果
    //服务端对当前时间在广告定义有效期之间的广告数据进行查询，最多只返回最新（定义ID最大）的5个广告数据
    public class QueryADREQ
    {
        /// <summary>
        /// When true, only advertisements valid at the current time are returned, at most the five
        /// with the highest Id.
        /// </summary>
        public bool OnlyOnline { get; set; }
    }

    public class QueryADANS
    {
        public List<AD> ADs { get; set; }
    }
}
