/*
 * Pairs a company number with its description.
 */
namespace EInvoice.ViewModels
{
    public class CompanyMasterVM
    {
        public int Company { get; set; }
        public string Description { get; set; }
    }
}
