namespace GarteLix.MSG
{
    //-	AddOrModifyADREQ.cs
    //-	AddOrModifyADANS.cs
    //服务端接口，增加广告定义
    //协议：
    //方法名： AddOrModifyAD
    public class AddOrModifyADREQ
    {
        public AD Ad { get; set; }
        /// <summary>
        /// When IsNew is false, Ad.Id picks the advertisement to overwrite; the answer returns the
        /// Id.
        /// </summary>
        public bool IsNew { get; set; }//如果为true，表示新广告；否则，修改原有广告，此时Id有效
    }

    public class AddOrModifyADANS
    {
        public int Id { get; set; }
    }
}
