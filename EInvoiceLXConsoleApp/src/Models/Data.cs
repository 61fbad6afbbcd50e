/*
 * Holds AuthToken, Sek and TokenExpiry as strings; nothing here parses TokenExpiry.
 */
namespace EInvoice.Models
{
    public class Data
    {
        public string AuthToken { get; set; }
        public string Sek { get; set; }
        public string TokenExpiry { get; set; }
    }
}
