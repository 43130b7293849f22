/*
 * Defines the Invoice record, which the detail and list replies share, and its status enum. An
 * invoice carries the buyer's tax and contact fields, the applying user, the amount, its mailing
 * details and the related orders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GarteLix.MSG
{
    /// <summary>
    /// None is 0, so an Invoice with no status set starts as None; Invoiced is 1 and Mailed is 2.
    /// </summary>
    public enum InvoiceStatus {
        [Display(Description="未开具")]
        None,
        [Display(Description="已开具")]
        Invoiced,
        [Display(Description="已寄出")]
        Mailed
    }
    public class Invoice
    {
        public int Id { get; set; }
        public InvoiceType Type { get; set; }
        public String Title { get; set; }
        public String TaxNumber { get; set; }
        public String TaxAddTel { get; set; }//公司地址及电话
        public String Address { get; set; }
        public String Bank { get; set; }//公司开户行及帐户
        public String Receiver { get; set; }//收票人
        public String Tel { get; set; }//联系方式
        
        public int UserId { get; set; }
        public String UserName { get; set; }
        public decimal Amount { get; set; }
        public DateTime ApplyTime { get; set; }
        public InvoiceStatus Status { get; set; }
        public MailInfo MailInfo { get; set; }
        public List<Order> RelatedOrders { get; set; }
    }
}
