/*
 * Holds one header row with short field names: mostly strings, a block of non-nullable decimals
 * from tavl to tnvf, and several nullable dates. Nothing here checks or converts values, so
 * whatever fills the object sets every field directly. When left unset, string fields are null,
 * decimals and hdri fall back to zero, and dates stay null.
 */
namespace EInvoice.Models
{
    using System;
    
    public class Cisli951
    {
        public string comp { get; set; }
        public string ityp { get; set; }
        public string docn { get; set; }
        /// <summary>
        /// hdri is a non-nullable int, so an unset value reads as 0 and cannot be told apart from
        /// an assigned 0.
        /// </summary>
        public int hdri { get; set; }
        public string rsta { get; set; }
        public string vrsn { get; set; }
        public string irnn { get; set; }
        public string tsch { get; set; }
        public string spco { get; set; }
        public string rchg { get; set; }
        public string dcty { get; set; }
        public string dcno { get; set; }
        /// <summary>
        /// dcdt is nullable, so a missing date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public Nullable<System.DateTime> dcdt { get; set; }
        public string sgst { get; set; }
        public string bgst { get; set; }
        public string byna { get; set; }
        public string bytn { get; set; }
        public string byps { get; set; }
        public string byad1 { get; set; }
        public string byad2 { get; set; }
        public string bylc { get; set; }
        public string bypn { get; set; }
        public string bysc { get; set; }
        public string byph { get; set; }
        public string byem { get; set; }
        public string dina { get; set; }
        public string diad1 { get; set; }
        public string diad2 { get; set; }
        public string dilo { get; set; }
        public string dpin { get; set; }
        public string dstc { get; set; }
        public string gstn { get; set; }
        public string stln { get; set; }
        public string sttn { get; set; }
        public string shad1 { get; set; }
        public string shad2 { get; set; }
        public string sloc { get; set; }
        public string shpn { get; set; }
        public string shsc { get; set; }
        /// <summary>
        /// Every field from tavl through tnvf is a non-nullable decimal, so a missing value reads
        /// as 0m and any sum over these fields silently includes it.
        /// </summary>
        public decimal tavl { get; set; }
        public decimal tgst { get; set; }
        public decimal cgst { get; set; }
        public decimal tgsv { get; set; }
        public decimal cess { get; set; }
        public decimal tces { get; set; }
        public decimal dsdo { get; set; }
        public decimal ocdo { get; set; }
        public decimal roam { get; set; }
        public decimal tinv { get; set; }
        public decimal tnvf { get; set; }
        public string pnam { get; set; }
        public string pytr { get; set; }
        public string trid { get; set; }
        public string trsm { get; set; }
        public string trmd { get; set; }
        public string dist { get; set; }
        public string trdc { get; set; }
        /// <summary>
        /// trdt, ipsd, iped, ewdt and ewvl are nullable like dcdt, and they stay null when no value
        /// is given.
        /// </summary>
        public Nullable<System.DateTime> trdt { get; set; }
        public string vhno { get; set; }
        public string vhty { get; set; }
        public Nullable<System.DateTime> ipsd { get; set; }
        public Nullable<System.DateTime> iped { get; set; }
        public string ewno { get; set; }
        public Nullable<System.DateTime> ewdt { get; set; }
        public Nullable<System.DateTime> ewvl { get; set; }
        public string eror { get; set; }
    }
}
