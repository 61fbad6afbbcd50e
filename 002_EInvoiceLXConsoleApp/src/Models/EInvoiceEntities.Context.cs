namespace EInvoice.Models
{
    using System.Data.Entity;
    
    public partial class EInvoiceEntities : DbContext
    {
    }
}
