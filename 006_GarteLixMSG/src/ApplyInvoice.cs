/*
 * Request and reply shapes for applying for an invoice. The request carries the buyer's tax
 * details, delivery contact and the ids of the orders to bill. The reply returns the new invoice's
 * id as a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    /// <summary>
    /// Common is 0 and Special is 1 by implicit numbering, so an unset Type means Common.
    /// </summary>
    public enum InvoiceType {
        [Display(Description="增值税普通发票")]
        Common,
        [Display(Description = "增值税专用发票")]
        Special
    }
    public class ApplyInvoiceREQ
    {
        public int UserId { get; set; }
        public String Title { get; set; }
        public String TaxNumber { get; set; }
        public String TaxAddTel { get; set; }//公司地址及电话
        public String BankNumber { get; set; }//公司开户行及帐户
        public String Address { get; set; }
        public String Mark { get; set; }
        public String Receiver { get; set; }//收票人
        public String Tel { get; set; }//联系方式
        public InvoiceType Type { get; set; }
        public List<String> OrderIds { get; set; }
    }

    public class ApplyInvoiceANS
    {
        public String InvoiceId { get; set; }
    }
}
