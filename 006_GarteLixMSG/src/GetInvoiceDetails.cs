/*
 * Looks up one Invoice by its integer id and returns the whole record.
 */
namespace GarteLix.MSG
{
    public class GetInvoiceDetailsREQ
    {
        public int InvoiceId { get; set; }
    }

    public class GetInvoiceDetailsANS
    {
        public Invoice Invoice { get; set; }
    }
}
