/*
 * Request and reply for creating an order. A user name, a product Guid and a payment way go in.
 * The order's Guid, a short order id and a WxPayUrl come back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    /// <summary>
    /// Other is pinned to 0, so AliPay, WXPay and Remit take 1, 2 and 3, and an unset PayWay reads
    /// as Other.
    /// </summary>
    public enum PayWay { 
        [Display(Description="其它")]
        Other=0,
        [Display(Description = "支付宝")]
        AliPay,
        [Display(Description = "微信")]
        WXPay,
        [Display(Description = "汇款")]
        Remit
    }
    public class GenerateNewOrderREQ
    {
        public string UserName { get; set; }
        public Guid ProductId { get; set; }
        public PayWay PayWay { get; set; }
    }

    public class GenerateNewOrderANS
    {
        public Guid OrderId { get; set; }
        public string ShortOrderId { get; set; }
        public string WxPayUrl { get; set; }
    }
}
