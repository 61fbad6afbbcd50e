/*
 * Holds a named entity's three address lines, place, state, pincode, contact details and
 * identifiers. Every field is a string except the int id.
 */
namespace EInvoice.Models
{
    public class Dispatch_Details
    {
        public int id { get; set; }
        public string Name_of_entity { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Place { get; set; }
        public string State_Code { get; set; }
        /// <summary>
        /// Pincode and State_Code are strings, so leading zeros survive and no numeric format is
        /// enforced.
        /// </summary>
        public string Pincode { get; set; }
        public string ContactNo { get; set; }
        public string FAX { get; set; }
        public string State_Name { get; set; }
        public string Webaddress { get; set; }
        public string entityGSTN { get; set; }
        public string CIN { get; set; }
        public string LocationCode { get; set; }
        public string EmailAddress { get; set; }
    }
}
