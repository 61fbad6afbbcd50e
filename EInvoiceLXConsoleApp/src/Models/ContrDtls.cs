/*
 * Reference fields, all kept as strings, including RecAdvDt and PORefDt, so no date format is
 * checked here.
 */
namespace EInvoice.Models
{
    public class ContrDtls
    {
        public string RecAdvRefr { get; set; }
        public string RecAdvDt { get; set; }
        public string TendRefr { get; set; }
        public string ContrRefr { get; set; }
        public string ExtRefr { get; set; }
        public string ProjRefr { get; set; }
        public string PORefr { get; set; }
        public string PORefDt { get; set; }
    }
}
