/*
 * Holds a supplier's GSTIN, legal and trading names, address, contact details and creation date.
 * Every field is a string except the int SUPPLIERID and the nullable date and flags.
 */
namespace EInvoice.Models
{
    using System;
    
    public class Supplier
    {
        public int SUPPLIERID { get; set; }
        public string Supplier_GSTIN { get; set; }
        public string Supplier_Legal_Name { get; set; }
        public string Supplier_trading_name { get; set; }
        public string Supplier_Address1 { get; set; }
        public string Supplier_Address2 { get; set; }
        public string Supplier_Place { get; set; }
        public string Supplier_State { get; set; }
        public string Supplier_Pincode { get; set; }
        public string Supplier_Phone { get; set; }
        public string Supplier_Email { get; set; }
        public Nullable<System.DateTime> CreateDate { get; set; }
        /// <summary>
        /// IsActive and IsDefault are nullable, so a missing value is null, which differs from
        /// false in any filter.
        /// </summary>
        public Nullable<bool> IsActive { get; set; }
        public Nullable<bool> IsDefault { get; set; }
    }
}
