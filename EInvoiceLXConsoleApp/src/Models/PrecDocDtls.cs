/*
 * Holds InvNo, InvDt and OthRefNo, all as strings, so InvDt's format is unchecked.
 */
namespace EInvoice.Models
{
    public class PrecDocDtls
    {
        public string InvNo { get; set; }
        public string InvDt { get; set; }
        public string OthRefNo { get; set; }
    }
}
