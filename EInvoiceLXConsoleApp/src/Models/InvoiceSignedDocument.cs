/*
 * Links a FileName to a document by t_comp, t_dcno and a required t_dcdt date.
 */
namespace EInvoice.Models
{
    using System;
    
    public class InvoiceSignedDocument
    {
        public int Id { get; set; }
        public int t_comp { get; set; }
        public string t_dcno { get; set; }
        public System.DateTime t_dcdt { get; set; }
        public string FileName { get; set; }
    }
}
