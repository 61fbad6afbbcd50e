/*
 * Shapes replies carrying a status, error and info text, and an AuthResponse whose Data starts as
 * a new instance, so it is never null unless replaced. AuthMingleResponse holds an access_token
 * and its expires_in count.
 */
namespace EInvoice.Models
{
    public class AttribDtls
    {
        public string Nm { get; set; }
        public string Val { get; set; }
    }

    public class ResponsePayLoad
    {
        public int Status { get; set; }
        public string ErrorDetails { get; set; }
        public string InfoDtls { get; set; }
        public AuthResponse Data { get; set; }
    }

    public class AuthResponse
    {
        public Data Data { get; set; } = new Data();
    }

    public class AuthMingleResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}
