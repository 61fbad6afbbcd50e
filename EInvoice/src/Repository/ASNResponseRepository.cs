/*
 * Runs the ASNResponseGet stored procedure with date, search, sort and paging filters and maps
 * each returned row into an ASNResponseVM. The procedure reports the total page count and total
 * record count through output parameters. These are read after the rows are materialised and
 * copied onto every mapped row. Null text columns become empty strings, and a null success flag
 * becomes false.
 */
using EInvoice.Models;
using EInvoice.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web;

namespace EInvoice.Repository
{
    public class ASNResponseRepository : IASNResponse
    {
        public IEnumerable<ASNResponseVM> GetASNResponse(ASNResponseVM asnResponse)
        {
            using (var context = new EInvoiceEntities())
            {
                // These output parameters are seeded from the request, and the procedure writes
                // the paging totals into them.
                var TotalPageCount = new ObjectParameter("TotalPageCount", asnResponse.TotalPageCount);
                var TotalRecord = new ObjectParameter("TotalRecord", asnResponse.TotalRecords);

                // ToList reads every row before the output parameter values are used below,
                // because Entity Framework fills them only after the result is consumed. Non-null
                // dates are round-tripped through a string, and nulls pass through unchanged.
                var results = context.ASNResponseGet(asnResponse.InvoiceFromDate != null ? (Convert.ToDateTime(asnResponse.InvoiceFromDate.ToString())) : asnResponse.InvoiceFromDate, asnResponse.InvoiceToDate != null ? (Convert.ToDateTime(asnResponse.InvoiceToDate.ToString())) : asnResponse.InvoiceToDate, asnResponse.SearchText, asnResponse.OrderBy, asnResponse.OrderDirection, asnResponse.PageNumber, asnResponse.PageSize, TotalPageCount, TotalRecord, asnResponse.IsPagingRequired).ToList();
                List<ASNResponseVM> result = new List<ASNResponseVM>();
                foreach (var item in results)
                {
                    // Each row must carry CreatedByDate, since its Value is formatted as
                    // day/month/year with 24-hour time. When no rows come back, the paging totals
                    // reach the caller on no row at all.
                    result.Add(new ASNResponseVM()
                    {
                        POREFR = item.POREFR ?? string.Empty,
                        SLNO = item.SLNO ?? string.Empty,
                        InvoiceNo = item.InvoiceNo ?? string.Empty,
                        ASNNO = item.ASNNO ?? string.Empty,
                        QTY = item.QTY ?? string.Empty,
                        ERROR = item.ERROR ?? string.Empty,
                        Response = item.Response ?? string.Empty,
                        IsSuccess = (item.IsSuccess ?? false),
                        InvoiceDate = item.InvoiceDate,
                        CompCode = item.CompCode,
                        CreatedByDate = item.CreatedByDate,
                        CreatedDateFormated = item.CreatedByDate.Value.ToString("dd/MM/yyyy HH:mm"),
                        TotalPageCount = Convert.ToInt32(TotalPageCount.Value),
                        TotalRecords = Convert.ToInt32(TotalRecord.Value),
                    });
                }
                return result;
            }
        }
    }
}
