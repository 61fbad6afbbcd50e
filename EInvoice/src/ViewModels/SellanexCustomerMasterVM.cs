using System;

namespace EInvoice.ViewModels
{
    /// <summary>
    /// A customer of the Sellanex master, with the search and paging state of its list.
    /// </summary>
    public class SellanexCustomerMasterVM
    {
        public int Id { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalPageCount { get; set; }
        public int TotalRecords { get; set; }
        public bool IsPagingRequired { get; set; }
        public string SearchText { get; set; }
    }
}
