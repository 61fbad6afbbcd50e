namespace EInvoice.Models
{
    /// <summary>
    /// The modules a user signs in to; the value is the module id its errors are logged under.
    /// </summary>
    public enum ModuleEnum
    {
        Lx = 110
    }
}
