/*
 * Defines an Order record and the paged request and reply for one user's orders. TotalCount sits
 * beside the current page of Records.
 */
using System;
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class Order
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string StockShortName { get; set; }
        public string OrderID { get; set; }
        /// <summary>
        /// OrderTime and PayTime are nullable, so an order may carry neither time.
        /// </summary>
        public DateTime? OrderTime { get; set; }
        public DateTime? PayTime { get; set; }
        public string Product { get; set; }
        /// <summary>
        /// Reuses PayWay from the order request, where 0 means Other.
        /// </summary>
        public PayWay PayWay { get; set; }
        public Boolean IsPayed { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// The order keeps Amount and PayedAmount as separate decimals alongside the IsPayed flag.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal PayedAmount { get; set; }
        public string ShortOrderID { get; set; }
        public bool InvoiceApplied { get; set; }
    }

    public class GetMyOrdersREQ
    {
        public int UserId { get; set; }
        public PageInfo Page { get; set; }
    }

    public class GetMyOrdersANS
    {
        public List<Order> Records { get; set; }
        public int TotalCount { get; set; }
    }
}
