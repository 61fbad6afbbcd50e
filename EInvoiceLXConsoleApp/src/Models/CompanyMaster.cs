/*
 * Holds a company row with two self-referencing CompanyMaster links and a UserCompany collection,
 * all virtual so Entity Framework can lazy-load them.
 */
namespace EInvoice.Models
{
    using System;
    using System.Collections.Generic;
    
    public class CompanyMaster
    {
        public CompanyMaster()
        {
            // Starting with an empty HashSet lets a new company take UserCompany items before
            // anything is loaded.
            this.UserCompanies = new HashSet<UserCompany>();
        }
    
        public int Company { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
    
        public virtual CompanyMaster CompanyMaster1 { get; set; }
        public virtual CompanyMaster CompanyMaster2 { get; set; }
        public virtual ICollection<UserCompany> UserCompanies { get; set; }
    }
}
