/*
 * Defines the shapes sent to and received from an invoice service. The request wraps one Data
 * string, and the response carries an int Status, a list of ErrorDetails code and message pairs,
 * and untyped InfoDtls and Data objects.
 */
using System.Collections.Generic;

namespace EInvoice.Models
{
    public class RequestPayload
    {
        public string Data { get; set; }
    }

    public class InvoiceResponsePayLoad
    {
        public int Status { get; set; }
        public List<ErrorDetails> ErrorDetails { get; set; }
        public object InfoDtls { get; set; }
        public object Data { get; set; }
    }

    public class InvoiceRequestData
    {
        public string Data { get; set; }
    }

    public class ErrorDetails
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
