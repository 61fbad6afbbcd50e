/*
 * Holds one row of an invoice list as settable properties with no logic of its own. Each column
 * keeps the type it arrives with: some amounts are decimal?, others double?, and some are text.
 * Nearly every value type is nullable, so a caller checks HasValue or uses ?? before doing
 * arithmetic or reading .Value.
 */
namespace EInvoice.Models
{
    using System;
    
    /// <summary>
    /// A row of the invoice lists (InvoiceIRNGeneratedGet and the others): the invoice header's
    /// columns, with its other charges as Other_Charge.
    /// </summary>
    public class InvoiceGet_Result
    {
        public string t_spco { get; set; }
        /// <summary>
        /// PrintedCount and PrintedSignedInvoiceCount are int?, so a row without counts gives null,
        /// not 0; use ?? 0 before comparing.
        /// </summary>
        public Nullable<int> PrintedCount { get; set; }
        public Nullable<int> PrintedSignedInvoiceCount { get; set; }
        public Nullable<int> t_hdri { get; set; }
        public string t_ewno { get; set; }
        public string t_irnn { get; set; }
        public string t_bgst { get; set; }
        public string t_byna { get; set; }
        public string t_dcno { get; set; }
        /// <summary>
        /// Null when the column is NULL, so calling .Value on such a row throws
        /// InvalidOperationException.
        /// </summary>
        public Nullable<System.DateTime> t_dcdt { get; set; }
        /// <summary>
        /// t_tavl through t_cess are decimal?, while t_tces onward are double?; C# has no implicit
        /// conversion between decimal and double, so mixing them needs an explicit cast.
        /// </summary>
        public Nullable<decimal> t_tavl { get; set; }
        public Nullable<decimal> t_tgst { get; set; }
        public Nullable<decimal> t_cgst { get; set; }
        public Nullable<decimal> t_tgsv { get; set; }
        public Nullable<decimal> t_cess { get; set; }
        /// <summary>
        /// t_comp is int? here but a plain int in tcisli952110 and tcisli954110, so comparing
        /// across them needs .Value or a cast.
        /// </summary>
        public Nullable<int> t_comp { get; set; }
        public string t_bcst { get; set; }
        /// <summary>
        /// Decimal? like the amounts above; null plus any decimal? gives null (100m + null is
        /// null), so totals need ?? 0 on each term.
        /// </summary>
        public Nullable<decimal> Other_Charge { get; set; }
        /// <summary>
        /// t_sgst and t_igst are strings, although t_cgst above is decimal?, so the three can't be
        /// summed without parsing.
        /// </summary>
        public string t_sgst { get; set; }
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
        /// From here the amounts are double?; a sum over them is null if any single term is null.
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
        /// <summary>
        /// Int?, unlike PayDtls.CrDay, which is a plain int; copying one into the other needs a
        /// fallback such as ?? 0.
        /// </summary>
        public Nullable<int> t_crdt { get; set; }
        public Nullable<double> t_pamt { get; set; }
        public Nullable<double> t_pamd { get; set; }
        public string t_inrk { get; set; }
        /// <summary>
        /// t_ipsd, t_iped, t_pidt, t_shdt, t_trdt and t_rcdo are DateTime?, while t_podt, t_radt,
        /// t_acdt and t_ewdt are strings whose format nothing here checks.
        /// </summary>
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
        /// <summary>
        /// Int? beside the text t_ercd; for a null t_eror, t_eror == 0 is false, so null and 0 are
        /// not treated alike.
        /// </summary>
        public Nullable<int> t_eror { get; set; }
        public string t_ercd { get; set; }
        public Nullable<int> t_Refcntd { get; set; }
        public Nullable<int> t_Refcntu { get; set; }
        public string t_scst { get; set; }
    }
}
