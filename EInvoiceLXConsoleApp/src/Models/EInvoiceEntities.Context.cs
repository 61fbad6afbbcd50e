/*
 * Serves the list, report and customer-master methods of EInvoiceEntities from its entity sets.
 * The database applies only the simple filters. Searching, the invoice predicates, column copying,
 * sorting and paging then run in memory through InvoiceGet, Matches, InRange and Page, so each
 * paged list call loads every row that passes the first filters. Totals are handed back through
 * the ObjectParameter arguments, whose Value Page sets. Customer master changes are saved at once
 * through SaveChanges.
 */
namespace EInvoice.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    
    /// <summary>
    /// The function imports of the web part's lists and masters, over the sets of the context. A
    /// list is filtered by the arguments given, ordered by the named column and direction, paged
    /// when paging is required, and fills TotalPageCount and TotalRecord.
    /// </summary>
    public partial class EInvoiceEntities : DbContext
    {
        /// <summary>
        /// The invoice list methods differ only in the predicate handed to InvoiceGet; an IRN
        /// counts as present when t_irnn is neither null nor empty.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceIRNGeneratedGet(int moduleId, int companyCode, string t_spco, string searchText, DateTime? invoiceFromDate, DateTime? invoiceToDate, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => !string.IsNullOrEmpty(x.t_irnn), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        public virtual List<InvoiceGet_Result> InvoiceIRNNotGeneratedGet(int moduleId, int companyCode, string t_spco, string searchText, DateTime? invoiceFromDate, DateTime? invoiceToDate, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => string.IsNullOrEmpty(x.t_irnn), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Keeps invoices that have an IRN but no e-way bill number yet.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceNonEwayBillGet(int moduleId, int companyCode, string t_spco, string searchText, DateTime? invoiceFromDate, DateTime? invoiceToDate, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => !string.IsNullOrEmpty(x.t_irnn) && string.IsNullOrEmpty(x.t_ewno), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Keeps invoices with an IRN whose signed print count is zero or null, since !(null &gt;
        /// 0) is true.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceSignedGet(int moduleId, int companyCode, string t_spco, string searchText, DateTime? invoiceFromDate, DateTime? invoiceToDate, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => !string.IsNullOrEmpty(x.t_irnn) && !(x.PrintedSignedInvoiceCount > 0), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Printed invoices with an IRN; IsAll true takes the ones not printed yet too.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceReprintGet(int moduleId, int companyCode, string t_spco, DateTime? invoiceFromDate, DateTime? invoiceToDate, decimal customerCode, string invoicePrefix, decimal? invoiceFromNumber, decimal? invoiceToNumber, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool? isAll, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => !string.IsNullOrEmpty(x.t_irnn) && (isAll == true || x.PrintedCount > 0) && InRange(x.t_dcno, invoicePrefix, invoiceFromNumber, invoiceToNumber), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Invoices printed signed; IsAll true takes every invoice with an IRN.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceSignedReprintGet(int moduleId, int companyCode, string t_spco, DateTime? invoiceFromDate, DateTime? invoiceToDate, decimal customerCode, string invoicePrefix, decimal? invoiceFromNumber, decimal? invoiceToNumber, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool? isAll, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => !string.IsNullOrEmpty(x.t_irnn) && (isAll == true || x.PrintedSignedInvoiceCount > 0) && InRange(x.t_dcno, invoicePrefix, invoiceFromNumber, invoiceToNumber), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Invoices with an IRN; IsAll true takes the ones without one too.
        /// </summary>
        public virtual List<InvoiceGet_Result> InvoiceReportGet(int moduleId, int companyCode, string t_spco, DateTime? invoiceFromDate, DateTime? invoiceToDate, decimal customerCode, string invoicePrefix, decimal? invoiceFromNumber, decimal? invoiceToNumber, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool? isAll, bool isPagingRequired) =>
            InvoiceGet(moduleId, companyCode, t_spco, searchText, invoiceFromDate, invoiceToDate, x => (isAll == true || !string.IsNullOrEmpty(x.t_irnn)) && InRange(x.t_dcno, invoicePrefix, invoiceFromNumber, invoiceToNumber), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Without orderBy the errors come newest first by ErrorDate; with one, orderDirection
        /// applies as given. The search looks in the invoice number and the stored reply text.
        /// </summary>
        public virtual List<ErrorDetail> ErrorDetailGet(int moduleId, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            Page(ErrorDetails.Where(x => x.Moduleid == moduleId).AsEnumerable().Where(x => Matches(searchText, x.Invoice_Num, x.ErrorDetails)), orderBy ?? "ErrorDate", orderBy == null ? "desc" : orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// A null t_comp lists every company; with no orderBy the rows keep the order the query
        /// returns.
        /// </summary>
        public virtual List<DigitalSignatureDocument> DigitalSignatureGet(int? t_comp, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            Page(DigitalSignatureDocuments.Where(x => t_comp == null || x.t_comp == t_comp).AsEnumerable().Where(x => Matches(searchText, x.FileName)), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Both date bounds are inclusive and either may be null. The search covers InvoiceNo,
        /// POREFR, ASNNO and ERROR, and the default order is CreatedByDate descending.
        /// </summary>
        public virtual List<ASNResponse> ASNResponseGet(DateTime? invoiceFromDate, DateTime? invoiceToDate, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            Page(ASNResponses.Where(x => (invoiceFromDate == null || x.InvoiceDate >= invoiceFromDate) && (invoiceToDate == null || x.InvoiceDate <= invoiceToDate)).AsEnumerable()
                .Where(x => Matches(searchText, x.InvoiceNo, x.POREFR, x.ASNNO, x.ERROR)), orderBy ?? "CreatedByDate", orderBy == null ? "desc" : orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Customers not deleted; a customer code asks for that one customer.
        /// </summary>
        public virtual List<SellanexCustomerMasterGet_Result> SellanexCustomerMasterGet(string customerCode, string searchText, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired) =>
            Page(SellanexCustomerMasters.Where(x => !x.IsDeleted && (customerCode == null || x.CustomerCode == customerCode)).AsEnumerable()
                .Where(x => Matches(searchText, x.CustomerCode, x.CustomerName))
                .Select(x => new SellanexCustomerMasterGet_Result { Id = x.Id, CustomerCode = x.CustomerCode, CustomerName = x.CustomerName }), orderBy, orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);

        /// <summary>
        /// Adds one customer with CustGroup "Sellanex" and saves at once. The result is
        /// SaveChanges' count of written entries, 1 on success; the code does not check whether the
        /// customer code already exists.
        /// </summary>
        public virtual int SellanexCustomerMasterAdd(string customerCode, string customerName)
        {
            SellanexCustomerMasters.Add(new SellanexCustomerMaster { CustGroup = "Sellanex", CustomerCode = customerCode, CustomerName = customerName });
            return SaveChanges();
        }

        /// <summary>
        /// Changes the row with this id unless it is soft-deleted; an unknown or deleted id changes
        /// nothing, and SaveChanges then returns 0.
        /// </summary>
        public virtual int SellanexCustomerMasterUpdate(int id, string customerCode, string customerName)
        {
            foreach (var customer in SellanexCustomerMasters.Where(x => x.Id == id && !x.IsDeleted))
            {
                customer.CustomerCode = customerCode;
                customer.CustomerName = customerName;
            }
            return SaveChanges();
        }

        /// <summary>
        /// Soft delete: the row stays and IsDeleted is set, which hides it from
        /// SellanexCustomerMasterGet and from SellanexCustomerMasterUpdate.
        /// </summary>
        public virtual int SellanexCustomerMasterDelete(int id)
        {
            foreach (var customer in SellanexCustomerMasters.Where(x => x.Id == id))
                customer.IsDeleted = true;
            return SaveChanges();
        }

        /// <summary>
        /// Matches the date exactly, time part included, and returns the newest documents first by
        /// Id.
        /// </summary>
        public virtual List<InvoiceSignedDocument> InvoiceSignedDocumentGet(int companyCode, string invoiceNum, DateTime invoiceDate) =>
            InvoiceSignedDocuments.Where(x => x.t_comp == companyCode && x.t_dcno == invoiceNum && x.t_dcdt == invoiceDate).OrderByDescending(x => x.Id).ToList();

        /// <summary>
        /// Shared body of the invoice list methods. Any moduleId other than Lx reads no rows and
        /// gives an empty list with both totals 0. A companyCode of 0, an empty t_spco and null
        /// dates each mean no restriction, and both dates are inclusive. The rows are loaded before
        /// filter runs, because filter is a compiled delegate that the database cannot translate.
        /// </summary>
        List<InvoiceGet_Result> InvoiceGet(int moduleId, int companyCode, string t_spco, string searchText, DateTime? invoiceFromDate, DateTime? invoiceToDate, Func<tcisli951110, bool> filter, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired)
        {
            var invoices = moduleId != (int)ModuleEnum.Lx ? new List<tcisli951110>() : tcisli951110.Where(x =>
                (companyCode == 0 || x.t_comp == companyCode) && (string.IsNullOrEmpty(t_spco) || x.t_spco == t_spco) &&
                (invoiceFromDate == null || x.t_dcdt >= invoiceFromDate) && (invoiceToDate == null || x.t_dcdt <= invoiceToDate)).ToList();
            // The copied columns are the InvoiceGet_Result properties that have a property of the
            // same name on tcisli951110, t_eror excepted. A result property without such a
            // namesake keeps its default unless the initializer below sets it.
            var columns = typeof(InvoiceGet_Result).GetProperties().Where(x => x.Name != "t_eror")
                .Select(x => new { Result = x, Header = typeof(tcisli951110).GetProperty(x.Name), Type = Nullable.GetUnderlyingType(x.PropertyType) ?? x.PropertyType })
                .Where(x => x.Header != null).ToList();
            var rows = invoices.Where(filter).Where(x => Matches(searchText, x.t_dcno, x.t_byna, x.t_bgst, x.t_irnn, x.t_ewno)).Select(x =>
            {
                // Other_Charge is filled from t_ocdo, and t_eror becomes 1 for true, 0 for false
                // and null for null.
                var row = new InvoiceGet_Result { Other_Charge = (decimal?)x.t_ocdo, t_eror = x.t_eror == null ? (int?)null : x.t_eror == true ? 1 : 0 };
                foreach (var column in columns)
                {
                    // Each value is converted to the result property's underlying type, so a
                    // column of one numeric type can feed a nullable of another; null values are
                    // skipped and leave the default.
                    var value = column.Header.GetValue(x);
                    if (value != null)
                        column.Result.SetValue(row, Convert.ChangeType(value, column.Type));
                }
                return row;
            });
            // Invoices default to newest first by t_dcdt.
            return Page(rows, orderBy ?? "t_dcdt", orderBy == null ? "desc" : orderDirection, pageNumber, pageSize, totalPageCount, totalRecord, isPagingRequired);
        }

        /// <summary>
        /// A blank search matches everything. Otherwise the trimmed text has to occur, ignoring
        /// case, inside any non-null value: " inv12 " matches "INV123".
        /// </summary>
        static bool Matches(string searchText, params string[] values) =>
            string.IsNullOrWhiteSpace(searchText) || values.Any(x => x != null && x.IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// The invoice number starts with the prefix, and the number after it falls in the range.
        /// </summary>
        static bool InRange(string invoiceNumber, string prefix, decimal? from, decimal? to)
        {
            // With a prefix, invoice numbers that do not start with it are excluded; StartsWith
            // here is case-sensitive and culture-aware.
            if (!string.IsNullOrEmpty(prefix) && !invoiceNumber.StartsWith(prefix))
                return false;
            // The digits after the prefix are joined and parsed, and other characters are skipped:
            // prefix "INV" with "INV-0042/A" gives 42, and no prefix with "AB12C3" gives 123. A
            // number without digits counts as 0 against the bounds.
            decimal.TryParse(new string(invoiceNumber.Substring(prefix?.Length ?? 0).Where(char.IsDigit).ToArray()), out decimal number);
            return (from == null || number >= from) && (to == null || number <= to);
        }

        static List<T> Page<T>(IEnumerable<T> rows, string orderBy, string orderDirection, int pageNumber, int pageSize, ObjectParameter totalPageCount, ObjectParameter totalRecord, bool isPagingRequired)
        {
            // Sorts by the property whose name equals orderBy ignoring case, descending when
            // orderDirection is "desc" in any case and ascending otherwise; an empty or unknown
            // name leaves the rows in their given order.
            var property = string.IsNullOrEmpty(orderBy) ? null : typeof(T).GetProperties().FirstOrDefault(x => string.Equals(x.Name, orderBy, StringComparison.OrdinalIgnoreCase));
            var list = property == null ? rows.ToList() : string.Equals(orderDirection, "desc", StringComparison.OrdinalIgnoreCase)
                ? rows.OrderByDescending(x => property.GetValue(x)).ToList() : rows.OrderBy(x => property.GetValue(x)).ToList();
            totalRecord.Value = list.Count;
            // The page count rounds up: 45 rows with pageSize 20 gives (45 + 19) / 20 = 3. With
            // pageSize 0 or less the count is 1 when there are rows and 0 when there are none.
            totalPageCount.Value = pageSize > 0 ? (list.Count + pageSize - 1) / pageSize : list.Count > 0 ? 1 : 0;
            // Paging happens only when it is asked for and pageSize is positive. A pageNumber
            // below 1 counts as 1, and a page past the end gives an empty list. The totals
            // describe the whole sorted list, not the returned page.
            return isPagingRequired && pageSize > 0 ? list.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize).ToList() : list;
        }
    }
}
