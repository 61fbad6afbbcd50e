/*
 * Row type of a single table, with settable properties only. t_comp, t_docn, t_dodt and t_item
 * cannot hold null, while every numeric column from t_qnty on is double?.
 */
namespace EInvoice.Models
{
    using System;
    
    public class tcisli952110
    {
        /// <summary>
        /// A NULL in a non-nullable column such as t_comp or t_dodt makes reading the row fail
        /// instead of giving a default, so these columns must hold values.
        /// </summary>
        public int t_comp { get; set; }
        public string t_docn { get; set; }
        public System.DateTime t_dodt { get; set; }
        public int t_item { get; set; }
        public string t_itcd { get; set; }
        public string t_itdc { get; set; }
        public string t_iser { get; set; }
        public string t_hncd { get; set; }
        public string t_brcd { get; set; }
        public string t_uqcc { get; set; }
        public string t_oref { get; set; }
        public string t_ocon { get; set; }
        public string t_btnm { get; set; }
        public string t_btex { get; set; }
        public string t_bwrdt { get; set; }
        public string t_anoi { get; set; }
        public string t_avoi { get; set; }
        /// <summary>
        /// Sums over these columns propagate null: 2.0 + null is null, so apply GetValueOrDefault()
        /// or ?? 0 to each term.
        /// </summary>
        public Nullable<double> t_qnty { get; set; }
        public Nullable<double> t_fqty { get; set; }
        public Nullable<double> t_untp { get; set; }
        public Nullable<double> t_ttam { get; set; }
        public Nullable<double> t_itmd { get; set; }
        public Nullable<double> t_ptvl { get; set; }
        public Nullable<double> t_aamt { get; set; }
        public Nullable<double> t_gstr { get; set; }
        public Nullable<double> t_cgrp { get; set; }
        public Nullable<double> t_sgrp { get; set; }
        public Nullable<double> t_igrp { get; set; }
        public Nullable<double> t_cgst { get; set; }
        public Nullable<double> t_sgst { get; set; }
        public Nullable<double> t_igst { get; set; }
        public Nullable<double> t_cess { get; set; }
        public Nullable<double> t_cesa { get; set; }
        public Nullable<double> t_cesmt { get; set; }
        public Nullable<double> t_sces { get; set; }
        public Nullable<double> t_ssat { get; set; }
        public Nullable<double> t_ssna { get; set; }
        public Nullable<double> t_ochg { get; set; }
        public Nullable<double> t_tval { get; set; }
    }
}
