using System;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    //    -	AD.cs
    //标准定义（文本形式）
    //<AD>
    // <Id>ID</Id >
    // <StartDate>StartDate</StartDate >
    // <EndDate>EndDate</EndDate >
    // <TargetUrl>EndDate</TargetUrl >
    // <ContentUrl>EndDate</ContentUrl >
    // <ContentMd5>EndDate</ContentMd5 >
    // <ContentType>EndDate</ContentType >
    // <Content>EndDate</Content >
    //</ AD > 
    public enum ADConentType {
        [Display(Description="图片")]
        Image,
        [Display(Description="网页")]
        Html
    }
    /// <summary>
    /// Advertisement definition; the text form above lists its fields.
    /// </summary>
    public class AD
    {
        public int Id { get; set; }//ID
        /// <summary>
        /// Start and end dates are in the format yyyy-MM-dd HH:mm:ss and bound the time the
        /// advertisement is valid.
        /// </summary>
        public DateTime StartDate { get; set; }//开始日期 yyyy-MM-dd HH:mm:ss
        public DateTime EndDate { get; set; }//结束日期 yyyy-MM-dd HH:mm:ss
        public string TargetUrl { get; set; }//点击广告后的目标链接
        public byte[] Content { get; set; }//图片内容
        /// <summary>
        /// Clients compare this MD5 with their cached copy to decide whether to refresh.
        /// </summary>
        public String ContentMD5 { get; set; }//图片的MD5
        public ADConentType ContentType { get; set; }//图片为Image，网页为Html
        /// <summary>
        /// Height and Width are only meaningful when ContentType is Image; otherwise they may be
        /// null.
        /// </summary>
        public Int32? Height { get; set; }//图片的高,ContentType为Image时有意义
        public Int32? Width { get; set; }//图片的宽,ContentType为Image时有意义
    }
}
