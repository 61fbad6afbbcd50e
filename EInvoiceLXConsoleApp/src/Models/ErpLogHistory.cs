/*
 * Holds one log row: a decimal RRN, document type, number and date as text, error details, a
 * required Rcd_Added_On timestamp and a module name.
 */
namespace EInvoice.Models
{
    using System;
    
    public class ErpLogHistory
    {
        public int Id { get; set; }
        public decimal RRN { get; set; }
        public string Document_Type { get; set; }
        public string Document_Number { get; set; }
        public string Document_Date { get; set; }
        public string ErrorDetails { get; set; }
        public System.DateTime Rcd_Added_On { get; set; }
        public string Module { get; set; }
    }
}
