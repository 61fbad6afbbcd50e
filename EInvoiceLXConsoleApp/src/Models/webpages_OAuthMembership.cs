/*
 * Links an external Provider and ProviderUserId pair to a UserId.
 */
namespace EInvoice.Models
{
    public class webpages_OAuthMembership
    {
        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public int UserId { get; set; }
    }
}
