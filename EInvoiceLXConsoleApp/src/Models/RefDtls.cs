/*
 * Shapes reference details for an invoice payload: a remark InvRm, a DocPerdDtls period with its
 * dates held as strings, and lists of PrecDocDtls and ContrDtls entries.
 */
using System.Collections.Generic;

namespace EInvoice.Models
{
    public class RefDtls
    {
        public string InvRm { get; set; }
        public DocPerdDtls DocPerdDtls { get; set; }
        public List<PrecDocDtls> PrecDocDtls { get; set; }
        public List<ContrDtls> ContrDtls { get; set; }
    }

    public class DocPerdDtls
    {
        public string InvStDt { get; set; }
        public string InvEndDt { get; set; }
    }
}
