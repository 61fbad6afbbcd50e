/*
 * Reads, adds, updates and deletes Sellanex customer master records through stored procedures, and
 * each call opens and disposes its own EInvoiceEntities context. The read maps procedure rows into
 * view models and copies the paging totals from output parameters onto every row. The write
 * methods return true once the procedure call finishes, and any exception from it reaches the
 * caller instead.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web;
using EInvoice.Models;
using EInvoice.ViewModels;

namespace EInvoice.Repository
{
    public class SellanexCustomerMasterRepository : ISellanexCustomerMaster
    {
        public IEnumerable<SellanexCustomerMasterVM> GetSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster)
        {
            using (var context = new EInvoiceEntities())
            {
                // A nonzero Id turns the lookup into a search by that record's CustomerCode, which
                // is written back into the caller's SearchText. An Id with no matching record sets
                // SearchText to null.
                if (sellanexCustomerMaster.Id != 0)
                {
                    var customermaster = context.SellanexCustomerMasters.FirstOrDefault(x => x.Id == sellanexCustomerMaster.Id);
                    sellanexCustomerMaster.SearchText = customermaster != null ? customermaster.CustomerCode : null;  
                }
                var TotalPageCount = new ObjectParameter("TotalPageCount", sellanexCustomerMaster.TotalPageCount);
                var TotalRecord = new ObjectParameter("TotalRecord", sellanexCustomerMaster.TotalRecords);

                // ToList consumes the rows first, so the two output parameters hold their values
                // when they are copied below.
                var results = context.SellanexCustomerMasterGet(sellanexCustomerMaster.CustomerCode, sellanexCustomerMaster.SearchText, sellanexCustomerMaster.OrderBy, sellanexCustomerMaster.OrderDirection, sellanexCustomerMaster.PageNumber, sellanexCustomerMaster.PageSize, TotalPageCount, TotalRecord, sellanexCustomerMaster.IsPagingRequired).ToList();
                List<SellanexCustomerMasterVM> result = new List<SellanexCustomerMasterVM>();
                foreach (var item in results)
                {
                    // The procedure's Id column is nullable, so every row is expected to carry a
                    // value because its Value is read here.
                    result.Add(new SellanexCustomerMasterVM()
                    {
                        Id = item.Id.Value,
                        CustomerCode = item.CustomerCode,
                        CustomerName = item.CustomerName,
                        TotalPageCount = Convert.ToInt32(TotalPageCount.Value),
                        TotalRecords = Convert.ToInt32(TotalRecord.Value),
                    });
                }
                return result;
            }
        }

        public bool DeleteSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster)
        {
            using (var context = new EInvoiceEntities())
            {
                // Deletes by Id only, and the other fields of the view model are ignored.
                context.SellanexCustomerMasterDelete(sellanexCustomerMaster.Id);
                return true;
            }
        }

        public bool AddSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster)
        {
            using (var context = new EInvoiceEntities())
            {
                // Only the code and name are sent, so any Id on the view model is not passed.
                context.SellanexCustomerMasterAdd(sellanexCustomerMaster.CustomerCode, sellanexCustomerMaster.CustomerName);
                return true;
            }
        }

        public bool UpdateSellanexCustomerMaster(SellanexCustomerMasterVM sellanexCustomerMaster)
        {
            using (var context = new EInvoiceEntities())
            {
                // Sends the Id together with the new code and name, and no other fields are
                // passed.
                context.SellanexCustomerMasterUpdate(sellanexCustomerMaster.Id, sellanexCustomerMaster.CustomerCode, sellanexCustomerMaster.CustomerName);
                return true;
            }
        }
    }
}
