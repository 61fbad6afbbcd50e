/*
 * Each row pairs one UserId with one RoleId.
 */
namespace EInvoice.Models
{
    public class webpages_UsersInRoles
    {
        public int UserId { get; set; }
        public int RoleId { get; set; }
    }
}
