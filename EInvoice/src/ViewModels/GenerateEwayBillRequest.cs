using System;

namespace EInvoice.ViewModels
{
    /// <summary>
    /// Transport details applied to every invoice header whose t_hdri is in HDRIds.
    /// </summary>
    public class GenerateEwayBillRequest
    {
        public System.Collections.Generic.List<int> HDRIds { get; set; }
        public string TransId { get; set; }
        public string TransName { get; set; }
        public string TransMode { get; set; }
        public string Distance { get; set; }
        public string VehicleNumber { get; set; }
        public string TransDocNumber { get; set; }
        public Nullable<DateTime> TransDocDate { get; set; }
    }
}
