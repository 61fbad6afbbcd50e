/*
 * One customer row; Id is nullable here, unlike the plain int Id of SellanexCustomerMasterVM.
 */
namespace EInvoice.Models
{
    using System;
    
    public class SellanexCustomerMasterGet_Result
    {
        public Nullable<int> Id { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
    }
}
