/*
 * Carries only t_comp and t_docn as plain, non-nullable values.
 */
namespace EInvoice.Models
{
    public class tcisli954110
    {
        public int t_comp { get; set; }
        public string t_docn { get; set; }
    }
}
