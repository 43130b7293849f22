/*
 * Holds the Product type and the paged request and reply for one user's invoices. TotalCount lets
 * a caller work out pages beyond the current Records list.
 */
using System;
using System.Collections.Generic;

namespace GarteLix.MSG
{
    /// <summary>
    /// Members start at 1, so default(ProductCategory) is 0 and matches no named category.
    /// </summary>
    public enum ProductCategory
    {
        Account=1,
        ReportNotice=2,
        MarketValueExpress=3,
        Training=4
    }
    public class Product
    {
        public Guid Id { get; set; }//产品Id
        public string Name { get; set; }//产品名称
        public decimal Price { get; set; }//产品价格
        public string DisplayName { get; set; }//显示名称
        public bool Available { get; set; }//是否可用
        public ProductCategory Category { get; set; }//品目
    }

    public class GetMyInvoicesREQ
    {
        public int UserId { get; set; }
        public PageInfo Page { get; set; }
    }

    public class GetMyInvoicesANS
    {
        public List<Invoice> Records { get; set; }
        public int TotalCount { get; set; }
    }
}
