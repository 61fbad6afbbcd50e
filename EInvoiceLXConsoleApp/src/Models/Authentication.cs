/*
 * Stores an AuthToken with a non-nullable TokenExpiry, which reads as DateTime.MinValue if never
 * set.
 */
namespace EInvoice.Models
{
    using System;
    
    public class Authentication
    {
        public int Id { get; set; }
        public string AuthToken { get; set; }
        public System.DateTime TokenExpiry { get; set; }
        public string SEK { get; set; }
        public string GSTIN { get; set; }
    }
}
