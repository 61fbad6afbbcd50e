/*
 * An Entity Framework 6 context that opens the database named by the EInvoiceEntities connection
 * string. Callers query and save the models in this namespace through its DbSets. The mapping must
 * come from designer model metadata rather than from these classes, which is why OnModelCreating
 * refuses to run.
 */
namespace EInvoice.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class EInvoiceEntities : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework look the string up in the application config file
        /// and throw if the entry is absent.
        /// </summary>
        public EInvoiceEntities()
            : base("name=EInvoiceEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when building a model by Code First. Throwing stops
            // that, so the connection string must carry the designer model metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// The DbSets are virtual so tests or derived contexts can override them.
        /// </summary>
        public virtual DbSet<ASNResponse> ASNResponses { get; set; }
        public virtual DbSet<Authentication> Authentications { get; set; }
        public virtual DbSet<CompanyMaster> CompanyMasters { get; set; }
        public virtual DbSet<DigitalSignatureDocument> DigitalSignatureDocuments { get; set; }
        public virtual DbSet<Dispatch_Details> Dispatch_Details { get; set; }
        public virtual DbSet<ErpLogHistory> ErpLogHistories { get; set; }
        public virtual DbSet<ErrorDetail> ErrorDetails { get; set; }
        public virtual DbSet<InvoicePrefix> InvoicePrefixes { get; set; }
        public virtual DbSet<InvoiceSignedDocument> InvoiceSignedDocuments { get; set; }
        public virtual DbSet<MingleApiResponse> MingleApiResponses { get; set; }
        public virtual DbSet<ParameterConfiguration> ParameterConfigurations { get; set; }
        public virtual DbSet<State_Code_Maintenance> State_Code_Maintenance { get; set; }
        public virtual DbSet<Supplier> Suppliers { get; set; }
        public virtual DbSet<SellanexCustomerMaster> SellanexCustomerMasters { get; set; }
        public virtual DbSet<tcisli951110> tcisli951110 { get; set; }
        public virtual DbSet<tcisli952110> tcisli952110 { get; set; }
        public virtual DbSet<tcisli954110> tcisli954110 { get; set; }
        public virtual DbSet<UOM> UOMs { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserCompany> UserCompanies { get; set; }
        public virtual DbSet<webpages_Membership> webpages_Membership { get; set; }
        public virtual DbSet<webpages_OAuthMembership> webpages_OAuthMembership { get; set; }
        public virtual DbSet<webpages_Roles> webpages_Roles { get; set; }
        public virtual DbSet<webpages_UsersInRoles> webpages_UsersInRoles { get; set; }
        public virtual DbSet<Port_Code> Port_Code { get; set; }
    }
}
