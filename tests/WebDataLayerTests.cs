/*
 * Exercises the web part's repositories against a database reset before each test, with admin
 * signed in for company 100. AddInvoice stores a header and a line the way the job does, then lets
 * a test change the stored header through an EF context. Invoice rereads a header afterwards to
 * see what a repository call wrote. Page and Numbers build list filters and reduce results to
 * document numbers, and SetAppSetting changes one setting in memory for a single test. Each test
 * seeds rows, calls repository methods and checks lists, prints, counters, ASN results and
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using EInvoice.App_Code;
using EInvoice.Models;
using EInvoice.Repository;
using EInvoice.ViewModels;
using Xunit;

namespace EInvoice.Tests
{
    /// <summary>The web part's data layer through its repositories, with the host's part done by the example.</summary>
    public class WebDataLayerTests
    {
        /// <summary>
        /// Every invoice date is built from this fixed day, so date filters and formatted dates in
        /// the assertions do not depend on today.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 1);
        readonly InvoiceRepository repository = new InvoiceRepository();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a reset database
        /// with admin signed in for company 100.
        /// </summary>
        public WebDataLayerTests()
        {
            Db.Reset();
            Example.Program.SignIn("admin", "100");
        }

        /// <summary>An invoice stored as the job stores it (the given SQL), then given the columns of the case.</summary>
        static void AddInvoice(string number, DateTime date, int headerId, Action<tcisli951110> set = null)
        {
            // Header and line share the document number and header id. The line's tval 1180.5 and
            // sgst 90 are the amounts the print test later finds.
            var connection = ConfigurationManager.ConnectionStrings["EInvoiceConnection"].ConnectionString;
            Utility.InsertHeader(new Cisli951 { hdri = headerId, dcno = number, dcdt = date, sgst = "29AAACE1234F1Z5", bgst = "27AAACB2345C1Z3",
                byna = "Buyer " + number, byps = "27", shsc = "29", tavl = 1000, trdc = "LR" + headerId, byem = "buyer@buyer.example" }, connection);
            Utility.InsertLine(new Cisli952 { hrid = headerId, rsta = "R", docn = number, dodt = date, item = 1, itcd = "ITM-1", hncd = "73181500",
                qnty = 100, untp = 10, ttam = 1000, ptvl = 10, sgst = 90, tval = 1180.5m, rcda = DateTime.Now }, connection);
            // The callback edits the tracked header entity and SaveChanges writes what it changed;
            // with no callback the row stays as inserted.
            using (var context = new EInvoiceEntities())
            {
                set?.Invoke(context.tcisli951110.Single(x => x.t_dcno == number));
                context.SaveChanges();
            }
        }

        /// <summary>Changes a setting of the configuration that SignIn gave this test (the next test gets a fresh one).</summary>
        static void SetAppSetting(string key, string value)
        {
            // The private configSystem field and its non-public Configuration property are reached
            // by reflection. The key must already exist in appSettings, or Settings[key] is null
            // and the assignment throws.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            configuration.AppSettings.Settings[key].Value = value;
        }

        static tcisli951110 Invoice(string number)
        {
            // A new context for each read, so counts written by repository calls are seen rather
            // than an entity tracked earlier.
            using (var context = new EInvoiceEntities())
                return context.tcisli951110.Single(x => x.t_dcno == number);
        }

        /// <summary>
        /// Size 0 turns paging off; any other size asks for page 1 at that size, e.g. Page(1, ...)
        /// gives one row per page.
        /// </summary>
        static InvoiceVM Page(int size = 0, string orderBy = null, string direction = null) =>
            new InvoiceVM { PageNumber = 1, PageSize = size, IsPagingRequired = size > 0, OrderBy = orderBy, OrderDirection = direction };

        static IEnumerable<string> Numbers(IEnumerable<InvoiceVM> list) => list.Select(x => x.t_dcno);

        [Fact]
        public void InvoiceListsTakeTheirInvoicesWithPagingTotalsAndTheSellanexFlag()
        {
            // Invoices 1 and 2 have an IRN and 3 has none. Invoice 4 has one too but is moved to
            // company 200, so the signed-in company's lists leave it out.
            AddInvoice("BTB260000001", Day, 1, x => { x.t_irnn = "IRN1"; x.t_ewno = "EWB1"; x.PrintedCount = 1; x.t_bcst = "C0001"; });
            AddInvoice("BTB260000002", Day.AddDays(1), 2, x => { x.t_irnn = "IRN2"; x.PrintedSignedInvoiceCount = 1; x.t_bcst = "C0002"; });
            AddInvoice("BTB260000003", Day.AddDays(2), 3);
            AddInvoice("BTB260000004", Day.AddDays(3), 4, x => x.t_irnn = "IRN4");
            Db.Execute("UPDATE tcisli951110 SET t_comp = 200 WHERE t_dcno = @p0", "BTB260000004");

            // Two generated invoices in company 100 at one per page: descending number puts 2
            // first, with TotalRecords 2 and TotalPageCount 2 / 1 = 2.
            var page = repository.GetInvoiceIRNGenerated(Page(1, "t_dcno", "desc")).ToList();
            Assert.Equal(new[] { "BTB260000002" }, Numbers(page));
            Assert.Equal(2, page[0].TotalRecords);
            Assert.Equal(2, page[0].TotalPageCount);
            var generated = repository.GetInvoiceIRNGenerated(Page()).ToList();
            Assert.Equal(new[] { "BTB260000002", "BTB260000001" }, Numbers(generated)); // newest first, company 100 only
            // The flag differs only by customer code here, C0001 against C0002.
            Assert.True(generated.Single(x => x.t_dcno == "BTB260000001").IsSellanex);
            Assert.False(generated.Single(x => x.t_dcno == "BTB260000002").IsSellanex);
            Assert.Equal(new[] { "BTB260000003" }, Numbers(repository.GetInvoiceIRNNotGenerated(Page())));
            // Only invoice 2 has an IRN but no e-way bill number.
            Assert.Equal(new[] { "BTB260000002" }, Numbers(repository.GetNonEwayBill(Page())));
            Assert.Equal(new[] { "BTB260000001" }, Numbers(repository.GetInvoiceSigned(Page())));
            // Reprint takes the invoice with PrintedCount 1; signed reprint takes the one with
            // PrintedSignedInvoiceCount 1.
            Assert.Equal(new[] { "BTB260000001" }, Numbers(repository.GetInvoiceReprint(Page())));
            Assert.Equal(new[] { "BTB260000002" }, Numbers(repository.GetInvoiceSignedReprint(Page())));
            Assert.Equal(new[] { "BTB260000001", "BTB260000002" }, Numbers(repository.GetInvoiceReport(Page(0, "t_dcdt", "asc"))));
            Assert.Equal(1000m, repository.GetInvoiceReport(Page()).First().t_tavl);

            using (var context = new EInvoiceEntities())
            {
                // A successful ASN response for invoice 1 in company 100 turns its flag off in the
                // next query.
                context.ASNResponses.Add(new ASNResponse { InvoiceNo = "BTB260000001", InvoiceDate = Day, CompCode = 100, IsSuccess = true });
                context.SaveChanges();
            }
            Assert.False(repository.GetInvoiceReprint(Page()).Single().IsSellanex); // its ASN is sent
        }

        [Fact]
        public void RangeListsFilterBySearchDatesPrefixAndNumberAndIsAllWidensThem()
        {
            // Invoice 11 is on the day and the other three are five days later. Invoice 14 has
            // never been printed, and 13 has another prefix.
            AddInvoice("BTB260000011", Day, 11, x => { x.t_irnn = "IRN11"; x.PrintedCount = 2; });
            AddInvoice("BTB260000012", Day.AddDays(5), 12, x => { x.t_irnn = "IRN12"; x.PrintedCount = 1; });
            AddInvoice("WLX260000013", Day.AddDays(5), 13, x => { x.t_irnn = "IRN13"; x.PrintedCount = 1; });
            AddInvoice("BTB260000014", Day.AddDays(5), 14, x => { x.t_irnn = "IRN14"; });

            Func<Action<InvoiceVM>, IEnumerable<string>> reprint = set => { var filter = Page(0, "t_dcno", "asc"); set(filter); return Numbers(repository.GetInvoiceReprint(filter)); };
            // From the next day on: the two printed invoices five days later, with 14 left out as
            // unprinted.
            Assert.Equal(new[] { "BTB260000012", "WLX260000013" }, reprint(x => x.InvoiceFromDate = Day.AddDays(1)));
            Assert.Equal(new[] { "BTB260000011", "BTB260000012" }, reprint(x => x.InvoicePrefix = "BTB"));
            // The number range applies to the part after the prefix: 260000012 to 260000013 leaves
            // only 12, as 13 carries WLX.
            Assert.Equal(new[] { "BTB260000012" }, reprint(x => { x.InvoicePrefix = "BTB"; x.InvoiceFromNumber = 260000012; x.InvoiceToNumber = 260000013; }));
            // IsAll brings in the unprinted 14, while the from-number still drops 11.
            Assert.Equal(new[] { "BTB260000012", "BTB260000014" }, reprint(x => { x.InvoicePrefix = "BTB"; x.InvoiceFromNumber = 260000012; x.IsAll = true; }));
            // The search text matches the buyer name Buyer BTB... despite the different case, and
            // the to-date keeps only 11.
            Assert.Equal(new[] { "BTB260000011" }, reprint(x => { x.InvoiceToDate = Day; x.SearchText = "buyer btb"; }));
            Assert.Empty(reprint(x => x.SearchText = "nobody"));
        }

        [Fact]
        public void TheErrorListShowsTheSignedInModulesErrors()
        {
            using (var context = new EInvoiceEntities())
            {
                // Two rows are for module 110 on different days and one is for module 1, which the
                // list is expected to leave out.
                context.ErrorDetails.Add(new ErrorDetail { Invoice_Num = "BTB1", ErrorDetails = "older", ErrorDate = Day, Moduleid = 110 });
                context.ErrorDetails.Add(new ErrorDetail { Invoice_Num = "BTB2", ErrorDetails = "newer", ErrorDate = Day.AddDays(1), Moduleid = 110 });
                context.ErrorDetails.Add(new ErrorDetail { Invoice_Num = "BTB3", ErrorDetails = "other module", ErrorDate = Day, Moduleid = 1 });
                context.SaveChanges();
            }
            var errors = repository.GetErrorDetail(new ErrorDetailVM()).ToList();
            // Newest first, and TotalRecords counts only the two module 110 rows.
            Assert.Equal(new[] { "newer", "older" }, errors.Select(x => x.ErrorDetails));
            Assert.Equal(2, errors[0].TotalRecords);
            Assert.Equal("BTB1", repository.GetErrorDetail(new ErrorDetailVM { SearchText = "old" }).Single().Invoice_Num);
        }

        [Fact]
        public void DigitalSignaturesAreListedPerCompanyAndDeleted()
        {
            using (var context = new EInvoiceEntities())
            {
                context.DigitalSignatureDocuments.Add(new DigitalSignatureDocument { t_comp = 100, FileName = "sign100.pfx", Password = "p", UploadedOn = Day });
                context.DigitalSignatureDocuments.Add(new DigitalSignatureDocument { t_comp = 200, FileName = "sign200.pfx", Password = "q", UploadedOn = Day });
                context.SaveChanges();
            }
            // Filtering by t_comp 100 returns that company's one row, while an empty filter
            // returns both.
            var list = repository.GetDigitalSignature(new DigitalSignatureVM { t_comp = 100 }).Single();
            Assert.Equal("Supplier Engineering Ltd", list.CompanyName);
            // The company name comes from company data, and the date is shown as day/month/year
            // hours:minutes.
            Assert.Equal("01/12/2026 00:00", list.UploadedOnFormated);
            Assert.Equal(2, repository.GetDigitalSignature(new DigitalSignatureVM()).Count());

            Assert.True(repository.DeleteDigitalSignature(new DigitalSignatureVM { t_comp = 100 }));
            // The second delete finds nothing left for company 100 and returns false; company
            // 200's file stays.
            Assert.False(repository.DeleteDigitalSignature(new DigitalSignatureVM { t_comp = 100 }));
            Assert.Equal("sign200.pfx", repository.GetDigitalSignature(new DigitalSignatureVM()).Single().FileName);
        }

        [Fact]
        public void SellanexCustomerMasterIsAddedUpdatedDeletedAndListedById()
        {
            var master = new SellanexCustomerMasterRepository();
            Assert.True(master.AddSellanexCustomerMaster(new SellanexCustomerMasterVM { CustomerCode = "C0100", CustomerName = "New Customer" }));
            var added = master.GetSellanexCustomerMaster(new SellanexCustomerMasterVM { SearchText = "C0100" }).Single();

            master.UpdateSellanexCustomerMaster(new SellanexCustomerMasterVM { Id = added.Id, CustomerCode = "C0101", CustomerName = "Renamed" });
            var byId = master.GetSellanexCustomerMaster(new SellanexCustomerMasterVM { Id = added.Id }).Single();
            Assert.Equal("Renamed", byId.CustomerName);
            // Page 2 at two per page holds a single row, while TotalRecords 3 counts every master
            // row, the added one included.
            Assert.Equal(3, master.GetSellanexCustomerMaster(new SellanexCustomerMasterVM { PageSize = 2, IsPagingRequired = true, PageNumber = 2 }).Single().TotalRecords);

            master.DeleteSellanexCustomerMaster(new SellanexCustomerMasterVM { Id = added.Id });
            Assert.DoesNotContain(master.GetSellanexCustomerMaster(new SellanexCustomerMasterVM()), x => x.CustomerCode == "C0101");
            // After the delete, an invoice for the renamed code C0101 is not Sellanex.
            AddInvoice("BTB260000021", Day, 21, x => x.t_bcst = "C0101");
            Assert.False(repository.IsSellanexInvoice("BTB260000021", Day, 100));
        }

        [Fact]
        public void TheInvoicePrintFillsTheTemplateAndCountsPrints()
        {
            AddInvoice("BTB260000031", Day, 31, x => { x.t_irnn = "IRN31"; x.t_qrcode = "signed-qr-text"; x.t_ewno = "EWB31"; });
            // The placeholders are joined by '|' so the filled result splits back into one part
            // per placeholder, in this order.
            var template = "[LogoPath]|[BarCodeImage]|[QRCode]|[MicroQRCode]|[t_dcno]|[t_dcdt]|[t_irnn]|[OrigDocNo]|[StateName1]|[StateName2]|[TableData]";

            var html = repository.GenerateHTML("BTB260000031", Day, 100, template, 1).Split('|');
            Assert.Equal("http://127.0.0.1/Content/Documents/TTPBigLogo.png", html[0]);
            Assert.StartsWith("<div style='float:right;'><img src='data:image/png;base64,", html[1]);
            Assert.StartsWith("data:image/png;base64,", html[2]);
            Assert.StartsWith("data:image/png;base64,", html[3]);
            // The number shows its last four characters and the date is day/month/year. OrigDocNo
            // wraps trdc, and the states come from the header's codes 27 and 29.
            Assert.Equal(new[] { "0031", "01/12/2026", "IRN31", "<b>Orig.Doc.No. : LR31</b><br />", "Maharashtra", "Karnataka" }, html.Skip(4).Take(6));
            Assert.Contains(">1180.50</td>", html[10]);
            // Only the line's SGST of 90 is set, so the total row reads 0, 90 and 0.
            Assert.Contains(">0.00<br/>90.00<br/>0.00</td>", html[10].Substring(html[10].IndexOf("Total</td>"))); // CGST / SGST / IGST summed
            Assert.Contains(">One Thousand  One Hundred Eighty Rupee And Fifty Paise Only.</td>", html[10]);
            Assert.Equal(1, Invoice("BTB260000031").PrintedCount);

            // Print type 2 raises PrintedCount to 2 and also PrintedSignedInvoiceCount to 1.
            repository.GenerateHTML("BTB260000031", Day, 100, template, 2);
            Assert.Equal(2, Invoice("BTB260000031").PrintedCount);
            Assert.Equal(1, Invoice("BTB260000031").PrintedSignedInvoiceCount);
            // The invoice belongs to company 100, so a request for company 200 gets null.
            Assert.Null(repository.GenerateHTML("BTB260000031", Day, 200, template, 1));
            // Words in lakh grouping, keeping the double space and trailing space the converter
            // leaves.
            Assert.Equal("Twenty Five Lakh  Three Thousand ", repository.ConvertWord(2503000));
        }

        [Fact]
        public void TheEwayBillPrintFillsTheTemplateAndCountsPrints()
        {
            AddInvoice("BTB260000041", Day, 41, x => { x.t_ewno = "EWB41"; x.t_ewdt = "2026-12-01 10:00:00"; x.t_trid = "T1"; x.t_trsm = "Road"; });

            // The same '|' split as the invoice print; the ampersand in the transporter text comes
            // back HTML-encoded.
            var html = repository.GenerateEwayBillPrint("BTB260000041", "[EwayBillNo]|[Transporter]|[HSNCode]|[DocumentDate]|[QRCode]").Split('|');
            Assert.Equal(new[] { "EWB41", "T1 &amp; Road", "73181500", "01/12/2026" }, html.Take(4));
            Assert.StartsWith("data:image/png;base64,", html[4]);
            Assert.Equal(1, Invoice("BTB260000041").PrintedEwayBillCount);
        }

        [Fact]
        public void SignedFileNamesAsnAndTransportDetailsAreKept()
        {
            AddInvoice("BTB260000051", Day, 51);
            AddInvoice("BTB260000052", Day, 52);
            repository.SetFileName("first.pdf", "BTB260000051", Day, 100);
            // A second SetFileName replaces the first name rather than adding one.
            repository.SetFileName("second.pdf", "BTB260000051", Day, 100);
            Assert.Equal("second.pdf", repository.GetFileName("BTB260000051", Day, 100));
            Assert.Null(repository.GetFileName("BTB260000052", Day, 100));

            // Item1 is the header and Item2 the line; UpdateASNDetails saves both, as the fresh
            // reads below show.
            var details = repository.GetASNDetails("BTB260000051", Day, 100);
            details.Item1.t_vrpo = "PO-9";
            details.Item2.t_ttam = 999;
            repository.UpdateASNDetails(details.Item1, details.Item2);
            Assert.Equal("PO-9", repository.GetASNDetails("BTB260000051", Day, 100).Item1.t_vrpo);
            Assert.Equal(999, repository.GetASNDetails("BTB260000051", Day, 100).Item2.t_ttam);

            var header = Invoice("BTB260000051");
            header.t_trid = "29AAACT3456D1Z1";
            header.t_vhno = "KA01AB1234";
            repository.UpdateEwayBillDetails(header);
            // Updating the transport details also sets IsEwayBillUpdated.
            Assert.True(Invoice("BTB260000051").IsEwayBillUpdated);
            Assert.Equal("KA01AB1234", Invoice("BTB260000051").t_vhno);

            // Both headers named by id get the transporter, mode "2" stored as the number 2, and
            // the document date.
            repository.GenerateEwayBill(new GenerateEwayBillRequest { HDRIds = new List<int> { 51, 52 }, TransId = "T9", TransMode = "2", Distance = "120", TransDocDate = Day });
            Assert.All(new[] { "BTB260000051", "BTB260000052" }.Select(Invoice), x => { Assert.Equal("T9", x.t_trid); Assert.Equal(2, x.t_trmd); Assert.Equal(Day, x.t_trdt); });
        }

        [Fact]
        public void GenerateAsnStoresTheResultRenewsAStaleTokenAndKeepsTheMessagesOfABadRequest()
        {
            AddInvoice("BTB260000061", Day, 61, x => { x.t_vrpo = "PO-61"; x.t_irnn = "IRN61"; });
            // The request is a JSON object of strings. Inv_No is the number's last four
            // characters, Qty is the line quantity, Inv_Dt is day.month.year and CgstVal is empty,
            // as no CGST is set.
            var request = repository.GetASNGenerateRequestDate("BTB260000061", Day, 100, new byte[] { 1, 2, 3 });
            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(request);
            Assert.Equal("0061", fields["Inv_No"]);
            Assert.Equal("100", fields["Qty"]);
            Assert.Equal("01.12.2026", fields["Inv_Dt"]);
            Assert.Equal("", fields["CgstVal"]);

            // The job's rows come first: its GSTIN row, then its ERP token, which the ASN portal refuses: 401, then a fresh token.
            Db.Execute("INSERT INTO \"Authentications\" (\"AuthToken\", \"TokenExpiry\") VALUES ('erp-token', @p0)", DateTime.Now);
            // The mail log length is taken before the call, so only mail written by this call is
            // searched.
            int mailStart = System.IO.File.ReadAllText(Db.MailLog).Length;
            // Null means the ASN was generated.
            Assert.Null(repository.GenerateASN(request, "BTB260000061", "01/12/2026", 100));
            Assert.Contains("ASN request generated successfully for for Invoice: BTB260000061.<br/><br/><b>Response:<b/> {\"Output\":[{", System.IO.File.ReadAllText(Db.MailLog).Substring(mailStart));
            using (var context = new EInvoiceEntities())
            {
                var stored = context.ASNResponses.Single();
                Assert.True(stored.IsSuccess);
                Assert.StartsWith("ASN", stored.ASNNO);
                Assert.Equal("PO-61", stored.POREFR);
                Assert.Equal(1, stored.CreatedById);
                // The token row without a GSTIN no longer holds the inserted value. The GSTIN row
                // carries the seller's GSTIN from the header.
                Assert.NotEqual("erp-token", context.Authentications.Single(x => x.GSTIN == null).AuthToken);
                Assert.Equal("29AAACE1234F1Z5", context.Authentications.Single(x => x.GSTIN != null).GSTIN);
            }

            // With PORefr null and Qty empty, the two messages are joined with ', ', returned, and
            // stored as the failure row's ERROR.
            var bad = request.Replace("\"PORefr\":\"PO-61\"", "\"PORefr\":null").Replace("\"Qty\":\"100\"", "\"Qty\":\"\"");
            mailStart = System.IO.File.ReadAllText(Db.MailLog).Length;
            Assert.Equal("PORefr is required, Qty is required", repository.GenerateASN(bad, "BTB260000061", "01/12/2026", 100));
            Assert.Contains("Generate ASN request failed.<br/>Can you please check failed ASN Response message for Invoice: BTB260000061", System.IO.File.ReadAllText(Db.MailLog).Substring(mailStart));
            using (var context = new EInvoiceEntities())
                Assert.Equal("PORefr is required, Qty is required", context.ASNResponses.Single(x => x.IsSuccess == false).ERROR);
            // Only the successful row matches the search.
            var list = new ASNResponseRepository().GetASNResponse(new ASNResponseVM { SearchText = "ASN" }).Single();
            Assert.True(list.IsSuccess);

            // The portal out of reach: no HTTP response, yet a failure row and its message.
            SetAppSetting("ASNPortalUrl", "http://127.0.0.1:1");
            string unreachable = repository.GenerateASN(request, "BTB260000061", "01/12/2026", 100);
            Assert.False(string.IsNullOrEmpty(unreachable));
            using (var context = new EInvoiceEntities())
                Assert.Equal(unreachable, context.ASNResponses.Where(x => x.IsSuccess == false).OrderByDescending(x => x.CreatedByDate).First().ERROR);
        }

        [Fact]
        public void LookupsAnswerFromTheDatabase()
        {
            AddInvoice("BTB260000071", Day, 71, x => { x.t_bcst = "C0002"; x.t_irnn = "IRN71"; x.t_orno = "SO-1"; x.PrintedCount = 1; });
            // Customer C0002 on Day makes this a FIAT invoice; a day later no invoice matches.
            Assert.True(repository.IsFIATInvoice("BTB260000071", Day, 100));
            Assert.False(repository.IsSellanexInvoice("BTB260000071", Day, 100));
            Assert.False(repository.IsFIATInvoice("BTB260000071", Day.AddDays(1), 100));
            Assert.Equal("buyer@buyer.example", repository.GetHeaderEmail("BTB260000071"));
            Assert.Equal("27", InvoiceRepository.GetStateCode("Maharashtra"));
            Assert.Equal("Karnataka", InvoiceRepository.GetStateName("29"));
            Assert.Equal("Buyer BTB260000071", repository.GetInvoiceCustomer().Single().CustomerName);
            // Without a user both companies are listed, admin gets only 100, and an unknown user
            // gets none.
            Assert.Equal(new[] { "Supplier Engineering Ltd", "Supplier Exports Ltd" }, repository.GetCompanyData().Select(x => x.Description));
            Assert.Equal(100, repository.GetCompanyData("admin").Single().Company);
            Assert.Empty(repository.GetCompanyData("nobody"));
            // The result is sorted because order is not checked. WLX comes from the reset
            // database, as this test adds only a BTB invoice.
            Assert.Equal(new[] { "BTB", "WLX" }, repository.GetInvoicePrefix().Select(x => x.InvoicePrefixName).OrderBy(x => x));
        }
    }
}
