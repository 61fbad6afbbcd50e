/*
 * Holds one named parameter value, grouped by ParameterID and TableName, as plain strings. Callers
 * must parse ParameterValue into any other type.
 */
namespace EInvoice.Models
{
    using System;
    
    public class ParameterConfiguration
    {
        public int SRID { get; set; }
        public string ParameterID { get; set; }
        public string TableName { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
        public string DetailNotes { get; set; }
        public System.DateTime CreateDate { get; set; }
    }
}
