/*
 * One certificate file per row; t_comp is a plain int here but nullable in DigitalSignatureVM.
 */
namespace EInvoice.Models
{
    using System;
    
    public class DigitalSignatureDocument
    {
        public int Id { get; set; }
        public int t_comp { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
        public Nullable<System.DateTime> UploadedOn { get; set; }
    }
}
