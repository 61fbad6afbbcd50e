/*
 * A contract that returns ASN response rows for a given ASNResponseVM.
 */
using System.Collections.Generic;
using EInvoice.ViewModels;

namespace EInvoice.Repository
{
    interface IASNResponse
    {
        IEnumerable<ASNResponseVM> GetASNResponse(ASNResponseVM asnResponse);
    }

}
