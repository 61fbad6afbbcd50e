/*
 * A membership row reduced to its UserId.
 */
namespace EInvoice.Models
{
    public class webpages_Membership
    {
        public int UserId { get; set; }
    }
}
