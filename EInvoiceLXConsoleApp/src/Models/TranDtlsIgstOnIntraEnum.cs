/*
 * Declares a two-member enum whose explicit values are 1 and 2.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace EInvoice.Models
{
    public enum TranDtlsIgstOnIntraEnum
    {
        /// <summary>
        /// An unset default value of 0 matches neither member.
        /// </summary>
        Y = 1,
        N = 2
    }
}
