/*
 * Maps an integer id to an invoice prefix name.
 */
namespace EInvoice.Models
{
    public class InvoicePrefix
    {
        public int InvoicePrefixId { get; set; }
        public string InvoicePrefixName { get; set; }
    }
}
