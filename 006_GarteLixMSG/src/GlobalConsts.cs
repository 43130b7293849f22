/*
 * Holds fixed Guid identifiers for products and services as static readonly fields, so every
 * caller compares against the same values.
 */
using System;

namespace GarteLix.MSG
{
    public class GlobalConsts
    {
        /// <summary>
        /// PRODUCTID_ fields have the same type as Product.Id and GenerateNewOrderREQ.ProductId.
        /// </summary>
        public static readonly Guid PRODUCTID_创新版 = new Guid("C7D27CEE-C4E8-405D-A6D2-A5D7449E933E");
        public static readonly Guid PRODUCTID_VIP = new Guid("6EA7FC8E-B282-48E6-B5B2-FB586670BD8D");
        public static readonly Guid PRODUCTID_NOTICE1MONTH = new Guid("75EC856E-D592-44F9-8B7B-E5B7A3B37B33");
        public static readonly Guid PRODUCTID_NOTICE1YEAR = new Guid("963D7226-77F2-42ED-B073-CBF9A5062F93");
        public static readonly Guid PRODUCTID_市值直通车基础套餐 = new Guid("DF0BC06D-34B5-4809-88D7-5270F38121FA");

        /// <summary>
        /// SERVICEID_ fields have the same type as UserService.ServiceId and
        /// PurchasedService.ServiceId.
        /// </summary>
        public static readonly Guid SERVICEID_NOTICE = new Guid("40DAB1A5-7F32-4582-A9F9-FB1CABD8F0C1");
        public static readonly Guid SERVICEID_创新版 = new Guid("D779FEE3-A0AC-4D4C-92CA-AD575994C59C");
        public static readonly Guid SERVICEID_VIP = new Guid("CA4DE044-3809-4B46-AAF5-FA40A58677FC");
        public static readonly Guid SERVICEID_市值直通车基础套餐 = new Guid("978960E3-5F67-403B-A795-BC7B06B35B43");
    }
}
