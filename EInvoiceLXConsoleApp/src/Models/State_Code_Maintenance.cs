/*
 * Pairs a state code string with its state name.
 */
namespace EInvoice.Models
{
    public class State_Code_Maintenance
    {
        public string State_Code { get; set; }
        public string State_Name { get; set; }
    }
}
