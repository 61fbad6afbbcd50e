/*
 * Builds printable HTML for invoices and e-way bills, reads and updates invoice header and line
 * rows, lists invoices through paged stored procedures, and sends ASN requests to a remote service
 * using a cached auth token. The methods that touch the database each open their own
 * EInvoiceEntities context inside a using block, so no tracked entity outlives a call. The only
 * instance state is the two word tables used to spell amounts. Request-wide inputs come from
 * static App_Code.Utility members (ModuleId, CompanyCode, UserCode, EmailId) and from
 * HttpContext.Current, so the printing methods need a live web request. Printing fills
 * square-bracket placeholders in a template supplied by the caller, and some replacements must run
 * in order because the fragments they insert carry more placeholders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using EInvoice.ViewModels;
using QRCoder;
using System.Data.Entity.SqlServer;
using EInvoice.App_Code;
using System.Data.Entity.Core.Objects;
using System.Net;
using EInvoice.Models;
using System.Drawing;
using ZXing;
using ZXing.QrCode;
using ZXing.PDF417;
using AuthResponse = EInvoice.ViewModels.AuthResponse;

namespace EInvoice.Repository
{
    /// <summary>
    /// Implements IInvoice. The state that links calls lives in the database, not in the instance:
    /// print counters on the invoice header, the cached auth token row, and the ASN response rows
    /// that later decide the IsSellanex flag.
    /// </summary>
    public class InvoiceRepository : IInvoice
    {
        #region Property
        /// <summary>
        /// Words for 0 through 19, indexed directly by value. ConvertWord also uses this table for
        /// the hundreds digit (1 to 9), so the order must stay as it is. A negative index throws
        /// IndexOutOfRangeException, which ConvertNumbertoWords turns into an empty string.
        /// </summary>
        string[] units = new string[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        /// <summary>
        /// Indexed by the tens digit of a value from 20 to 99. Entries 0 and 1 are blank and never
        /// read, because values below 20 return from units first. For 47, tens[4] gives "Forty" and
        /// the remainder 7 is spelled as "Seven".
        /// </summary>
        string[] tens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
        #endregion

        #region Private Methods

        /// <summary>
        /// Encodes a bitmap as PNG bytes in memory. The caller keeps ownership of the Bitmap and
        /// disposes it. Only the MemoryStream is disposed here, after ToArray has copied its buffer
        /// into a new array.
        /// </summary>
        private byte[] BitmapToBytesCode(Bitmap image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Spells an amount in rupees and paise for the printed invoice. The whole part is the
        /// truncated value. The paise are the fractional part multiplied by 100 and rounded, and
        /// both parts are spelled by ConvertWord. When the rounded paise are zero, the paise clause
        /// is left out. Any exception yields an empty string instead of propagating, so the invoice
        /// still renders with a blank words cell.
        /// </summary>
        private string ConvertNumbertoWords(double amount)
        {
            try
            {
                var numberInTheUnitsPlace = (long)amount;
                // Worked example: 1234.5 gives 1234 whole and Math.Round(0.5 * 100) = 50 paise,
                // producing "One Thousand  Two Hundred Thirty Four Rupee And Fifty Paise Only."
                // The double space comes from the thousand separator in ConvertWord. For 300.00
                // the paise are 0 and the result is "Three Hundred Rupee Only."
                var decimalValue = (long)Math.Round((amount - numberInTheUnitsPlace) * 100);
                if (decimalValue == 0)
                {
                    return ConvertWord(numberInTheUnitsPlace) + " Rupee Only.";
                }
                else
                {
                    return ConvertWord(numberInTheUnitsPlace) + " Rupee And " + ConvertWord(decimalValue) + " Paise Only.";
                }
            }
            catch (Exception)
            {
            }
            // Reached only through the catch block. For -5.5, the cast gives -5, and
            // ConvertWord(-5) indexes units[-5], which throws and ends up here.
            return "";
        }
        /// <summary>
        /// Spells a non-negative whole number in Indian grouping. The bands are: hundreds below
        /// 1,000; thousands below 100,000; lakhs below 10,000,000; crores below 1,000,000,000; and
        /// arabs above that. Each band spells its leading part recursively and spells the remainder
        /// only when it is non-zero. Example: 123456 falls in the lakh band as ConvertWord(1) + "
        /// Lakh " + " " + ConvertWord(23456), which gives "One Lakh  Twenty Three Thousand  Four
        /// Hundred Fifty Six".
        /// </summary>
        public string ConvertWord(long i)
        {
            if (i < 20)
                return units[i];

            if (i < 100)
                return tens[i / 10] + ((i % 10 > 0) ? " " + ConvertWord(i % 10) : "");

            // The hundreds digit is at most 9 here, so units is read directly instead of
            // recursing. For 305 this gives "Three Hundred" followed by " Five".
            if (i < 1000)
                return units[i / 100] + " Hundred" + ((i % 100 > 0) ? " " + ConvertWord(i % 100) : "");

            if (i < 100000)
                return ConvertWord(i / 1000) + " Thousand " + ((i % 1000 > 0) ? " " + ConvertWord(i % 1000) : "");

            if (i < 10000000)
                return ConvertWord(i / 100000) + " Lakh " + ((i % 100000 > 0) ? " " + ConvertWord(i % 100000) : "");

            if (i < 1000000000)
                return ConvertWord(i / 10000000) + " Crore " + ((i % 10000000 > 0) ? " " + ConvertWord(i % 10000000) : "");

            // There is no band above arab. Larger values spell the quotient i / 1000000000 with
            // the lower bands, so 2,000,000,000,000 reads as "Two Thousand  Arab ".
            return ConvertWord(i / 1000000000) + " Arab " + ((i % 1000000000 > 0) ? " " + ConvertWord(i % 1000000000) : "");
        }
        public bool IsNeededEngine(string invoiceNum)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var invoice = context.tcisli951110?.FirstOrDefault(x => x.t_dcno == invoiceNum);
                return false;
            }
        }
        /// <summary>
        /// Fills an e-way bill print template. The two header image placeholders are always
        /// replaced. The invoice fields, the QR image and the print counter are handled only for
        /// ModuleEnum.Lx; for other modules the remaining placeholders are returned unchanged. The
        /// header is found by document number alone, so when several headers share a number the
        /// first row returned is used.
        /// </summary>
        public string GenerateEwayBillPrint(string invoiceNum, string htmlContent)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                // The absolute URL is rebuilt from the scheme and authority of the current
                // request, so the page loads the image from the host that served it. This needs
                // HttpContext.Current and cannot run outside a web request.
                htmlContent = htmlContent.Replace("[LeftPath]", HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Content/Documents/satyamevjayte.PNG");
                htmlContent = htmlContent.Replace("[RightPath]", HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Content/Documents/nationtexmarket.PNG");
                // The branch depends on the static Utility.ModuleId, not on anything stored on the
                // invoice.
                if (App_Code.Utility.ModuleId == ModuleEnum.Lx)
                {
                    var invoice = context.tcisli951110.FirstOrDefault(x => x.t_dcno == invoiceNum);
                    // The header from FirstOrDefault is dereferenced here, so an unknown document
                    // number throws NullReferenceException before any field is filled. The
                    // increment is written only by the SaveChanges after this block.
                    invoice.PrintedEwayBillCount = invoice.PrintedEwayBillCount + 1;
                    // Lines are selected by document number and the header's document date. The
                    // company code is not part of this filter.
                    var invoiceItems = context.tcisli952110.Where(x => x.t_docn == invoiceNum && x.t_dodt == invoice.t_dcdt).ToList();
                    // The QR payload joins the e-way bill number, the supplier GSTIN and the e-way
                    // bill date with "/". GetGraphic(20) draws 20 pixels per QR module. The bitmap
                    // is disposed as soon as its PNG bytes are embedded as a base64 data URI.
                    using (var qrCodeImage = new QRCoder.QRCode(new QRCodeGenerator().CreateQrCode(invoice?.t_ewno + "/" + invoice?.t_sgst + "/" + invoice?.t_ewdt, QRCodeGenerator.ECCLevel.Q)).GetGraphic(20))
                        htmlContent = htmlContent.Replace("[QRCode]", String.Format("data:image/png;base64,{0}", Convert.ToBase64String(BitmapToBytesCode(qrCodeImage))));
                    // Text fields go through HttpUtility.HtmlEncode, so characters such as < or &
                    // in stored values are written as entities rather than markup. The formatted
                    // date and numeric fields below are inserted without encoding.
                    htmlContent = htmlContent.Replace("[EwayBillNo]", HttpUtility.HtmlEncode(invoice?.t_ewno));
                    htmlContent = htmlContent.Replace("[EwayBillDate]", HttpUtility.HtmlEncode(invoice?.t_ewdt));
                    htmlContent = htmlContent.Replace("[GeneratedBy]", HttpUtility.HtmlEncode(invoice?.t_sgst + " - " + invoice?.t_slna));
                    htmlContent = htmlContent.Replace("[ValidFrom]", HttpUtility.HtmlEncode(invoice?.t_ewdt));
                    htmlContent = htmlContent.Replace("[ValidUntil]", HttpUtility.HtmlEncode(invoice?.t_ewvl));
                    htmlContent = htmlContent.Replace("[GSTINofSupplier]", HttpUtility.HtmlEncode(invoice?.t_sgst));
                    htmlContent = htmlContent.Replace("[PlaceofDispatch]", HttpUtility.HtmlEncode(invoice?.t_dilo));
                    htmlContent = htmlContent.Replace("[GSTINofRecipient]", HttpUtility.HtmlEncode(invoice?.t_bgst));
                    htmlContent = htmlContent.Replace("[PlaceofDelivery]", HttpUtility.HtmlEncode(invoice?.t_bylc));
                    htmlContent = htmlContent.Replace("[DocumentNo]", HttpUtility.HtmlEncode(invoice?.t_dcno));
                    htmlContent = htmlContent.Replace("[DocumentDate]", invoice?.t_dcdt.ToString("dd/MM/yyyy"));
                    htmlContent = htmlContent.Replace("[TransactionType]", HttpUtility.HtmlEncode(invoice?.t_modp));
                    htmlContent = htmlContent.Replace("[ValueofGoods]", invoice?.t_tavl.ToString());
                    // Every selected line adds its HSN code, duplicates included, joined with ",
                    // ". Two lines with the same code show it twice.
                    htmlContent = htmlContent.Replace("[HSNCode]", HttpUtility.HtmlEncode(string.Join(", ", invoiceItems.Select(x => x.t_hncd).ToList())));
                    // This placeholder and the last two receive fixed text instead of invoice
                    // data.
                    htmlContent = htmlContent.Replace("[ReasonforTransportation]", "Outward - Supply");
                    htmlContent = htmlContent.Replace("[Transporter]", HttpUtility.HtmlEncode(String.Format("{0} & {1}", invoice?.t_trid, invoice?.t_trsm)));
                    // ToString on the mode is called without "?.". If this branch gets this far, invoice
                    // is already known to be non-null.
                    htmlContent = htmlContent.Replace("[Mode]", HttpUtility.HtmlEncode(invoice?.t_trmd.ToString()));
                    htmlContent = htmlContent.Replace("[VehicleTransDocNoDate]", HttpUtility.HtmlEncode(String.Format("{0} / {1} & {2}", invoice?.t_vhno, invoice?.t_trdc, invoice?.t_trdt)));
                    htmlContent = htmlContent.Replace("[From]", HttpUtility.HtmlEncode(invoice?.t_trsm));
                    htmlContent = htmlContent.Replace("[EnteredDate]", invoice?.t_dcdt.ToString("dd/MM/yyyy"));
                    htmlContent = htmlContent.Replace("[EnteredBy]", HttpUtility.HtmlEncode(invoice?.t_sgst));
                    htmlContent = htmlContent.Replace("[CEWBNo]", "-");
                    htmlContent = htmlContent.Replace("[MultiVehInfo]", "-");
                }

                // Runs for every module. On the Lx path it writes the incremented
                // PrintedEwayBillCount; otherwise this method has changed nothing in the context.
                context.SaveChanges();
            }

            return htmlContent;
        }
        /// <summary>
        /// Links a stored file to an invoice by inserting an InvoiceSignedDocument row keyed by
        /// company, document number and date. Every call inserts a new row and checks no existing
        /// one. GetFileName returns whichever row the InvoiceSignedDocumentGet procedure yields
        /// first.
        /// </summary>
        public void SetFileName(string fileName,string invoiceNum, DateTime invoiceDate, int companyCode)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                context.InvoiceSignedDocuments.Add(new InvoiceSignedDocument()
                {
                    t_comp=companyCode,
                    t_dcdt = invoiceDate,
                    t_dcno=invoiceNum,
                    FileName=fileName
                });
                context.SaveChanges();
            }
        }
        /// <summary>
        /// Reads the signed-document file name through the InvoiceSignedDocumentGet stored
        /// procedure and takes the first result row. Returns null when the procedure yields no
        /// rows, so callers must handle a missing name.
        /// </summary>
        public string GetFileName(string invoiceNum, DateTime invoiceDate, int companyCode)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var file = context.InvoiceSignedDocumentGet(companyCode, invoiceNum, invoiceDate).FirstOrDefault();
                return file?.FileName;
            }
        }
        /// <summary>
        /// Loads an invoice header and one of its line rows by the full key of document number,
        /// date and company. First throws InvalidOperationException when either row is missing.
        /// Only the first matching line is returned, and UpdateASNDetails writes back to the first
        /// line it finds with the same key.
        /// </summary>
        public Tuple<tcisli951110,tcisli952110> GetASNDetails(string invoiceNum, DateTime invoiceDate, int companyCode)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var head = context.tcisli951110.First(x => x.t_dcno == invoiceNum && x.t_dcdt== invoiceDate && x.t_comp == companyCode);
                var item = context.tcisli952110.First(x => x.t_docn == invoiceNum && x.t_dodt == invoiceDate && x.t_comp == companyCode);

                return new Tuple<tcisli951110, tcisli952110>(head, item);
            }
        }
        /// <summary>
        /// Copies t_vrpo, t_pref, t_tref, t_podt and t_vhno from model1, and t_ptvl and t_ttam from
        /// model2, onto rows freshly loaded and tracked in this context. Only those columns change;
        /// other stored data is left as it is. Both lookups use First and throw when nothing
        /// matches.
        /// </summary>
        public void UpdateASNDetails(tcisli951110 model1, tcisli952110 model2)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var head = context.tcisli951110.First(x => x.t_dcno == model1.t_dcno && x.t_dcdt == model1.t_dcdt && x.t_comp == model1.t_comp);
                head.t_vrpo = model1.t_vrpo;
                head.t_pref = model1.t_pref;
                head.t_tref = model1.t_tref;
                head.t_podt = model1.t_podt;
                head.t_vhno = model1.t_vhno;
                // The header is saved before the line is looked up. If the line lookup throws, the
                // header changes are already committed and stay.
                context.SaveChanges();

                // The line is found with the key from model1. The key fields on model2 are not
                // read, only its two amount values.
                var item = context.tcisli952110.First(x => x.t_docn == model1.t_dcno && x.t_dodt == model1.t_dcdt && x.t_comp == model1.t_comp);
                item.t_ptvl = model2.t_ptvl;
                item.t_ttam = model2.t_ttam;
                context.SaveChanges();
            }
        }
        /// <summary>
        /// Writes the transport fields from model1 onto the header matching its document number,
        /// date and company, and sets IsEwayBillUpdated, all in a single SaveChanges. First throws
        /// when no header matches.
        /// </summary>
        public void UpdateEwayBillDetails(tcisli951110 model1)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var head = context.tcisli951110.First(x => x.t_dcno == model1.t_dcno && x.t_dcdt == model1.t_dcdt && x.t_comp == model1.t_comp);
                head.t_trid = model1.t_trid;
                head.t_trsm = model1.t_trsm;
                head.t_vhty = model1.t_vhty;
                head.t_trdc = model1.t_trdc;
                head.t_trdt = model1.t_trdt;
                head.t_vhno = model1.t_vhno;
                head.t_trmd = model1.t_trmd;
                head.t_dist = model1.t_dist;
                // Set on every call, even when the incoming values equal the stored ones.
                head.IsEwayBillUpdated = true;
                context.SaveChanges();
            }
        }
        /// <summary>
        /// Builds the JSON body of an ASN create request from the header and its first matching
        /// line, and attaches the given bytes as base64. It returns the serialized string and sends
        /// nothing. Both rows come from FirstOrDefault and are then dereferenced, so a key with no
        /// header or no line throws NullReferenceException. Null bytes make Convert.ToBase64String
        /// throw ArgumentNullException. Inv_No drops the first 8 characters of the number, so a
        /// shorter number throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetASNGenerateRequestDate(string invoiceNum, DateTime invoiceDate, int companyCode, byte[] bytes)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var head = context.tcisli951110.FirstOrDefault(x => x.t_dcno == invoiceNum && x.t_dcdt == invoiceDate && x.t_comp == companyCode);
                var item = context.tcisli952110.FirstOrDefault(x => x.t_docn == invoiceNum && x.t_dodt == invoiceDate && x.t_comp == companyCode);

                // Numeric fields follow one rule: null or zero becomes an empty string; any other
                // value is rounded to two decimals and converted with the current culture. For
                // example, t_ptvl 12.3456 becomes "12.35" under a culture with a decimal point.
                // t_qnty is converted without rounding, SlNo is fixed, and the invoice date is
                // written as dd.MM.yyyy.
                var req = new ASNCreateRequest()
                {
                    PORefr = head.t_vrpo,
                    SlNo = "10",
                    Qty = item.t_qnty == 0 || item.t_qnty == null ? "" : item.t_qnty.ToString(),
                    Inv_No = invoiceNum.Substring(8),
                    Inv_Dt = invoiceDate.ToString("dd.MM.yyyy"),
                    UnitPrice = item.t_ptvl == 0 || item.t_ptvl == null ? "" : Math.Round((double)item.t_ptvl, 2).ToString(),
                    NetUnitPrice = item.t_untp == 0 || item.t_untp == null ? "" : Math.Round((double)item.t_untp, 2).ToString(),
                    TotAmt = item.t_ttam == 0 || item.t_ttam == null ? "" : Math.Round((double)item.t_ttam, 2).ToString(),
                    AssAmt = head.t_tavl == 0 || head.t_tavl == null ? "" : Math.Round((double)head.t_tavl, 2).ToString(),
                    SgstVal = item.t_sgst == 0 || item.t_sgst == null ? "" : Math.Round((double)item.t_sgst, 2).ToString(),
                    CgstVal = item.t_cgst == 0 || item.t_cgst == null ? "" : Math.Round((double)item.t_cgst, 2).ToString(),
                    IgstVal = item.t_igst == 0 || item.t_igst == null ? "" : Math.Round((double)item.t_igst, 2).ToString(),
                    SGstRt = item.t_sgrp == 0 || item.t_sgrp == null ? "" : Math.Round((double)item.t_sgrp, 2).ToString(),
                    CGstRt = item.t_cgrp == 0 || item.t_cgrp == null ? "" : Math.Round((double)item.t_cgrp, 2).ToString(),
                    IGstRt = item.t_igrp == 0 || item.t_igrp == null ? "" : Math.Round((double)item.t_igrp, 2).ToString(),
                    TotItemVal = head.t_tinv == 0 || head.t_tinv == null ? "" : Math.Round((double)head.t_tinv, 2).ToString(),
                    ForCur = head.t_frcr,
                    Sup_Gstin = head.t_sgst,
                    VehNo = head.t_vhno,
                    Part_Rev = head.t_tref,
                    Buy_Gstin = head.t_bgst,
                    Irn = head.t_irnn,
                    file = Convert.ToBase64String(bytes)
                };
                // JavaScriptSerializer writes the public properties of ASNCreateRequest under
                // their C# names, so renaming a property changes the JSON key.
                return new JavaScriptSerializer().Serialize(req);
            }
        }
        /// <summary>
        /// Fills the invoice print template and returns the HTML, or returns null when the Lx
        /// header is missing. The logo and a barcode image wrapper are inserted for every module
        /// before any lookup. On the Lx path the method can increment print counters, and it embeds
        /// the stored QR payload, a Code 128 barcode and a PDF417 symbol as base64 PNGs. It also
        /// replaces the header placeholders and builds the line table with its totals and the
        /// amount in words.
        /// </summary>
        public string GenerateHTML(string invoiceNum, DateTime invoiceDate, int companyCode, string htmlContent, int countType = 0)
        {
            // The logo file depends on whether the document number starts with "BTB". Numbers
            // shorter than three characters make Substring(0, 3) throw.
            htmlContent = htmlContent.Replace("[LogoPath]", HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Content/Documents/"+(invoiceNum.Substring(0, 3) == "BTB" ? "TTPBigLogo.png" : "WELLENIXLogo.png"));
            // Inserts an img tag whose src is the [BarCode] placeholder, so this must run before
            // the barcode replacement further down. On modules other than Lx, that inner
            // placeholder stays unreplaced.
            htmlContent = htmlContent.Replace("[BarCodeImage]", "<div style='float:right;'><img src='[BarCode]' style='width:200px;height:60px;' /></div>");

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
               var item1 =  context.ParameterConfigurations.ToList();
                var qrCodeGenerator = new QRCodeGenerator();
                // For modules other than Lx, the template is returned with only the logo and the
                // barcode wrapper inserted.
                if (App_Code.Utility.ModuleId == ModuleEnum.Lx)
                {
                    var invoice = context.tcisli951110.FirstOrDefault(x => x.t_dcno == invoiceNum && x.t_dcdt == invoiceDate && x.t_comp == companyCode);
                    // A missing header, or one whose document number is blank, returns null
                    // instead of a half-filled page. Callers must test for null.
                    if (invoice == null || String.IsNullOrWhiteSpace(invoice.t_dcno))
                    {
                        return null;
                    }
                    // Lines are ordered by t_iser and then by t_item, which fixes the row order of
                    // the printed table.
                    var invoiceItems = context.tcisli952110.Where(x => x.t_docn == invoiceNum && x.t_dodt == invoiceDate && x.t_comp == companyCode).OrderBy(x => x.t_iser).ThenBy(x => x.t_item).ToList();
                    // countType 0 leaves the counters alone. 1 adds one to PrintedCount. 2 adds
                    // one to both PrintedSignedInvoiceCount and PrintedCount. The counter is saved
                    // before rendering, so an exception later in this method still leaves the
                    // increment stored.
                    if(countType == 1)
                    {
                        invoice.PrintedCount = invoice.PrintedCount+1;
                        context.SaveChanges();
                    }
                    else if(countType == 2)
                    {
                        invoice.PrintedSignedInvoiceCount = invoice.PrintedSignedInvoiceCount+1;
                        invoice.PrintedCount = invoice.PrintedCount + 1;
                        context.SaveChanges();
                    }
                    // The QR image is built only when a stored QR payload exists; otherwise
                    // [QRCode] remains in the HTML. The stored text is encoded unchanged at error
                    // correction level Q, with 22 pixels per module.
                    if (!String.IsNullOrEmpty(invoice.t_qrcode))
                    {
                        using (var generatorGraphic = new QRCode(qrCodeGenerator.CreateQrCode(invoice.t_qrcode, QRCodeGenerator.ECCLevel.Q)).GetGraphic(22))
                            htmlContent = htmlContent.Replace("[QRCode]", String.Format("data:image/png;base64,{0}", Convert.ToBase64String(BitmapToBytesCode(generatorGraphic))));
                    }

                    // Code 128 bitmap, 300 by 100 pixels with a 10-pixel margin. It fills the
                    // [BarCode] src inserted earlier.
                    BarcodeWriter writer = new BarcodeWriter();
                    writer.Format = BarcodeFormat.CODE_128;
                    writer.Options = new ZXing.Common.EncodingOptions
                    {
                        Height = 100,
                        Width = 300,
                        Margin = 10
                    };

                    // The barcode text is the document number from index 4 onward with every "/"
                    // removed, so "ABCD12/34" encodes "1234". Numbers shorter than four characters
                    // make Substring throw.
                    using (Bitmap bitMap = writer.Write(invoiceNum.Substring(4).Replace("/", string.Empty)))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bitMap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            htmlContent = htmlContent.Replace("[BarCode]", String.Format("data:image/png;base64,{0}", Convert.ToBase64String(ms.ToArray())));
                        }
                    }

                    // A second symbol, in PDF417 at error correction level 2 and 700 by 100
                    // pixels, fills [MicroQRCode].
                    BarcodeWriter writerMicro = new BarcodeWriter();
                    writerMicro.Format = BarcodeFormat.PDF_417;
                    writerMicro.Options = new ZXing.PDF417.PDF417EncodingOptions
                    {
                        ErrorCorrection = ZXing.PDF417.Internal.PDF417ErrorCorrectionLevel.L2,
                        Height = 100,
                        Width = 700
                    };
 
                    // Encodes the document number from index 8 onward, the same suffix that is
                    // printed in [t_dcno].
                    using (Bitmap bitMap = writerMicro.Write(invoiceNum.Substring(8)))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bitMap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            htmlContent = htmlContent.Replace("[MicroQRCode]", String.Format("data:image/png;base64,{0}", Convert.ToBase64String(ms.ToArray())));
                        }
                    }


                    htmlContent = htmlContent.Replace("[BPANo]", string.Empty);
                    // The inserted fragment contains [t_trdc], so this replacement must come
                    // before the [t_trdc] replacement below, which then fills it. [BPANo] is
                    // simply cleared.
                    htmlContent = htmlContent.Replace("[OrigDocNo]", "<b>Orig.Doc.No. : [t_trdc]</b><br />");

                    // When a field is null, HtmlEncode returns null, and String.Replace with a
                    // null replacement removes the placeholder. Missing values therefore leave
                    // blank text rather than the bracketed name.
                    htmlContent = htmlContent.Replace("[t_slna]", HttpUtility.HtmlEncode(invoice.t_slna));
                    htmlContent = htmlContent.Replace("[t_diad1]", HttpUtility.HtmlEncode(invoice.t_diad1));
                    htmlContent = htmlContent.Replace("[t_diad2]", HttpUtility.HtmlEncode(invoice.t_diad2));
                    htmlContent = htmlContent.Replace("[t_dilo]", HttpUtility.HtmlEncode(invoice.t_dilo));
                    htmlContent = htmlContent.Replace("[t_dpin]", HttpUtility.HtmlEncode(invoice.t_dpin));
                    htmlContent = htmlContent.Replace("[t_dstc]", HttpUtility.HtmlEncode(invoice.t_dstc));
                    htmlContent = htmlContent.Replace("[t_sgst]", HttpUtility.HtmlEncode(invoice.t_sgst));
                    htmlContent = htmlContent.Replace("[t_orno]", HttpUtility.HtmlEncode(invoice.t_orno));
                    htmlContent = htmlContent.Replace("[t_trsm]", HttpUtility.HtmlEncode(invoice.t_trsm));
                    htmlContent = htmlContent.Replace("[t_trid]", HttpUtility.HtmlEncode(invoice.t_trid));
                    htmlContent = htmlContent.Replace("[t_trdc]", HttpUtility.HtmlEncode(invoice.t_trdc));
                    htmlContent = htmlContent.Replace("[t_vhno]", HttpUtility.HtmlEncode(invoice.t_vhno));
                    htmlContent = htmlContent.Replace("[t_byna]", HttpUtility.HtmlEncode(invoice.t_byna));
                    htmlContent = htmlContent.Replace("[t_byad1]", HttpUtility.HtmlEncode(invoice.t_byad1));
                    htmlContent = htmlContent.Replace("[t_byad2]", HttpUtility.HtmlEncode(invoice.t_byad2));
                    htmlContent = htmlContent.Replace("[t_bypn]", HttpUtility.HtmlEncode(invoice.t_bypn));
                    htmlContent = htmlContent.Replace("[t_bgst]", HttpUtility.HtmlEncode(invoice.t_bgst));
                    htmlContent = htmlContent.Replace("[t_byps]", HttpUtility.HtmlEncode(invoice.t_byps));
                    htmlContent = htmlContent.Replace("[t_bysc]", HttpUtility.HtmlEncode(invoice.t_bysc));
                    htmlContent = htmlContent.Replace("[t_stln]", HttpUtility.HtmlEncode(invoice.t_stln));
                    htmlContent = htmlContent.Replace("[t_shad1]", HttpUtility.HtmlEncode(invoice.t_shad1));
                    htmlContent = htmlContent.Replace("[t_shad2]", HttpUtility.HtmlEncode(invoice.t_shad2));
                    htmlContent = htmlContent.Replace("[t_gstn]", HttpUtility.HtmlEncode(invoice.t_gstn));
                    htmlContent = htmlContent.Replace("[t_shsc]", HttpUtility.HtmlEncode(invoice.t_shsc));
                    // Shows the document number only from index 8, the same part sent as Inv_No in
                    // the ASN request. The date is formatted dd/MM/yyyy and is not encoded.
                    htmlContent = htmlContent.Replace("[t_dcno]", HttpUtility.HtmlEncode(invoice.t_dcno.Substring(8)));
                    htmlContent = htmlContent.Replace("[t_dcdt]", invoice.t_dcdt.ToString("dd/MM/yyyy"));
                    htmlContent = htmlContent.Replace("[t_irnn]", HttpUtility.HtmlEncode(invoice.t_irnn));
                    htmlContent = htmlContent.Replace("[t_ewno]", HttpUtility.HtmlEncode(invoice.t_ewno));
                    htmlContent = htmlContent.Replace("[t_ewdt]", HttpUtility.HtmlEncode(invoice.t_ewdt));
                    // The [t_ewvt] placeholder is filled from t_ewvl, so the template name and the
                    // field name differ here.
                    htmlContent = htmlContent.Replace("[t_ewvt]", HttpUtility.HtmlEncode(invoice.t_ewvl));
                    htmlContent = htmlContent.Replace("[t_pref]", HttpUtility.HtmlEncode(invoice.t_pref));
                    htmlContent = htmlContent.Replace("[t_vrpo]", HttpUtility.HtmlEncode(invoice.t_vrpo));

                    // Buyer and ship-to state names are looked up in the state code table by
                    // t_byps and t_shsc. An unknown code gives null, and the placeholder is
                    // removed.
                    var stateName = context.State_Code_Maintenance.FirstOrDefault(x => x.State_Code == invoice.t_byps)?.State_Name;
                    htmlContent = htmlContent.Replace("[StateName1]", HttpUtility.HtmlEncode(stateName));
                    stateName = context.State_Code_Maintenance.FirstOrDefault(x => x.State_Code == invoice.t_shsc)?.State_Name;
                    htmlContent = htmlContent.Replace("[StateName2]", HttpUtility.HtmlEncode(stateName));

                    // The unit in the header comes from the first line after sorting. An invoice
                    // with no lines leaves it blank.
                    htmlContent = htmlContent.Replace("[t_uqcc]", HttpUtility.HtmlEncode(invoiceItems.FirstOrDefault()?.t_uqcc));

                    // Running totals over the sorted lines, all kept as double. totDisValue sums
                    // t_ttam, the three tax totals sum the line tax amounts, and totItemValue sums
                    // t_tval. Null values count as zero.
                    double totDisValue = 0;
                    double totCGST = 0;
                    double totSGST = 0;
                    double totIGST = 0;
                    double totItemValue = 0;
                    double AssAmt1 = 0;
                    string tableRow = string.Empty;

                    for (int x = 0; x < invoiceItems.Count; x++)
                    {
                        var invoiceItem = invoiceItems[x];
                        AssAmt1 = AssAmt1 + (invoiceItem.t_tval ?? 0);

                        //CGST
                        double cgst = ((invoiceItem.t_cgst ?? 0));

                        //SGST
                        double sgst = ((invoiceItem.t_sgst ?? 0));

                        //IGST
                        double igst = ((invoiceItem.t_igst ?? 0));

                        //total Value
                        double totValue = ((invoiceItem.t_tval ?? 0));

                        // GetValueOrDefault treats a null t_ttam as 0, the same as the ?? 0 used
                        // for the other fields.
                        totDisValue = totDisValue + invoiceItem.t_ttam.GetValueOrDefault();
                        totCGST = totCGST + cgst;
                        totSGST = totSGST + sgst;
                        totIGST = totIGST + igst;
                        totItemValue = totItemValue + totValue;

                        // Each line becomes one table row of eight cells: item; item code over
                        // HSN; quantity over unit; unit price; t_ttam; the three tax rates
                        // stacked; the three tax amounts stacked; and t_tval. Numbers use
                        // "{0:0.00}", and a null nullable prints as an empty string rather than
                        // 0.00.
                        tableRow = tableRow + "<tr>";
                        tableRow = tableRow + "<td style='border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + HttpUtility.HtmlEncode(invoiceItem.t_item.ToString()) + "</td>";
                        tableRow = tableRow + "<td style='border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + HttpUtility.HtmlEncode(invoiceItem.t_itcd) + "<br/>" + HttpUtility.HtmlEncode(invoiceItem.t_hncd) + "</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + string.Format("{0:0.00}", invoiceItem.t_qnty) + "<br/>"+HttpUtility.HtmlEncode(invoiceItem.t_uqcc)+"</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + string.Format("{0:0.00}", invoiceItem.t_untp) + "</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + string.Format("{0:0.00}", invoiceItem.t_ttam) + "</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>";
                        tableRow = tableRow + string.Format("{0:0.00}", invoiceItem.t_cgrp) + "<br/>" + string.Format("{0:0.00}", invoiceItem.t_sgrp) + "<br/>" + string.Format("{0:0.00}", invoiceItem.t_igrp);
                        tableRow = tableRow + "</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>";
                        tableRow = tableRow + string.Format("{0:0.00}", invoiceItem.t_cgst) + "<br/>" + string.Format("{0:0.00}", invoiceItem.t_sgst) + "<br/>" + string.Format("{0:0.00}", invoiceItem.t_igst);
                        tableRow = tableRow + "</td>";
                        tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>" + string.Format("{0:0.00}", invoiceItem.t_tval) + "</td>";
                        tableRow = tableRow + "</tr>";
                    }
                    // After the item rows come five fixed rows. They hold the sums of t_ttam and
                    // the three taxes, the invoice value in figures, the same value in words, an
                    // empty reverse-charge row and a blank spacer row.
                    tableRow = tableRow + "<tr>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;text-align:left;' colspan='3'>Total</td>";
                    tableRow = tableRow + "<td style='text-align:right;border: 1px  #ccc solid;color: #424949;'>" + string.Format("{0:0.00}", totDisValue) + "</td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='text-align:right;border-left: 1px  #ccc solid;border-right: 1px  #ccc solid;color: #424949;'>";
                    tableRow = tableRow + string.Format("{0:0.00}", totCGST) + "<br/>" + string.Format("{0:0.00}", totSGST) + "<br/>" + string.Format("{0:0.00}", totIGST);
                    tableRow = tableRow + "</td>";
                    tableRow = tableRow + "</tr>";
                    tableRow = tableRow + "<tr>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;text-align:left;' colspan='3'>Total Invoice Value (In Figure)</td>";
                    tableRow = tableRow + "<td style='text-align:right;border: 1px  #ccc solid;' colspan='3'>" + string.Format("{0:0.00}", totItemValue) + "</td>";
                    tableRow = tableRow + "</tr>";
                    tableRow = tableRow + "<tr>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;text-align:left;'>Total Invoice Value (In Words)</td>";
                    // The words use the same total as the figures row. For lines worth 100.25 and
                    // 200.50, the total 300.75 prints as "Three Hundred Rupee And Seventy Five
                    // Paise Only." If the conversion throws, this cell is empty.
                    tableRow = tableRow + "<td style='text-align:right;border: 1px  #ccc solid;' colspan='5'>" + ConvertNumbertoWords(totItemValue) + "</td>";
                    tableRow = tableRow + "</tr>";
                    tableRow = tableRow + "<tr>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;text-align:left;' colspan='3'>Amount of Tax subject to Reverse charges</td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;' colspan='3'></td>";
                    tableRow = tableRow + "</tr>";
                    tableRow = tableRow + "<tr>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;'></td>";
                    tableRow = tableRow + "<td style='border: 1px  #ccc solid;' colspan='6'></td>";
                    tableRow = tableRow + "</tr>";
                    // All rows are built as one string and dropped into [TableData] with a single
                    // replacement.
                    htmlContent = htmlContent.Replace("[TableData]", tableRow);
                }

                return htmlContent;
            }
        }
        /// <summary>
        /// True only when the invoice's buyer code is an active customer in group "sellanex",
        /// compared case-insensitively. A missing invoice gives false.
        /// </summary>
        public bool IsSellanexInvoice(string invoiceNum, DateTime invoiceDate, int companyCode)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var invoice = context.tcisli951110.FirstOrDefault(x => x.t_dcno == invoiceNum && x.t_dcdt == invoiceDate && x.t_comp == companyCode);
                if (invoice != null)
                {
                    var getSellanex = context.SellanexCustomerMasters.FirstOrDefault(x => !x.IsDeleted && x.CustomerCode == invoice.t_bcst && x.CustGroup.ToLower() == "sellanex");
                    if (getSellanex != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as IsSellanexInvoice, but for group "fiat".
        /// </summary>
        public bool IsFIATInvoice(string invoiceNum, DateTime invoiceDate, int companyCode) 
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var invoice = context.tcisli951110.FirstOrDefault(x => x.t_dcno == invoiceNum && x.t_dcdt == invoiceDate && x.t_comp == companyCode);
                if (invoice != null)
                {
                    var getFiat = context.SellanexCustomerMasters.FirstOrDefault(x => !x.IsDeleted && x.CustomerCode == invoice.t_bcst && x.CustGroup.ToLower() == "fiat");
                    if (getFiat != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Pages through invoices that already have an IRN, using the InvoiceIRNGeneratedGet
        /// procedure. It filters by the current module and company from Utility, plus the search
        /// text, date range, sort and paging values from the argument. The page and record counts
        /// are copied onto every mapped row. IsSellanex marks rows whose buyer is in the listed
        /// customer group and that have no successful ASN response yet.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceIRNGenerated(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                // These ObjectParameters are output parameters of the stored procedure. They start
                // with the request values and are overwritten by the procedure.
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                // ToList reads the whole result set before totalPageCount.Value and
                // totalRecord.Value are used. Entity Framework fills output parameters only after
                // the reader has been consumed, so reading them earlier would not show the values
                // from the procedure.
                var list = context.InvoiceIRNGeneratedGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.SearchText, invoice.InvoiceFromDate, invoice.InvoiceToDate, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsPagingRequired).ToList();
                // Customer codes of the group that IsSellanexInvoice checks, loaded once for the
                // whole page.
                var customers = context.SellanexCustomerMasters.Where(x => !x.IsDeleted && x.CustGroup.ToLower() == "sellanex").Select(x => x.CustomerCode).ToList();
                // All successful ASN responses are loaded into memory once and matched against
                // each row by invoice number, date and company.
                var responses = context.ASNResponses.Where(x => x.IsSuccess == true).ToList();
                List<InvoiceVM> response = new List<InvoiceVM>();
                // IsSellanex is true only when the buyer code is in the customer list and no
                // successful ASN response exists for the invoice. An invoice that has only failed
                // responses is still marked.
                foreach (var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedCount = item.PrintedCount,
                        t_hdri = item.t_hdri ?? 0,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_tavl = item.t_tavl,
                        t_comp = item.t_comp,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        Other_Charge = item.Other_Charge,
                        t_ewno = item.t_ewno,
                        IsSellanex = customers.Contains(item.t_bcst) && !responses.Any(x => x.InvoiceNo == item.t_dcno && x.InvoiceDate == item.t_dcdt && x.CompCode == item.t_comp),
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                return response;
            }
        }
        /// <summary>
        /// Deletes the first DigitalSignatureDocument whose company matches invoice.t_comp and
        /// reports whether one was found. One row is removed per call; any other rows for the same
        /// company remain.
        /// </summary>
        public bool DeleteDigitalSignature(DigitalSignatureVM invoice)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var item = context.DigitalSignatureDocuments.FirstOrDefault(x => x.t_comp == invoice.t_comp);
                if(item != null)
                {
                    context.DigitalSignatureDocuments.Remove(item);
                    context.SaveChanges();
                    return true;
                }

                return false;

            }

            
        }
        /// <summary>
        /// Pages through uploaded signature documents through DigitalSignatureGet. Each row is
        /// mapped to a DigitalSignatureVM with the company description, the upload time as
        /// dd/MM/yyyy HH:mm, and the page and record totals. UploadedOn is read with .Value, so a
        /// row with no upload time throws InvalidOperationException.
        /// </summary>
        public IEnumerable<DigitalSignatureVM> GetDigitalSignature(DigitalSignatureVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.DigitalSignatureGet(invoice.t_comp, invoice.SearchText, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsPagingRequired).ToList();
                // All companies are loaded once, so each row's description is found in memory. A
                // company code missing from the table gives a null CompanyName.
                var companies = context.CompanyMasters.ToList();
                List<DigitalSignatureVM> response = new List<DigitalSignatureVM>();
                foreach (var item in list)
                {
                    response.Add(new DigitalSignatureVM
                    {
                        CompanyName = companies.FirstOrDefault(x=>x.Company == item.t_comp)?.Description,
                        FileName=item.FileName,
                        t_comp = item.t_comp,
                        UploadedOnFormated = item.UploadedOn.Value.ToString("dd/MM/yyyy HH:mm"),
                        Password = item.Password,
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                return response;
            }
        }
        /// <summary>
        /// Same paged pattern as GetInvoiceIRNGenerated, but using InvoiceNonEwayBillGet and
        /// without t_hdri or the IsSellanex flag.
        /// </summary>
        public IEnumerable<InvoiceVM> GetNonEwayBill(InvoiceVM invoice)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);
                var list = context.InvoiceNonEwayBillGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.SearchText, invoice.InvoiceFromDate, invoice.InvoiceToDate, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsPagingRequired).ToList();

                List<InvoiceVM> response = new List<InvoiceVM>();
                foreach(var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedCount = item.PrintedCount,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_tavl = item.t_tavl,
                        t_comp = item.t_comp,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        t_ewno = item.t_ewno,
                        Other_Charge = item.Other_Charge,
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                
                return response;
            }
        }
        /// <summary>
        /// Same paged pattern using InvoiceIRNNotGeneratedGet. Rows carry no e-way bill number, no
        /// t_hdri and no IsSellanex flag.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceIRNNotGenerated(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.InvoiceIRNNotGeneratedGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.SearchText, invoice.InvoiceFromDate, invoice.InvoiceToDate, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsPagingRequired).ToList();

                List<InvoiceVM> response = new List<InvoiceVM>();


                foreach (var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedCount = item.PrintedCount,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_comp = item.t_comp,
                        t_tavl = item.t_tavl,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        Other_Charge = item.Other_Charge,
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                return response;
            }
        }
        /// <summary>
        /// Paged reprint list from InvoiceReprintGet. Besides the shared filters, it passes the
        /// invoice prefix, the from and to numbers, IsAll, and a literal 0 in the sixth position.
        /// Rows also carry t_sgst and the IsSellanex flag, computed as in GetInvoiceIRNGenerated.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceReprint(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.InvoiceReprintGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.InvoiceFromDate, invoice.InvoiceToDate, 0, invoice.InvoicePrefix, invoice.InvoiceFromNumber, invoice.InvoiceToNumber, invoice.SearchText, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsAll,invoice.IsPagingRequired).ToList();
                var customers = context.SellanexCustomerMasters.Where(x => !x.IsDeleted && x.CustGroup.ToLower() == "sellanex").Select(x=>x.CustomerCode).ToList();
                var responses = context.ASNResponses.Where(x => x.IsSuccess == true).ToList();

                List<InvoiceVM> response = new List<InvoiceVM>();


                foreach (var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedCount = item.PrintedCount,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_comp = item.t_comp,
                        t_tavl = item.t_tavl,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        Other_Charge = item.Other_Charge,
                        t_sgst = item.t_sgst,
                        t_ewno = item.t_ewno,
                        IsSellanex = customers.Contains(item.t_bcst) && !responses.Any(x => x.InvoiceNo == item.t_dcno && x.InvoiceDate == item.t_dcdt && x.CompCode == item.t_comp),
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                          
                return response;
            }
        }
        /// <summary>
        /// Paged report from InvoiceReportGet with the same filters as GetInvoiceReprint. It copies
        /// most header columns onto each InvoiceVM so the report can show the full record.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceReport(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.InvoiceReportGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.InvoiceFromDate, invoice.InvoiceToDate, 0, invoice.InvoicePrefix, invoice.InvoiceFromNumber, invoice.InvoiceToNumber, invoice.SearchText, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsAll, invoice.IsPagingRequired).ToList();

                List<InvoiceVM> response = new List<InvoiceVM>();


                foreach (var item in list)
                {
                    // The six amount fields are converted to decimal? and keep null as null
                    // instead of turning it into 0. The other columns are copied as they are.
                    response.Add(new InvoiceVM
                    {
                        PrintedCount = item.PrintedCount,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_comp = item.t_comp,
                        t_tavl = item.t_tavl.HasValue ? Convert.ToDecimal(item.t_tavl) : (decimal?)null,
                        t_tgst = item.t_tgst.HasValue ? Convert.ToDecimal(item.t_tgst) : (decimal?)null,
                        t_cgst = item.t_cgst.HasValue ? Convert.ToDecimal(item.t_cgst) : (decimal?)null,
                        t_tgsv = item.t_tgsv.HasValue ? Convert.ToDecimal(item.t_tgsv) : (decimal?)null,
                        t_cess = item.t_cess.HasValue ? Convert.ToDecimal(item.t_cess) : (decimal?)null,
                        Other_Charge = item.Other_Charge.HasValue ? Convert.ToDecimal(item.Other_Charge) : (decimal?)null,
                        t_sgst = item.t_sgst,
                        t_ewno = item.t_ewno,
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value),
                        t_hdri=item.t_hdri??0,
                        t_rsta=item.t_rsta,
                        t_vrsn=item.t_vrsn,
                        t_tsch=item.t_tsch,
                        t_spco=item.t_spco,
                        t_rchg=item.t_rchg,
                        t_egst=item.t_egst,
                        t_igst=item.t_igst,
                        t_dcty=item.t_dcty,
                        t_orno=item.t_orno,
                        t_scty=item.t_scty,
                        t_sste=item.t_sste,
                        t_sadd=item.t_sadd,
                        t_slna=item.t_slna,
                        t_sad2=item.t_sad2,
                        t_bytn=item.t_bytn,
                        t_spin=item.t_spin,
                        t_byps=item.t_byps,
                        t_byad1=item.t_byad1,
                        t_byad2=item.t_byad2,
                        t_bylc=item.t_bylc,
                        t_bypn=item.t_bypn,
                        t_bysc=item.t_bysc,
                        t_byph=item.t_byph,
                        t_byem=item.t_byem,
                        t_dina=item.t_dina,
                        t_diad1=item.t_diad1,
                        t_diad2=item.t_diad2,
                        t_dilo=item.t_dilo,
                        t_dpin=item.t_dpin,
                        t_dstc=item.t_dstc,
                        t_gstn=item.t_gstn,
                        t_stln=item.t_stln,
                        t_sttn=item.t_sttn,
                        t_shad1=item.t_shad1,
                        t_shad2=item.t_shad2,
                        t_sloc=item.t_sloc,
                        t_shpn=item.t_shpn,
                        t_shsc=item.t_shsc,
                        t_tces=item.t_tces,
                        t_dsdo=item.t_dsdo,
                        t_ocdo=item.t_ocdo,
                        t_roam=item.t_roam,
                        t_tinv=item.t_tinv,
                        t_tnvf=item.t_tnvf,
                        t_pnam=item.t_pnam,
                        t_pacd=item.t_pacd,
                        t_modp=item.t_modp,
                        t_fbrn=item.t_fbrn,
                        t_pytr=item.t_pytr,
                        t_pyin=item.t_pyin,
                        t_ctrs=item.t_ctrs,
                        t_ddeb=item.t_ddeb,
                        t_crdt=item.t_crdt,
                        t_pamt=item.t_pamt,
                        t_pamd=item.t_pamd,
                        t_inrk=item.t_inrk,
                        t_ipsd=item.t_ipsd,
                        t_iped=item.t_iped,
                        t_prin=item.t_prin,
                        t_pidt=item.t_pidt,
                        t_oref=item.t_oref,
                        t_radv=item.t_radv,
                        t_radt=item.t_radt,
                        t_tref=item.t_tref,
                        t_crfn=item.t_crfn,
                        t_eref=item.t_eref,
                        t_pref=item.t_pref,
                        t_vrpo=item.t_vrpo,
                        t_podt=item.t_podt,
                        t_shno=item.t_shno,
                        t_shdt=item.t_shdt,
                        t_port=item.t_port,
                        t_clmr=item.t_clmr,
                        t_frcr=item.t_frcr,
                        t_cncd=item.t_cncd,
                        t_epdy=item.t_epdy,
                        t_trid=item.t_trid,
                        t_trsm=item.t_trsm,
                        t_trmd=item.t_trmd,
                        t_dist=item.t_dist,
                        t_trdc=item.t_trdc,
                        t_trdt=item.t_trdt,
                        t_vhno=item.t_vhno,
                        t_vhty=item.t_vhty,
                        t_rcdo=item.t_rcdo,
                        t_acno=item.t_acno,
                        t_acdt=item.t_acdt,
                        t_nici=item.t_nici,
                        t_curi=item.t_curi,
                        t_nicg=item.t_nicg,
                        t_ewdt=item.t_ewdt,
                        t_ewvl=item.t_ewvl,
                        t_eror=item.t_eror,
                        t_ercd=item.t_ercd,
                        t_Refcntd=item.t_Refcntd,
                        t_Refcntu=item.t_Refcntu,
                        t_bcst=item.t_bcst,
                        t_scst=item.t_scst
                    });
                }
                
                return response;
            }
        }
        /// <summary>
        /// Paged list of signed invoices from InvoiceSignedGet. Rows carry
        /// PrintedSignedInvoiceCount instead of PrintedCount, plus t_hdri (0 when null) and the
        /// IsSellanex flag, computed as in GetInvoiceIRNGenerated.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceSigned(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.InvoiceSignedGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.SearchText, invoice.InvoiceFromDate, invoice.InvoiceToDate, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsPagingRequired).ToList();
                var customers = context.SellanexCustomerMasters.Where(x => !x.IsDeleted && x.CustGroup.ToLower() == "sellanex").Select(x => x.CustomerCode).ToList();
                var responses = context.ASNResponses.Where(x => x.IsSuccess == true).ToList();
                List<InvoiceVM> response = new List<InvoiceVM>();


                foreach (var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedSignedInvoiceCount=item.PrintedSignedInvoiceCount,
                        t_hdri = item.t_hdri ?? 0,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_tavl = item.t_tavl,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        t_comp = item.t_comp,
                        Other_Charge = item.Other_Charge,
                        t_ewno = item.t_ewno,
                        IsSellanex = customers.Contains(item.t_bcst) && !responses.Any(x => x.InvoiceNo == item.t_dcno && x.InvoiceDate == item.t_dcdt && x.CompCode == item.t_comp),
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                return response;
            }
        }
        /// <summary>
        /// Returns the buyer e-mail from the first header with this document number. Date and
        /// company are not used, and First throws InvalidOperationException when no header matches.
        /// </summary>
        public string GetHeaderEmail(string invoiceNum)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var invoice = context.tcisli951110.First(x => x.t_dcno == invoiceNum);

                return invoice.t_byem;
            }
        }
        /// <summary>
        /// Signed-invoice reprint list from InvoiceSignedReprintGet. It takes the range filters of
        /// GetInvoiceReprint and returns the signed print count of GetInvoiceSigned.
        /// </summary>
        public IEnumerable<InvoiceVM> GetInvoiceSignedReprint(InvoiceVM invoice)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", invoice.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", invoice.TotalRecords);

                var list = context.InvoiceSignedReprintGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), Convert.ToInt32(EInvoice.App_Code.Utility.CompanyCode), invoice.t_spco, invoice.InvoiceFromDate, invoice.InvoiceToDate, 0, invoice.InvoicePrefix, invoice.InvoiceFromNumber, invoice.InvoiceToNumber, invoice.SearchText, invoice.OrderBy, invoice.OrderDirection, invoice.PageNumber, invoice.PageSize, totalPageCount, totalRecord, invoice.IsAll, invoice.IsPagingRequired).ToList();
                var customers = context.SellanexCustomerMasters.Where(x => !x.IsDeleted && x.CustGroup.ToLower() == "sellanex").Select(x => x.CustomerCode).ToList();
                var responses = context.ASNResponses.Where(x => x.IsSuccess == true).ToList();
                List<InvoiceVM> response = new List<InvoiceVM>();


                foreach (var item in list)
                {
                    response.Add(new InvoiceVM
                    {
                        PrintedSignedInvoiceCount = item.PrintedSignedInvoiceCount,
                        t_irnn = item.t_irnn,
                        t_bgst = item.t_bgst,
                        t_byna = item.t_byna,
                        t_dcno = item.t_dcno,
                        t_dcdt = item.t_dcdt,
                        t_dcdt_formated = item.t_dcdt?.ToString("dd/MM/yyyy"),
                        t_tavl = item.t_tavl,
                        t_tgst = item.t_tgst,
                        t_cgst = item.t_cgst,
                        t_tgsv = item.t_tgsv,
                        t_cess = item.t_cess,
                        t_comp = item.t_comp,
                        Other_Charge = item.Other_Charge,
                        t_sgst = item.t_sgst,
                        t_ewno = item.t_ewno,
                        IsSellanex = customers.Contains(item.t_bcst) && !responses.Any(x => x.InvoiceNo == item.t_dcno && x.InvoiceDate == item.t_dcdt && x.CompCode == item.t_comp),
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }

                return response;
            }
        }
        /// <summary>
        /// Pages through error rows from ErrorDetailGet for the current module; no company filter
        /// is passed. The counts come back through the output parameters and are copied onto every
        /// row.
        /// </summary>
        public IEnumerable<ErrorDetailVM> GetErrorDetail(ErrorDetailVM errorDetail)
        {

            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                ObjectParameter totalPageCount = new ObjectParameter("TotalPageCount", errorDetail.TotalPageCount);
                ObjectParameter totalRecord = new ObjectParameter("TotalRecord", errorDetail.TotalRecords);

                var list = context.ErrorDetailGet(Convert.ToInt32(EInvoice.App_Code.Utility.ModuleId), errorDetail.SearchText, errorDetail.OrderBy, errorDetail.OrderDirection, errorDetail.PageNumber, errorDetail.PageSize, totalPageCount, totalRecord, errorDetail.IsPagingRequired).ToList();

                List<ErrorDetailVM> response = new List<ErrorDetailVM>();


                foreach (var item in list)
                {
                    response.Add(new ErrorDetailVM
                    {
                        Invoice_Num = item.Invoice_Num,
                        ErrorDetails=item.ErrorDetails,
                        ErrorDate=item.ErrorDate,
                        TotalPageCount = Convert.ToInt32(totalPageCount.Value),
                        TotalRecords = Convert.ToInt32(totalRecord.Value)
                    });
                }
                return response;
            }
        }
        /// <summary>
        /// Maps a state name to its code. The stored name is trimmed before the comparison but the
        /// argument is not, so a name with surrounding spaces matches nothing and null is returned.
        /// The code that is found is trimmed.
        /// </summary>
        public static string GetStateCode(string stateName)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var posStatecode = context.State_Code_Maintenance.FirstOrDefault(x => x.State_Name.Trim() == stateName)?.State_Code?.Trim();
                return posStatecode;
            }
        }
        /// <summary>
        /// The reverse of GetStateCode. The stored code is trimmed before it is compared with the
        /// untrimmed argument, and the returned name is trimmed. An unknown code returns null.
        /// </summary>
        public static string GetStateName(string stateCode)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                var stateName = context.State_Code_Maintenance.FirstOrDefault(x => x.State_Code.Trim() == stateCode)?.State_Name?.Trim();
                return stateName;
            }
        }
        /// <summary>
        /// Returns the distinct buyer names of invoices that have an IRN, have been printed at
        /// least once and carry an order number. Distinct runs in the database over the projected
        /// name.
        /// </summary>
        public List<InvoiceCustomer> GetInvoiceCustomer()
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                return context.tcisli951110
                    .Where(x => x.t_irnn != null && x.PrintedCount > 0 && x.t_orno != null)
                    .Select(x => new InvoiceCustomer
                    {
                        CustomerName = x.t_byna
                    }).Distinct().ToList();
            }
        }
        /// <summary>
        /// Applies one set of transport details to every header whose t_hdri is in model.HDRIds,
        /// and only when the module is ModuleEnum.Lx. An empty id list, or any other module,
        /// changes nothing.
        /// </summary>
        public void GenerateEwayBill(GenerateEwayBillRequest model)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                if (App_Code.Utility.ModuleId == ModuleEnum.Lx)
                {
                    context.tcisli951110.Where(x => model.HDRIds.Contains(x.t_hdri)).ToList()
                        .ForEach(item =>
                        {
                            item.t_trid = model.TransId;
                            item.t_trsm = model.TransName;
                            item.t_trmd = Convert.ToInt32(model.TransMode);
                            item.t_dist = model.Distance;
                            item.t_vhno = model.VehicleNumber;
                            item.t_trdc = model.TransDocNumber;
                            item.t_trdt = model.TransDocDate;
                        });
                }
                // Saves all headers changed in the loop with one call.
                context.SaveChanges();
            }
        }
        /// <summary>
        /// Lists companies as CompanyMasterVM, sorted by description. With a user code, only the
        /// companies linked to that user through UserCompanies are returned; without one, every
        /// company is returned.
        /// </summary>
        public List<CompanyMasterVM> GetCompanyData(string userCode = null)
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                if (userCode != null)
                {
                    // userId is null when the user code matches no user.
                    int? userId = context.Users.FirstOrDefault(x => x.UserCode == userCode)?.UserId;
                    return MapCompany(context.UserCompanies
                        .Where(x => x.UserId == userId)
                        .Select(x => x.CompanyMaster)
                        .Distinct().OrderBy(x => x.Description).ToList());
                }
                return MapCompany(context.CompanyMasters.OrderBy(x => x.Description).ToList());
            }
        }

        /// <summary>
        /// Copies Company and Description from each entity. An empty input gives an empty list.
        /// </summary>
        private List<CompanyMasterVM> MapCompany(List<CompanyMaster> companies)
        {
            List<CompanyMasterVM> list = new List<CompanyMasterVM>();
            foreach (var company in companies)
            {
                list.Add(new CompanyMasterVM()
                {
                    Company = company.Company,
                    Description = company.Description
                });
            }

            return list;
        }

        /// <summary>
        /// Distinct runs over whole InvoicePrefix rows, so it removes only rows that are identical
        /// in every mapped column.
        /// </summary>
        public List<InvoicePrefix> GetInvoicePrefix()
        {
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                return context.InvoicePrefixes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Sends an ASN request with the cached token and records the outcome. Handled HTTP
        /// failures, successes and service-reported errors each add an ASNResponse row and e-mail
        /// the users in role 1. A 401 deletes the cached token and retries once. The return value
        /// is the error text: the caught HTTP failure message if there is one, otherwise the ERROR
        /// of the first output item, otherwise response.Error.
        /// </summary>
        public string GenerateASN(string asnRequest, string invoiceNum, string invoiceDate, int companyCode)
        {
            string err = null;
            // When a WebException occurs, the assignment inside try never completes. The failure
            // records therefore serialize this freshly constructed object, not a server reply.
            ASNCreateResponse response = new ASNCreateResponse();
            // The token is fetched before the try, so an exception while getting it is not handled
            // by the WebException catch and goes to the caller.
            var authCode = GetSetAuthToken();
            try
            {
                response = Utility.GenerateASN(asnRequest, authCode);
            }
            catch (WebException webException)
            {
                // A WebException without a response, such as a DNS or connection failure, has no
                // status. It takes the default branch below and is recorded like any other failure.
                var httpResponse = (HttpWebResponse)webException.Response;
                switch (httpResponse == null ? 0 : (int)httpResponse.StatusCode)
                {
                    // A 401 is treated as an expired cached token. The first stored token with no GSTIN is
                    // deleted, so GetSetAuthToken has to fetch and store a new one, and the
                    // request is retried exactly once.
                    case 401:
                        //delete token
                        using (var context = new EInvoice.Models.EInvoiceEntities())
                        {
                            // First() throws if the Authentications table holds no row without a GSTIN at
                            // this point.
                            var auth = context.Authentications.First(x => x.GSTIN == null);
                            // Removes a row of the kind GetSetAuthToken reads. If no other row
                            // without a GSTIN remains, the next call there requests a new token.
                            context.Authentications.Remove(auth);
                            context.SaveChanges();
                        }
                        // Only one retry is made. A second 401 falls into the default branch of
                        // the inner switch and is recorded with its message.
                        authCode = GetSetAuthToken();
                        try
                        {
                            response = Utility.GenerateASN(asnRequest, authCode);
                        }
                        catch (WebException webEx)
                        {
                            // On the retry too, a failure without a response takes the
                            // default branch.
                            httpResponse = (HttpWebResponse)webEx.Response;
                            switch (httpResponse == null ? 0 : (int)httpResponse.StatusCode)
                            {
                                // The 400 body is read as a JSON list of objects with a Message
                                // field, and the messages are joined with ", ", so "A" and "B"
                                // give "A, B". A body that is not such a list makes the
                                // deserializer throw out of the catch block.
                                case 400:
                                    //handle error
                                    var errStream = httpResponse.GetResponseStream();
                                    var errInputstr = new StreamReader(errStream);
                                    string errResponseRead = errInputstr.ReadToEnd();
                                    httpResponse.Close();
                                    var errBadRequest = new JavaScriptSerializer().Deserialize<List<BadRequestResponseVM>>(errResponseRead);
                                    err = string.Join(", ", errBadRequest.Select(x => x.Message));

                                    using (var context = new EInvoice.Models.EInvoiceEntities())
                                    {
                                        // CreatedById uses First on the current user code, so an
                                        // unknown Utility.UserCode throws after the error is
                                        // parsed and before anything is saved.
                                        context.ASNResponses.Add(new ASNResponse()
                                        {
                                            InvoiceNo = invoiceNum,
                                            InvoiceDate = Convert.ToDateTime(invoiceDate),
                                            CompCode = companyCode,
                                            ERROR = err,
                                            IsSuccess = false,
                                            CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                                            CreatedByDate = DateTime.Now,
                                            Response = response != null ? new JavaScriptSerializer().Serialize(response) : string.Empty
                                        });
                                        context.SaveChanges();

                                        string fromMail = Utility.EmailId;
                                        // The recipients are the e-mail addresses of all users in
                                        // role 1, joined with commas into one To value.
                                        var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                                        List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                                        string mailBody = string.Format("Dear,<br/><br/>Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                                        // In the branches that catch an exception, the JSON in
                                        // this mail body is the unchanged initial response object,
                                        // because no server reply reached response.
                                        Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                                    }

                                    break;
                                default:
                                    // Any other failure on the retry, including one with no HTTP
                                    // response, is recorded with the message of the innermost
                                    // exception.
                                    err = webEx.GetBaseException().Message;

                                    using (var context = new EInvoice.Models.EInvoiceEntities())
                                    {
                                        context.ASNResponses.Add(new ASNResponse()
                                        {
                                            InvoiceNo = invoiceNum,
                                            InvoiceDate = Convert.ToDateTime(invoiceDate),
                                            CompCode = companyCode,
                                            ERROR = err,
                                            IsSuccess = false,
                                            CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                                            CreatedByDate = DateTime.Now,
                                            Response = response != null ? new JavaScriptSerializer().Serialize(response) : string.Empty
                                        });
                                        context.SaveChanges();

                                        string fromMail = Utility.EmailId;
                                        var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                                        List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                                        string mailBody = string.Format("Dear,<br/><br/>Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                                        Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                                    }

                                    break;
                            }
                        }
                        // Ends the 401 case. After the retry, control continues to the success and
                        // error checks below with whatever response now holds.
                        break;
                    // A 400 on the first attempt is recorded without a retry, and the body is
                    // parsed the same way as on the retry.
                    case 400:
                        //handle error
                        var stream = httpResponse.GetResponseStream();
                        var inputstr = new StreamReader(stream);
                        string responseRead = inputstr.ReadToEnd();
                        httpResponse.Close();
                        var badRequest = new JavaScriptSerializer().Deserialize<List<BadRequestResponseVM>>(responseRead);
                        err = string.Join(", ", badRequest.Select(x => x.Message));

                        using (var context = new EInvoice.Models.EInvoiceEntities())
                        {
                            context.ASNResponses.Add(new ASNResponse()
                            {
                                InvoiceNo = invoiceNum,
                                InvoiceDate = Convert.ToDateTime(invoiceDate),
                                CompCode = companyCode,
                                ERROR = err,
                                IsSuccess = false,
                                CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                                CreatedByDate = DateTime.Now,
                                Response = response != null ? new JavaScriptSerializer().Serialize(response) : string.Empty
                            });
                            context.SaveChanges();

                            string fromMail = Utility.EmailId;
                            var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                            List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                            string mailBody = string.Format("Dear,<br/><br/>Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                            Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                        }

                        break;
                    // Other HTTP statuses on the first attempt, and failures without a
                    // response, record only the base exception message.
                    default:
                        // GetBaseException returns the innermost exception, so a wrapped socket or
                        // name-resolution error supplies its own message.
                        err = webException.GetBaseException().Message;

                        using (var context = new EInvoice.Models.EInvoiceEntities())
                        {
                            context.ASNResponses.Add(new ASNResponse()
                            {
                                InvoiceNo = invoiceNum,
                                InvoiceDate = Convert.ToDateTime(invoiceDate),
                                CompCode = companyCode,
                                ERROR = err,
                                IsSuccess = false,
                                CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                                CreatedByDate = DateTime.Now,
                                Response = response != null ? new JavaScriptSerializer().Serialize(response) : string.Empty
                            });
                            context.SaveChanges();

                            string fromMail = Utility.EmailId;
                            var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                            List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                            string mailBody = string.Format("Dear,<br/><br/>Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                            Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                        }

                        break;
                }
            }

            // Success needs a response object, an empty Error and a non-null Output. After a
            // caught WebException, response is still the initial object, and this check and the
            // next one decide on its Error and Output values.
            if (response != null && string.IsNullOrWhiteSpace(response.Error) && response.Output != null)
            {
                foreach (var item in response.Output)
                {
                    // An ERROR value of "~" is replaced by null before it is saved and before the
                    // return value is chosen.
                    item.ERROR = item.ERROR == "~" ? null : item.ERROR;
                }
                using (var context = new EInvoice.Models.EInvoiceEntities())
                {
                    // Only the first output item is stored in the ASN columns. The whole response,
                    // with all items, is kept as JSON in Response.
                    context.ASNResponses.Add(new ASNResponse()
                    {
                        InvoiceNo = invoiceNum,
                        InvoiceDate = Convert.ToDateTime(invoiceDate),
                        CompCode = companyCode,
                        ASNNO = response.Output.FirstOrDefault()?.ASNNO,
                        INV_NO = response.Output.FirstOrDefault()?.INV_NO,
                        POREFR = response.Output.FirstOrDefault()?.POREFR,
                        QTY = response.Output.FirstOrDefault()?.QTY,
                        SLNO = response.Output.FirstOrDefault()?.SLNO,
                        ERROR = response.Output.FirstOrDefault()?.ERROR,
                        IsSuccess = true,
                        CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                        CreatedByDate = DateTime.Now,
                        Response = new JavaScriptSerializer().Serialize(response)
                    });
                    context.SaveChanges();

                    string fromMail = Utility.EmailId;
                    var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                    List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                    string mailBody = string.Format("Dear,<br/><br/>ASN request generated successfully for for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                    Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                }
            }
            else if (!string.IsNullOrWhiteSpace(response.Error))
            {
                // The stored error prefers the ERROR of the first output item and falls back to
                // response.Error.
                using (var context = new EInvoice.Models.EInvoiceEntities())
                {
                    context.ASNResponses.Add(new ASNResponse()
                    {
                        InvoiceNo = invoiceNum,
                        InvoiceDate = Convert.ToDateTime(invoiceDate),
                        CompCode = companyCode,
                        ERROR = response.Output?.FirstOrDefault()?.ERROR ?? response.Error,
                        IsSuccess = false,
                        CreatedById = context.Users.First(x => x.UserCode == Utility.UserCode).UserId,
                        CreatedByDate = DateTime.Now,
                        Response = new JavaScriptSerializer().Serialize(response)
                    });
                    context.SaveChanges();

                    string fromMail = Utility.EmailId;
                    var adminUserId = context.webpages_UsersInRoles.Where(x => x.RoleId == 1).Select(x => x.UserId).ToList();
                    List<string> toMailId = context.Users.Where(x => adminUserId.Contains(x.UserId)).Select(x => x.Email).ToList();
                    string mailBody = string.Format("Dear,<br/><br/>Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: {0}.<br/><br/><b>Response:<b/> {1}<br/><br/>Thanks & Regards", invoiceNum, new JavaScriptSerializer().Serialize(response));
                    Utility.SendMail(fromMail, string.Join(",", toMailId), null, "ASN Responses", mailBody, string.Empty, null, true);
                }
            }

            // err wins when a WebException was handled. Otherwise the ERROR of the first output
            // item is returned; on the success path that is null when it was "~", and then
            // response.Error is returned instead.
            return string.IsNullOrWhiteSpace(err) ? response.Output?.FirstOrDefault()?.ERROR ?? response.Error : err;
        }

        /// <summary>
        /// Returns the cached portal token from the first Authentications row with no GSTIN. It calls
        /// Utility.GetAuthToken only when no such row exists and stores the new token with TokenExpiry
        /// set to the current time. The stored expiry is not read here. Renewal relies on
        /// GenerateASN deleting the row after a 401.
        /// </summary>
        private string GetSetAuthToken()
        {
            // Stays empty when there is no cached row and Utility.GetAuthToken returns null or a
            // blank token. The empty string is then passed to the caller.
            string authToken = string.Empty;
            using (var context = new EInvoice.Models.EInvoiceEntities())
            {
                // On the cached path, auth stays this newly constructed object, and the check
                // below adds a row only if it carries a token.
                AuthResponse auth = new AuthResponse();
                var authentication = context.Authentications.FirstOrDefault(x => x.GSTIN == null);
                if (authentication != null)
                {
                    authToken = authentication.AuthToken;
                }
                else
                {
                    // Called only when no row without a GSTIN exists.
                    auth = Utility.GetAuthToken();
                }
                if (auth != null && !string.IsNullOrEmpty(auth.token))
                {
                    authToken = auth.token;
                    // The row is stored without a GSTIN, the condition that both this method and
                    // GenerateASN use to find the cached token.
                    context.Authentications.Add(new Authentication()
                    {
                        AuthToken = authToken,
                        TokenExpiry = DateTime.Now
                    });
                    context.SaveChanges();
                }
            }

            return authToken;
        }
        #endregion
    }
}
