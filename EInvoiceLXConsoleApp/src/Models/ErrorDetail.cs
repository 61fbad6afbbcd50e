/*
 * Holds one error row per ErrorId, linked to a module by name and by the optional Moduleid.
 */
namespace EInvoice.Models
{
    using System;
    
    public class ErrorDetail
    {
        public int ErrorId { get; set; }
        public string Module { get; set; }
        public string Invoice_Num { get; set; }
        public string ErrorDetails { get; set; }
        public System.DateTime ErrorDate { get; set; }
        public Nullable<int> Moduleid { get; set; }
    }
}
