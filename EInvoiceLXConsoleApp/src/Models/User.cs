/*
 * A user row; SignIn looks a user up by UserCode and keeps its Email.
 */
namespace EInvoice.Models
{
    public class User
    {
        public int UserId { get; set; }
        public string UserCode { get; set; }
        public string Email { get; set; }
    }
}
