/*
 * Pairs a unit code with its description text.
 */
namespace EInvoice.Models
{
    public class UOM
    {
        public string UnitCode { get; set; }
        public string UnitDesc { get; set; }
    }
}
