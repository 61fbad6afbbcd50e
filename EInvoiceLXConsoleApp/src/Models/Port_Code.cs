/*
 * Holds one port row keyed by state, with a nullable int State_Pincode.
 */
namespace EInvoice.Models
{
    using System;
    
    public class Port_Code
    {
        public string State_Code { get; set; }
        public string State_Name { get; set; }
        public Nullable<int> State_Pincode { get; set; }
        /// <summary>
        /// C# forbids a member named like its class, hence Port_Code1.
        /// </summary>
        public string Port_Code1 { get; set; }
        public string Port_Name { get; set; }
        public string Remarks { get; set; }
        public string ERPPortCode { get; set; }
    }
}
