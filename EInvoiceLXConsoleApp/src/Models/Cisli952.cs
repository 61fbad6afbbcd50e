/*
 * Holds one line row with short field names: int fields dlid, hrid and item, string codes,
 * non-nullable decimals from qnty to tval, and two nullable dates, dodt and rcda.
 */
namespace EInvoice.Models
{
    using System;
    
    public class Cisli952
    {
        public string comp { get; set; }
        /// <summary>
        /// dlid, hrid and item are non-nullable ints, so an unset value reads as 0.
        /// </summary>
        public int dlid { get; set; }
        public int hrid { get; set; }
        public string rsta { get; set; }
        public int item { get; set; }
        public string rrnn { get; set; }
        public string docn { get; set; }
        public Nullable<System.DateTime> dodt { get; set; }
        public string itcd { get; set; }
        public string itdc { get; set; }
        public string iser { get; set; }
        public string hncd { get; set; }
        /// <summary>
        /// Each decimal from qnty to tval reads 0m when unset. None is computed from the others
        /// here, so tval holds only what was assigned.
        /// </summary>
        public decimal qnty { get; set; }
        public decimal fqty { get; set; }
        public string uqcc { get; set; }
        public decimal untp { get; set; }
        public decimal ttam { get; set; }
        public decimal itmd { get; set; }
        public decimal ptvl { get; set; }
        public decimal aamt { get; set; }
        public decimal igst { get; set; }
        public decimal cgst { get; set; }
        public decimal sgst { get; set; }
        public decimal cess { get; set; }
        public decimal cesa { get; set; }
        public decimal gstr { get; set; }
        public decimal cesmt { get; set; }
        public decimal sces { get; set; }
        public decimal ssat { get; set; }
        public decimal ssna { get; set; }
        public decimal ochg { get; set; }
        public decimal tval { get; set; }
        public Nullable<System.DateTime> rcda { get; set; }
    }
}
