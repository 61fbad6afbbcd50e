/*
 * Holds one stored response row for an invoice. Its reference fields are strings, and it keeps the
 * raw Response text and an ERROR string. Its nullable IsSuccess, dates and ids stay null when
 * unset.
 */
namespace EInvoice.Models
{
    using System;
    
    public class ASNResponse
    {
        public int Id { get; set; }
        public string InvoiceNo { get; set; }
        public Nullable<System.DateTime> InvoiceDate { get; set; }
        public Nullable<int> CompCode { get; set; }
        public string POREFR { get; set; }
        public string SLNO { get; set; }
        public string INV_NO { get; set; }
        public string ASNNO { get; set; }
        /// <summary>
        /// QTY is a string, so it is stored as given and must be parsed before any arithmetic.
        /// </summary>
        public string QTY { get; set; }
        public string ERROR { get; set; }
        public string Response { get; set; }
        public Nullable<bool> IsSuccess { get; set; }
        public Nullable<int> CreatedById { get; set; }
        public Nullable<System.DateTime> CreatedByDate { get; set; }
    }
}
