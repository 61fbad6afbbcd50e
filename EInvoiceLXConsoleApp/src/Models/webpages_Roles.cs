/*
 * A role's numeric RoleId with its RoleName.
 */
namespace EInvoice.Models
{
    public class webpages_Roles
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
    }
}
