/*
 * Stores one Request and Response text pair with a required Date.
 */
namespace EInvoice.Models
{
    using System;
    
    public class MingleApiResponse
    {
        public int Id { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        public System.DateTime Date { get; set; }
    }
}
