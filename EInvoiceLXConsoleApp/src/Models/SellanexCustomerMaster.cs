/*
 * Holds a customer code and name within a group, where the non-nullable IsDeleted flag defaults to
 * false.
 */
namespace EInvoice.Models
{
    public class SellanexCustomerMaster
    {
        public int Id { get; set; }
        public string CustGroup { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public bool IsDeleted { get; set; }
    }
}
