/*
 * The request has no fields, and the reply lists Product entries.
 */
using System.Collections.Generic;

namespace GarteLix.MSG
{
    public class GetAllProductsREQ
    {
    }

    public class GetAllProductsANS
    {
        public List<Product> Products { get; set; }
    }
}
