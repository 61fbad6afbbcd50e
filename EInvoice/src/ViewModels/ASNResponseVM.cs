/*
 * Plain data classes with no behaviour. ASNCreateRequest carries a record as strings, and
 * ASNCreateResponse groups a list of Output rows, a signature message and an Error string.
 * ASNResponseVM, InvoiceVM and ParameterConfigVM each combine record fields with the same block of
 * sorting, paging and search fields. Nothing here converts or cross-checks values except the
 * Required attributes on ParameterConfigVM, so parsing and consistency belong to whoever fills
 * these objects.
 */
using System;
using System.Collections.Generic;

namespace EInvoice.ViewModels
{
    /// <summary>
    /// Every member is a string, including Qty, UnitPrice, TotAmt and Inv_Dt, so no number or date
    /// format is checked when it is set; the text is carried exactly as given.
    /// </summary>
    public class ASNCreateRequest
    {
        public string PORefr { set; get; }
        public string SlNo { set; get; }
        public string Qty { set; get; }
        public string Inv_No { set; get; }
        public string Inv_Dt { set; get; }
        public string UnitPrice { set; get; }
        public string NetUnitPrice { set; get; }
        public string TotAmt { set; get; }
        public string AssAmt { set; get; }
        public string SgstVal { set; get; }
        public string CgstVal { set; get; }
        public string IgstVal { set; get; }
        public string SGstRt { set; get; }
        public string CGstRt { set; get; }
        public string IGstRt { set; get; }
        public string TotItemVal { set; get; }
        public string ForCur { set; get; }
        public string Sup_Gstin { set; get; }
        public string VehNo { set; get; }
        public string Part_Rev { set; get; }
        public string Buy_Gstin { set; get; }
        public string Irn { set; get; }
        public string file { set; get; }
    }

    public class ASNCreateResponse
    {
        /// <summary>
        /// Output is a list that may be null or empty, and each row has its own ERROR, separate
        /// from the top-level Error string.
        /// </summary>
        public List<Output> Output { get; set; }
        public Digital_signature_verification Digital_signature_verification { get; set; }
        public string Error { get; set; }
    }
    /// <summary>
    /// The member names are upper-case forms of ASNCreateRequest's PORefr, SlNo, Inv_No and Qty,
    /// plus ASNNO and a per-row ERROR.
    /// </summary>
    public class Output
    {
        public string POREFR { get; set; }
        public string SLNO { get; set; }
        public string INV_NO { get; set; }
        public string ASNNO { get; set; }
        public string QTY { get; set; }
        public string ERROR { get; set; }
    }
    public class Digital_signature_verification
    {
        public string Message { get; set; }
    }
    public class AuthResponse
    {
        public string token { get; set; }
    }
    /// <summary>
    /// POREFR, SLNO, ASNNO, QTY and ERROR match Output by name, but Output.INV_NO has no same-named
    /// member here, so a copy by name would leave InvoiceNo empty.
    /// </summary>
    public class ASNResponseVM
    {
        public string POREFR { set; get; }
        public string SLNO { set; get; }
        public string InvoiceNo { set; get; }
        public string ASNNO { set; get; }
        public string QTY { set; get; }
        public string ERROR { set; get; }
        public string Response { get; set; }
        /// <summary>
        /// Both range bounds are nullable, so an unset bound stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? InvoiceFromDate { get; set; }
        public DateTime? InvoiceToDate { get; set; }
        /// <summary>
        /// IsSuccess starts as false, so a result counts as successful only after a caller sets it.
        /// </summary>
        public bool IsSuccess { get; set; }
        public DateTime? InvoiceDate { set; get; }
        public int? CompCode { set; get; }
        public DateTime? CreatedByDate { set; get; }
        /// <summary>
        /// CreatedDateFormated is an independent string; nothing here derives it from
        /// CreatedByDate, so the two can disagree.
        /// </summary>
        public string CreatedDateFormated { set; get; }
        /// <summary>
        /// OrderBy through SearchText repeat in InvoiceVM and ParameterConfigVM. The ints default
        /// to 0 and IsPagingRequired to false. Nothing here keeps TotalPageCount in step with
        /// TotalRecords and PageSize; for 45 records at a PageSize of 10, a rounded-up division
        /// gives 5, and whoever fills these must do that.
        /// </summary>
        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalPageCount { get; set; }
        public int TotalRecords { get; set; }
        public bool IsPagingRequired { get; set; }
        public string SearchText { get; set; }
        /// <summary>
        /// ErrorMessage and ERROR are separate properties, and setting one leaves the other
        /// unchanged.
        /// </summary>
        public string ErrorMessage { set; get; }
    }

    public class BadRequestResponseVM
    {
        public string Message { set; get; }
    }

    /// <summary>
    /// t_comp, t_dcno and t_dcdt have the same names and types as in InvoiceVM (int?, string,
    /// DateTime?), so values copy across without conversion.
    /// </summary>
    public class InvoiceSignedDocumentVM
    {
        public int Id { set; get; }
        public int? t_comp { set; get; }
        public string t_dcno { set; get; }
        public DateTime? t_dcdt { set; get; }
        public string FileName { set; get; }
    }

    /// <summary>
    /// Nullable members stay null when unset, while t_hdri, the paging ints and IsSellanex fall
    /// back to 0 or false.
    /// </summary>
    public class InvoiceVM
    {
        public string t_spco { get; set; }
        /// <summary>
        /// Both counts are nullable, so callers must tell null apart from 0.
        /// </summary>
        public Nullable<int> PrintedCount { get; set; }
        public Nullable<int> PrintedSignedInvoiceCount { get; set; }
        public int t_hdri { get; set; }
        public string t_ewno { get; set; }
        public string t_irnn { get; set; }
        public string t_bgst { get; set; }
        public string t_byna { get; set; }
        public string t_dcno { get; set; }
        public Nullable<System.DateTime> t_dcdt { get; set; }
        /// <summary>
        /// t_dcdt_formated is a plain string stored beside t_dcdt and is not computed from it here.
        /// </summary>
        public string t_dcdt_formated { get; set; }
        public Nullable<System.DateTime> InvoiceFromDate { get; set; }
        public Nullable<System.DateTime> InvoiceToDate { get; set; }
        /// <summary>
        /// CustomerCode is decimal? here but decimal in InvoiceCustomer, so copying from this class
        /// into that one needs a null check or .Value.
        /// </summary>
        public Nullable<decimal> CustomerCode { get; set; }
        public string InvoicePrefix { get; set; }
        public Nullable<decimal> InvoiceFromNumber { get; set; }
        public Nullable<decimal> InvoiceToNumber { get; set; }
        /// <summary>
        /// IsAll has three states: true, false, and null when not set.
        /// </summary>
        public Nullable<bool> IsAll { get; set; }
        public Nullable<decimal> t_tavl { get; set; }
        public Nullable<decimal> t_tgst { get; set; }
        public Nullable<decimal> t_cgst { get; set; }
        public Nullable<decimal> t_tgsv { get; set; }
        public Nullable<decimal> t_cess { get; set; }
        public Nullable<int> t_comp { get; set; }
        public string t_bcst { get; set; }
        public Nullable<decimal> Other_Charge { get; set; }
        /// <summary>
        /// t_sgst is a string while t_cgst, t_tgst and t_tgsv are decimal?, so it needs parsing
        /// before it can take part in arithmetic with them.
        /// </summary>
        public string t_sgst { get; set; }

        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalPageCount { get; set; }
        public int TotalRecords { get; set; }
        public bool IsPagingRequired { get; set; }
        public string SearchText { get; set; }
        public string t_rsta { get; set; }
        public string t_vrsn { get; set; }
        public string t_tsch { get; set; }
        public string t_rchg { get; set; }
        public string t_egst { get; set; }
        public string t_igst { get; set; }
        public string t_dcty { get; set; }
        public string t_orno { get; set; }
        public string t_scty { get; set; }
        public string t_sste { get; set; }
        public string t_sadd { get; set; }
        public string t_slna { get; set; }
        public string t_sad2 { get; set; }
        public string t_bytn { get; set; }
        public string t_spin { get; set; }
        public string t_byps { get; set; }
        public string t_byad1 { get; set; }
        public string t_byad2 { get; set; }
        public string t_bylc { get; set; }
        public string t_bypn { get; set; }
        public string t_bysc { get; set; }
        public string t_byph { get; set; }
        public string t_byem { get; set; }
        public string t_dina { get; set; }
        public string t_diad1 { get; set; }
        public string t_diad2 { get; set; }
        public string t_dilo { get; set; }
        public string t_dpin { get; set; }
        public string t_dstc { get; set; }
        public string t_gstn { get; set; }
        public string t_stln { get; set; }
        public string t_sttn { get; set; }
        public string t_shad1 { get; set; }
        public string t_shad2 { get; set; }
        public string t_sloc { get; set; }
        public string t_shpn { get; set; }
        public string t_shsc { get; set; }
        /// <summary>
        /// These members are double? rather than decimal?, so combining them with the decimal?
        /// members above needs an explicit cast.
        /// </summary>
        public Nullable<double> t_tces { get; set; }
        public Nullable<double> t_dsdo { get; set; }
        public Nullable<double> t_ocdo { get; set; }
        public Nullable<double> t_roam { get; set; }
        public Nullable<double> t_tinv { get; set; }
        public Nullable<double> t_tnvf { get; set; }
        public string t_pnam { get; set; }
        public string t_pacd { get; set; }
        public string t_modp { get; set; }
        public string t_fbrn { get; set; }
        public string t_pytr { get; set; }
        public string t_pyin { get; set; }
        public string t_ctrs { get; set; }
        public string t_ddeb { get; set; }
        public Nullable<int> t_crdt { get; set; }
        public Nullable<double> t_pamt { get; set; }
        public Nullable<double> t_pamd { get; set; }
        public string t_inrk { get; set; }
        public Nullable<System.DateTime> t_ipsd { get; set; }
        public Nullable<System.DateTime> t_iped { get; set; }
        public string t_prin { get; set; }
        public Nullable<System.DateTime> t_pidt { get; set; }
        public string t_oref { get; set; }
        public string t_radv { get; set; }
        public string t_radt { get; set; }
        public string t_tref { get; set; }
        public string t_crfn { get; set; }
        public string t_eref { get; set; }
        public string t_pref { get; set; }
        public string t_vrpo { get; set; }
        public string t_podt { get; set; }
        public string t_shno { get; set; }
        public Nullable<System.DateTime> t_shdt { get; set; }
        public string t_port { get; set; }
        public string t_clmr { get; set; }
        public string t_frcr { get; set; }
        public string t_cncd { get; set; }
        public Nullable<double> t_epdy { get; set; }
        public string t_trid { get; set; }
        public string t_trsm { get; set; }
        public Nullable<int> t_trmd { get; set; }
        public string t_dist { get; set; }
        public string t_trdc { get; set; }
        public Nullable<System.DateTime> t_trdt { get; set; }
        public string t_vhno { get; set; }
        public Nullable<int> t_vhty { get; set; }
        public Nullable<System.DateTime> t_rcdo { get; set; }
        public string t_acno { get; set; }
        public string t_acdt { get; set; }
        public string t_nici { get; set; }
        public Nullable<int> t_curi { get; set; }
        public Nullable<int> t_nicg { get; set; }
        public string t_ewdt { get; set; }
        public string t_ewvl { get; set; }
        public Nullable<int> t_eror { get; set; }
        public string t_ercd { get; set; }
        public Nullable<int> t_Refcntd { get; set; }
        public Nullable<int> t_Refcntu { get; set; }
        public string t_scst { get; set; }
        public bool IsSellanex { get; set; }

    }
    /// <summary>
    /// CustomerCode is non-nullable, so a row that was never given a code holds 0 rather than null.
    /// </summary>
    public class InvoiceCustomer
    {
        public decimal CustomerCode { get; set; }
        public string CustomerName { get; set; }
    }

    /// <summary>
    /// MVC validation rejects ParameterName, ParameterValue and TableName when they are null, empty
    /// or whitespace-only, and shows the given messages; every other member is optional.
    /// </summary>
    public class ParameterConfigVM
    {
        /// <summary>
        /// SRID is nullable, so a form posted without it binds to null instead of 0.
        /// </summary>
        public int? SRID { set; get; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter Parameter Name")]
        public string ParameterName { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter Parameter Config")]
        public string ParameterValue { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter Table Name")]
        public string TableName { get; set; }
        public string ParameterID { get; set; }
        public string DetailNotes { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalPageCount { get; set; }
        public int TotalRecords { get; set; }
        public bool IsPagingRequired { get; set; }
        public string SearchText { get; set; }
        public bool IsSuccess { set; get; }
        public string ErrorMessage { get; set; }
    }
}
