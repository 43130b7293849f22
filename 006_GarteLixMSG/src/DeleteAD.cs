namespace GarteLix.MSG
{
    //-	DeleteADREQ.cs
    //-	DeleteADANS.cs
    //满足如下需求：
    //1.	服务端接口，删除广告定义
    //协议：
    //方法名： DeleteAD
    public class DeleteADREQ
    {
        /// <summary>
        /// Id of the advertisement definition to delete.
        /// </summary>
        public int Id { get; set; }
    }

    public class DeleteADANS
    {
    }
}
