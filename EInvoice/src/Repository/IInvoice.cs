namespace EInvoice.Repository
{
    /// <summary>
    /// The invoice data layer's contract; its callers use the repository directly.
    /// </summary>
    interface IInvoice
    {
    }

}
