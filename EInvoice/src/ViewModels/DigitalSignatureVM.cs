using System;

namespace EInvoice.ViewModels
{
    /// <summary>
    /// A company's digital signature certificate, with the search and paging state of its list.
    /// </summary>
    public class DigitalSignatureVM
    {
        public Nullable<int> t_comp { get; set; }
        public string CompanyName { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
        public string UploadedOnFormated { get; set; }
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
