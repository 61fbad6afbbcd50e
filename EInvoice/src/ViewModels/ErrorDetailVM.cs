using System;

namespace EInvoice.ViewModels
{
    /// <summary>
    /// An error logged for an invoice, with the search and paging state of the error list.
    /// </summary>
    public class ErrorDetailVM
    {
        public string Invoice_Num { get; set; }
        public string ErrorDetails { get; set; }
        public DateTime ErrorDate { get; set; }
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
