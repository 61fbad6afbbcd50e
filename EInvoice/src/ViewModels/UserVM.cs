namespace EInvoice.ViewModels
{
    /// <summary>
    /// A user of the user contract (IUser); nothing here reads or writes its members yet.
    /// </summary>
    public class UserVM
    {
    }
}
