/*
 * Declares the same four operations for customer master records carried as
 * SellanexCustomerMasterVM: a query that returns a sequence, plus add, update and delete methods
 * that return bool.
 */
using System.Collections.Generic;
using EInvoice.ViewModels;

namespace EInvoice.Repository
{
    interface ISellanexCustomerMaster
    {
        /// <summary>
        /// The query's only input is one view model, so any selection it makes must come from that
        /// object's fields.
        /// </summary>
        IEnumerable<SellanexCustomerMasterVM> GetSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster);
        bool UpdateSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster);
        bool DeleteSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster);
        bool AddSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster);
    }

}
