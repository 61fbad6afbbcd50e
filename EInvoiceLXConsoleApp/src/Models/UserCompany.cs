/*
 * Links a UserId to a Company number and carries that company's CompanyMaster as a navigation.
 */
namespace EInvoice.Models
{
    public class UserCompany
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int Company { get; set; }
        public virtual CompanyMaster CompanyMaster { get; set; }
    }
}
