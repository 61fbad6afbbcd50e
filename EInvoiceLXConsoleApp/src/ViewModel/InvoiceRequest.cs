/*
 * Defines the JSON shapes of the portal's requests and replies. InvoiceRequest nests one object
 * per section, with ItemList and AddlDocDtls as lists, and each Item carries its own BchDtls and
 * AttribDtls list. EWayBillRequest and Auth are separate request bodies, and GenerateIRNResponse
 * and GenerateEWayBillResponse receive the replies. Numeric fields are plain int or double, so an
 * unset one holds 0 rather than null, while string, list and nested-object fields stay null until
 * set.
 */
using System.Collections.Generic;
using EInvoice.Models;

namespace EInvoiceLXConsoleApp.ViewModel
{
    /// <summary>
    /// Request body of the portal's IRN registration; serialised as it stands.
    /// </summary>
    public class InvoiceRequest
    {
        /// <summary>
        /// Free text; nothing here checks it against the portal's schema.
        /// </summary>
        public string Version { get; set; }
        public TranDtls TranDtls { get; set; }
        public DocDtls DocDtls { get; set; }
        public SellerDtls SellerDtls { get; set; }
        public BuyerDtls BuyerDtls { get; set; }
        public DispDtls DispDtls { get; set; }
        public ShipDtls ShipDtls { get; set; }
        /// <summary>
        /// Stays null until assigned, which is not the same as an empty list; create it before
        /// adding items.
        /// </summary>
        public List<Item> ItemList { get; set; }
        public ValDtls ValDtls { get; set; }
        public PayDtls PayDtls { get; set; }
        public RefDtls RefDtls { get; set; }
        /// <summary>
        /// AddlDocDtls has no members, so each entry carries no data.
        /// </summary>
        public List<AddlDocDtls> AddlDocDtls { get; set; }
        public ExpDtls ExpDtls { get; set; }
        public EwbDtls EwbDtls { get; set; }
    }

    public class TranDtls
    {
        public string TaxSch { get; set; }
        public string SupTyp { get; set; }
        public string RegRev { get; set; }
        public string EcmGstin { get; set; }
        /// <summary>
        /// Text, not bool, so whatever string the caller sets is sent as it is.
        /// </summary>
        public string IgstOnIntra { get; set; }
    }

    public class DocDtls
    {
        public string Typ { get; set; }
        public string No { get; set; }
        /// <summary>
        /// A string, so the date's format is set by whoever fills it, not by this type.
        /// </summary>
        public string Dt { get; set; }
    }

    public class SellerDtls
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        /// <summary>
        /// An int, so a missing pin reads as 0, and parsing a text pin drops leading zeros
        /// (int.Parse("012345") gives 12345); BuyerDtls, DispDtls, ShipDtls and ExpShipDtls do the
        /// same.
        /// </summary>
        public int Pin { get; set; }
        public string Stcd { get; set; }
        public string Ph { get; set; }
        public string Em { get; set; }
    }

    public class BuyerDtls
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        /// <summary>
        /// Pos exists only on BuyerDtls; none of the other parties has it.
        /// </summary>
        public string Pos { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int Pin { get; set; }
        public string Stcd { get; set; }
        public string Ph { get; set; }
        public string Em { get; set; }
    }

    public class DispDtls
    {
        public string Nm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int Pin { get; set; }
        public string Stcd { get; set; }
    }

    public class ShipDtls
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int Pin { get; set; }
        public string Stcd { get; set; }
    }

    public class Item
    {
        public string SlNo { get; set; }
        public string PrdDesc { get; set; }
        /// <summary>
        /// A string flag rather than a bool.
        /// </summary>
        public string IsServc { get; set; }
        public string HsnCd { get; set; }
        public string Barcde { get; set; }
        /// <summary>
        /// Item's amounts are plain double, so a double? source such as tcisli952110's columns
        /// needs a fallback; GetValueOrDefault() turns null into 0.
        /// </summary>
        public double Qty { get; set; }
        public double FreeQty { get; set; }
        public string Unit { get; set; }
        public double UnitPrice { get; set; }
        public double TotAmt { get; set; }
        public double Discount { get; set; }
        public double PreTaxVal { get; set; }
        public double AssAmt { get; set; }
        public double GstRt { get; set; }
        public double IgstAmt { get; set; }
        public double CgstAmt { get; set; }
        public double SgstAmt { get; set; }
        public double CesRt { get; set; }
        public double CesAmt { get; set; }
        public double CesNonAdvlAmt { get; set; }
        public double StateCesRt { get; set; }
        public double StateCesAmt { get; set; }
        public double StateCesNonAdvlAmt { get; set; }
        public double OthChrg { get; set; }
        public double TotItemVal { get; set; }
        public string OrdLineRef { get; set; }
        public string OrgCntry { get; set; }
        /// <summary>
        /// Stays null unless set, and AttribDtls likewise starts as null, not as an empty list.
        /// </summary>
        public BchDtls BchDtls { get; set; }
        public List<AttribDtls> AttribDtls { get; set; }
    }

    public class BchDtls
    {
        public string Nm { get; set; }
        public string ExpDt { get; set; }
        public string WrDt { get; set; }
    }

    public class ValDtls
    {
        /// <summary>
        /// These totals have no link to ItemList, and nothing here sums the items into them, so
        /// AssVal and the rest must be set by the caller.
        /// </summary>
        public double AssVal { get; set; }
        public double CgstVal { get; set; }
        public double SgstVal { get; set; }
        public double IgstVal { get; set; }
        public double CesVal { get; set; }
        public double StCesVal { get; set; }
        public double Discount { get; set; }
        public double OthChrg { get; set; }
        public double RndOffAmt { get; set; }
        public double TotInvVal { get; set; }
        public double TotInvValFc { get; set; }
    }

    public class PayDtls
    {
        public string Nm { get; set; }
        public string AccDet { get; set; }
        public string Mode { get; set; }
        public string FinInsBr { get; set; }
        public string PayTerm { get; set; }
        public string PayInstr { get; set; }
        public string CrTrn { get; set; }
        public string DirDr { get; set; }
        /// <summary>
        /// An int, so it holds whole numbers only and is 0 when unset.
        /// </summary>
        public int CrDay { get; set; }
        public double PaidAmt { get; set; }
        public double PaymtDue { get; set; }
    }

    public class AddlDocDtls
    {
    }

    public class ExpDtls
    {
        public string ShipBNo { get; set; }
        public string ShipBDt { get; set; }
        public string Port { get; set; }
        public string RefClm { get; set; }
        public string ForCur { get; set; }
        public string CntCode { get; set; }
    }

    public class EwbDtls
    {
        public string TransId { get; set; }
        public string TransName { get; set; }
        public string TransMode { get; set; }
        /// <summary>
        /// An int here, while GenerateEwayBillRequest.Distance is a string, so filling it needs
        /// int.Parse or TryParse: "120" gives 120, and "abc" fails.
        /// </summary>
        public int Distance { get; set; }
        public string TransDocNo { get; set; }
        /// <summary>
        /// A string, while GenerateEwayBillRequest.TransDocDate is DateTime?, so the date must be
        /// formatted, and a null date has to be handled first.
        /// </summary>
        public string TransDocDt { get; set; }
        public string VehNo { get; set; }
        public string VehType { get; set; }
    }

    /// <summary>
    /// Request body of the portal's e-way bill generation by IRN.
    /// </summary>
    public class EWayBillRequest
    {
        public string Irn { get; set; }
        public int Distance { get; set; }
        public string TransMode { get; set; }
        public string TransId { get; set; }
        public string TransName { get; set; }
        /// <summary>
        /// Named TrnDocDt and TrnDocNo here, not TransDocDt and TransDocNo as in EwbDtls, so values
        /// can't be copied across by matching names.
        /// </summary>
        public string TrnDocDt { get; set; }
        public string TrnDocNo { get; set; }
        public string VehNo { get; set; }
        public string VehType { get; set; }
        public ExpShipDtls ExpShipDtls { get; set; }
    }

    public class ExpShipDtls
    {
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public int Pin { get; set; }
        public string Stcd { get; set; }
    }

    /// <summary>
    /// Decrypted reply of the IRN registration.
    /// </summary>
    public class GenerateIRNResponse
    {
        public string AckNo { get; set; }
        public string AckDt { get; set; }
        /// <summary>
        /// Irn, AckNo and AckDt all arrive as strings, and nothing here parses them.
        /// </summary>
        public string Irn { get; set; }
        public string SignedQRCode { get; set; }
        public string Status { get; set; }
    }

    public class GenerateEWayBillResponse
    {
        /// <summary>
        /// All strings, EwbValidTill included, so any comparison of expiry needs parsing first.
        /// </summary>
        public string EwbNo { get; set; }
        public string EwbDt { get; set; }
        public string EwbValidTill { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// Login payload of the portal's auth call, RSA-encrypted with the portal's public key.
    /// </summary>
    public class Auth
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AppKey { get; set; }
        /// <summary>
        /// False unless set.
        /// </summary>
        public bool ForceRefreshAccessToken { get; set; }
    }
}
