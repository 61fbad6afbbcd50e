using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EInvoice.App_Code;
using EInvoice.Models;
using EInvoiceLXConsoleApp;
using Xunit;

namespace EInvoice.Tests
{
    /// <summary>The nightly job, run as the scheduler runs it and step by step, against the stand-ins.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from reset data and a
        /// fresh record file.
        /// </summary>
        public JobTests() { Db.Reset(); }

        /// <summary>Runs the job as the scheduler does: at the given local hour, from a folder other than its own.</summary>
        static void RunJob(int localHour)
        {
            // Hour 3 falls inside the job's working window and hour 12 outside it, as the tests
            // below show. The TZ set here stays in force for the rest of the process.
            Db.AtLocalHour(localHour);
            Directory.SetCurrentDirectory(Path.GetTempPath());
            // Main gets an empty argument array. An exception escaping Main reaches the test
            // wrapped in a TargetInvocationException.
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        /// <summary>Gives the stand-in's sample records fresh invoice numbers, so the portal has not seen them.</summary>
        static string[] FreshMingleRecords()
        {
            string first = Db.NewInvoiceNumber(), second = Db.NewInvoiceNumber(), third = Db.NewInvoiceNumber();
            // Reset copies the record file afresh for each test, so the three fixed sample numbers
            // are always there to replace.
            File.WriteAllText(Db.MingleRecords, File.ReadAllText(Db.MingleRecords).Replace("BTB26270001", first).Replace("BTB26270002", second).Replace("BTB26270003", third));
            return new[] { first, second, third };
        }

        /// <summary>
        /// Single makes the test fail if the number is absent from the file or appears twice.
        /// </summary>
        static XElement MingleRecord(string invoiceNumber) =>
            XDocument.Load(Db.MingleRecords).Root.Elements("EinvoiceAPI").Single(x => (string)x.Element("InvoiceNo") == invoiceNumber);

        [Fact]
        public void OneRunTakesInvoicesFromMingleToIrnAndEwayBillAndReportsBack()
        {
            var numbers = FreshMingleRecords();
            // Hour 3 lies inside the window, so this one run pulls, registers, issues e-way bills,
            // reports back and mails.
            RunJob(3);

            using (var context = new EInvoiceEntities())
            {
                var goods = context.tcisli951110.Single(x => x.t_dcno == numbers[0]);
                Assert.Equal(64, goods.t_irnn.Length);
                Assert.False(string.IsNullOrEmpty(goods.t_acno));
                Assert.Equal(12, goods.t_ewno.Length);
                Assert.False(goods.t_eror);
                // Counts the line rows of the first two invoices together, so the check holds
                // however the sample lines are split between them.
                Assert.Equal(2, context.tcisli952110.Count(x => x.t_docn == numbers[0] || x.t_docn == numbers[1]));
                // The portal refuses the second (no buyer GSTIN): logged once per attempt, the second attempt included.
                Assert.Equal(2, context.ErrorDetails.Count(x => x.Invoice_Num == numbers[1] && x.Moduleid == 110));
                // A row with an empty invoice number is what an exception over the whole run
                // writes (see AnExceptionEndsInAnErrorDetailsRow), so none must exist here.
                Assert.Empty(context.ErrorDetails.Where(x => x.Invoice_Num == ""));
                // A services-only invoice gets an IRN but no e-way bill, and that is not counted
                // as an error.
                var services = context.tcisli951110.Single(x => x.t_dcno == numbers[2]); // all lines IsServices Y
                Assert.Null(services.t_ewno);
                Assert.False(services.t_eror);
            }
            var reported = MingleRecord(numbers[0]);
            Assert.Equal("S", (string)reported.Element("RecordStatus"));
            Assert.Equal(64, ((string)reported.Element("IRN")).Length);
            Assert.Equal("S", (string)MingleRecord(numbers[2]).Element("RecordStatus"));
            Assert.Equal(64, ((string)MingleRecord(numbers[2]).Element("IRN")).Length);
            var failed = MingleRecord(numbers[1]);
            Assert.Equal("E", (string)failed.Element("RecordStatus"));
            Assert.Equal("Invalid JSON: BuyerDtls.Gstin required", (string)failed.Element("Remarks"));
            Assert.Contains("Invoice No.: " + numbers[0] + " / IRN No:- ", File.ReadAllText(Db.MailLog));
        }

        [Fact]
        public void OutsideItsWindowTheJobDoesNothing()
        {
            FreshMingleRecords();
            // At noon the job quits before its first step: nothing is stored, nothing is logged
            // and no ERP token row, the one with a null GSTIN, is written.
            RunJob(12);

            using (var context = new EInvoiceEntities())
            {
                Assert.Empty(context.tcisli951110);
                Assert.Empty(context.ErrorDetails);
                Assert.Null(context.Authentications.FirstOrDefault(x => x.GSTIN == null));
            }
        }

        [Fact]
        public void AnExceptionEndsInAnErrorDetailsRow()
        {
            Db.Execute("UPDATE \"ParameterConfigurations\" SET \"ParameterValue\" = 'wrong' WHERE \"ParameterID\" = 'MinglePassword'");
            RunJob(3);

            using (var context = new EInvoiceEntities())
            {
                var error = context.ErrorDetails.Single();
                Assert.Equal("", error.Invoice_Num);
                Assert.Equal(110, error.Moduleid);
                Assert.Contains("401", error.ErrorDetails);
            }
        }

        /// <summary>Stores the stand-in's records through the job's pull step and logs in to the portal.</summary>
        static string[] StoreFreshInvoices()
        {
            RunJob(12); // sets the job's culture, and does nothing else at this hour
            var numbers = FreshMingleRecords();
            // The order matters: the ERP token is needed to pull the records, and the portal login
            // stores the token and session key that GenerateIRN then uses.
            Program.GetMingleData(Program.GetSetMingleAuthToken());
            Program.GetSetAuthToken();
            return numbers;
        }

        [Fact]
        public void AMingleRecordIsMappedWithTheJobsCultureAndStoredWithTheGivenSql()
        {
            // Without this run the parsing below would use the test host's culture, not the job's.
            RunJob(12);
            // The slash in DocumentDate comes escaped, the total has a group separator, BuyerPhone
            // is 0 and VehicleType is empty. The first line's TotalItemValue is not a number, and
            // the second line lacks most fields.
            var record = XElement.Parse("<EinvoiceAPI><HeaderID>7</HeaderID><InvoiceNo>WLX00000077</InvoiceNo><DocumentDate>03\\/11\\/2026</DocumentDate>" +
                "<BuyerTradeName>Trade Name</BuyerTradeName><BuyerPhone>0</BuyerPhone><TotalAccValue>1,234.50</TotalAccValue><VehicleType></VehicleType><Error></Error>" +
                "<EinvoiceLinesAPI><SLNo>1</SLNo><Quantity>2</Quantity><Price>617.25</Price><TotalItemValue>x</TotalItemValue></EinvoiceLinesAPI>" +
                "<EinvoiceLinesAPI><SLNo>2</SLNo><Quantity>1</Quantity></EinvoiceLinesAPI></EinvoiceAPI>");
            var connection = System.Configuration.ConfigurationManager.ConnectionStrings["EInvoiceConnection"].ConnectionString;

            var header = Utility.MapHeader(record);
            // InsertHeader returns the invoice number of the stored header.
            Assert.Equal("WLX00000077", Utility.InsertHeader(header, connection));
            foreach (var line in Utility.MapLines(record))
                Utility.InsertLine(line, connection);

            using (var context = new EInvoiceEntities())
            {
                var stored = context.tcisli951110.Single();
                Assert.Equal(new DateTime(2026, 11, 3), stored.t_dcdt); // day first
                Assert.Equal("Trade Name", stored.t_byna); // blank legal name falls back to the trade name
                // A phone of 0 is stored as an empty string.
                Assert.Equal("", stored.t_byph);
                Assert.Equal(1234.5, stored.t_tavl);
                // An empty vehicle type becomes 0.
                Assert.Equal(0, stored.t_vhty);
                Assert.Equal(false, stored.t_eror);
                // Neither the company 100 nor the currency USD appears in the record.
                Assert.Equal(100, stored.t_comp);
                Assert.Equal("USD", stored.t_frcr);
                var lines = context.tcisli952110.OrderBy(x => x.t_item).ToList();
                // SLNo 1 and 2 become the lines' t_item values.
                Assert.Equal(new[] { 1, 2 }, lines.Select(x => x.t_item));
                // Each line takes the header's document date.
                Assert.All(lines, x => Assert.Equal(stored.t_dcdt, x.t_dodt));
                Assert.Equal(617.25, lines[0].t_untp);
                Assert.Equal(0, lines[0].t_tval); // unparseable amounts become 0
            }
        }

        [Fact]
        public void StateCodesAndUnitsAreLookedUp()
        {
            // A value that is already a code comes back unchanged.
            Assert.Equal("27", Program.GetStateCode("27"));
            Assert.Equal("29", Program.GetStateCode("Karnataka"));
            // An unknown state name gives null, while an empty one gives an empty string.
            Assert.Null(Program.GetStateCode("Atlantis"));
            Assert.Equal("", Program.GetStateCode(""));
            // Units are trimmed and matched without regard to case; a unit with no mapping comes
            // back as given.
            Assert.Equal("NOS", Program.GetUOM("  numbers "));
            Assert.Equal("Boxes", Program.GetUOM("Boxes"));
        }

        [Fact]
        public void TheSessionKeyEncryptionRoundTrips()
        {
            var key = Convert.ToBase64String(Utility.GenerateSecureKey());
            var text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"Irn\":\"abc\"}"));
            // Both the text and the key go in as Base64 strings, but decryption takes the key as
            // raw bytes.
            var encrypted = Utility.EncryptBySymmetricKey(text, key);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Utility.DecryptBySymmetricKey(encrypted, Convert.FromBase64String(key)));
            // A five-byte key is refused with an exception.
            Assert.ThrowsAny<Exception>(() => Utility.EncryptBySymmetricKey(text, Convert.ToBase64String(new byte[5])));
        }

        [Fact]
        public void PullStoresNewRecordsOnceWithACachedErpToken()
        {
            RunJob(12);
            var numbers = FreshMingleRecords();
            var token = Program.GetSetMingleAuthToken();

            // The first pull returns the numbers of the new records it stored, in file order.
            Assert.Equal(numbers, Program.GetMingleData(token));
            // A second pull stores nothing and returns nothing, because those numbers are already
            // in the table.
            Assert.Empty(Program.GetMingleData(Program.GetSetMingleAuthToken()));
            // A token that has not neared its expiry is reused from the Authentications row, not
            // fetched again.
            Assert.Equal(token, Program.GetSetMingleAuthToken());
            // The ERP token lives in the row whose GSTIN is null. DateTime.Now here and in the job
            // read the same TZ, so both agree on the time.
            Db.Execute("UPDATE \"Authentications\" SET \"TokenExpiry\" = @p0 WHERE \"GSTIN\" IS NULL", DateTime.Now.AddMinutes(9));
            // An expiry nine minutes ahead already counts as due, so a new token is fetched.
            Assert.NotEqual(token, Program.GetSetMingleAuthToken());
            // The second pull and the refresh added no rows: three headers, one per record.
            using (var context = new EInvoiceEntities())
                Assert.Equal(3, context.tcisli951110.Count());
        }

        [Fact]
        public void PortalLoginStoresTokenAndSessionKeyAndARefusedOneStoresNothing()
        {
            // With a wrong portal password the login is refused, and the single Authentications
            // row keeps a null token.
            Db.Execute("UPDATE \"ParameterConfigurations\" SET \"ParameterValue\" = 'wrong' WHERE \"ParameterID\" = 'Password'");
            Program.GetSetAuthToken();
            using (var context = new EInvoiceEntities())
                Assert.Null(context.Authentications.Single().AuthToken);

            Db.Execute("UPDATE \"ParameterConfigurations\" SET \"ParameterValue\" = 'sandbox-password' WHERE \"ParameterID\" = 'Password'");
            var session = Program.GetSetAuthToken();
            using (var context = new EInvoiceEntities())
            {
                var stored = context.Authentications.Single();
                Assert.Equal((string)session.authToken, stored.AuthToken);
                // The stored session key decodes to 32 bytes.
                Assert.Equal(32, Convert.FromBase64String(stored.SEK).Length);
                // The expiry must have moved away from the year 2000.
                Assert.NotEqual(2000, stored.TokenExpiry.Year);
            }
        }

        [Fact]
        public void RegistrationStoresIrnQrAckAndEwayBillMailsThemAndRecoversADuplicate()
        {
            var numbers = StoreFreshInvoices();
            var number = numbers[0];
            // Module 110 is the value the job's own run writes in ErrorDetails.
            Program.GenerateIRN(number, 110);

            tcisli951110 first;
            using (var context = new EInvoiceEntities())
                first = context.tcisli951110.Single(x => x.t_dcno == number);
            Assert.Equal(64, first.t_irnn.Length);
            // The QR code is kept as three dot-separated parts.
            Assert.Equal(3, first.t_qrcode.Split('.').Length);
            Assert.Equal("ACT", first.t_nici);
            Assert.NotNull(first.t_acdt);
            Assert.NotNull(first.t_ewvl);
            Assert.Contains("/ Eway Bill No:-" + first.t_ewno + " /", File.ReadAllText(Db.MailLog));

            // Clearing the registration fields makes the job register the same invoice again, so
            // the portal sees a number it has already registered.
            Db.Execute("UPDATE tcisli951110 SET t_irnn = NULL, t_acno = NULL, t_qrcode = NULL, t_ewno = NULL WHERE t_dcno = @p0", number);
            // The job recovers the existing IRN, acknowledgement, QR code and e-way bill instead
            // of logging an error.
            Program.GenerateIRN(number, 110);
            using (var context = new EInvoiceEntities())
            {
                var again = context.tcisli951110.Single(x => x.t_dcno == number);
                Assert.Equal(first.t_irnn, again.t_irnn);
                Assert.Equal(first.t_acno, again.t_acno);
                Assert.Equal(first.t_qrcode, again.t_qrcode);
                Assert.Equal(first.t_ewno, again.t_ewno); // 4002: the bill already issued is fetched
                Assert.Empty(context.ErrorDetails);
            }

            // One that throws on the way (a buyer PIN with a space) is logged, flagged and returned, and so reported.
            Db.Execute("UPDATE tcisli951110 SET t_bypn = '411 005' WHERE t_dcno = @p0", numbers[2]);
            Assert.Equal(new[] { numbers[2] }, Program.GenerateIRN(numbers[2], 110));
            // GenerateIRN returns the numbers that failed, here only the one whose PIN holds a
            // space. Passing them on reports each back as E.
            Utility.UpdateFailedMingleIRNData(Program.GetSetMingleAuthToken(), new[] { numbers[2] }.ToList());
            Assert.Equal("E", (string)MingleRecord(numbers[2]).Element("RecordStatus"));
            // The remark is the message of the FormatException raised when "411 005" is parsed as
            // a number.
            Assert.Equal("Input string was not in a correct format.", (string)MingleRecord(numbers[2]).Element("Remarks"));
        }

        [Fact]
        public void TheSeparateEwayBillPassIssuesBillsAndRecoversExistingOnes()
        {
            var numbers = StoreFreshInvoices();
            Program.GenerateIRN(numbers[0], 110);
            Db.Execute("UPDATE tcisli952110 SET t_iser = 'Y' WHERE t_docn = @p0", numbers[1]);
            // A buyer GSTIN is set because the portal refuses this invoice without one, as the
            // first test shows.
            Db.Execute("UPDATE tcisli951110 SET t_bgst = '29AAACB9999C1Z1' WHERE t_dcno = @p0", numbers[1]);
            Program.GenerateIRN(numbers[1], 110); // services only: IRN without an e-way bill
            string issued;
            using (var context = new EInvoiceEntities())
                issued = context.tcisli951110.Single(x => x.t_dcno == numbers[0]).t_ewno;
            // This statement has no WHERE clause, so every header row loses its e-way bill and
            // error flag and is marked as updated.
            Db.Execute("UPDATE tcisli951110 SET t_ewno = NULL, t_eror = false, \"IsEwayBillUpdated\" = true");

            // The separate pass takes the parameters and suppliers as lists read beforehand.
            using (var context = new EInvoiceEntities())
                Program.GenerateInvoiceEwayBill(context.ParameterConfigurations.ToList(), context.Suppliers.ToList());

            using (var context = new EInvoiceEntities())
            {
                // The first invoice's bill already exists on the portal, so the pass fetches it
                // back and does not issue a new one.
                Assert.Equal(issued, context.tcisli951110.Single(x => x.t_dcno == numbers[0]).t_ewno);
                var services = context.tcisli951110.Single(x => x.t_dcno == numbers[1]);
                // The services-only invoice, which got no bill during registration, gets a new
                // 12-character bill in this pass.
                Assert.Equal(12, services.t_ewno.Length);
                Assert.NotEqual(issued, services.t_ewno);
                Assert.False(services.t_eror);
            }
        }

        [Fact]
        public void SuccessesAreReportedWithTheQrInSlicesAndFailuresWithTheNewestErrors()
        {
            var numbers = StoreFreshInvoices().Take(2).ToArray();
            var token = Program.GetSetMingleAuthToken();
            Program.GenerateIRN(numbers[0], 110);
            // The second invoice is flagged as failed and given two error rows an hour apart. The
            // newer row holds two messages, the second 120 characters long.
            Db.Execute("UPDATE tcisli951110 SET t_eror = true WHERE t_dcno = @p0", numbers[1]);
            Db.Execute("INSERT INTO \"ErrorDetails\" (\"Invoice_Num\", \"ErrorDetails\", \"ErrorDate\") VALUES (@p0, @p1, @p2), (@p0, @p3, @p4)", numbers[1],
                "{\"ErrorDetails\":[{\"ErrorMessage\":\"older\"}]}", DateTime.Now.AddHours(-1),
                "{\"ErrorDetails\":[{\"ErrorMessage\":\"first\"},{\"ErrorMessage\":\"" + new string('x', 120) + "\"}]}", DateTime.Now);

            // Both numbers go to both calls; the asserts only require the first to end as S and
            // the second as E.
            Utility.UpdateSuccessMingleIRNData(token, numbers.ToList());
            Utility.UpdateFailedMingleIRNData(token, numbers.ToList());

            string qr;
            using (var context = new EInvoiceEntities())
                qr = context.tcisli951110.Single(x => x.t_dcno == numbers[0]).t_qrcode;
            var success = MingleRecord(numbers[0]);
            Assert.Equal("S", (string)success.Element("RecordStatus"));
            // Missing slice elements count as empty, so QR1 to QR10 joined must give back the
            // whole stored QR code.
            var slices = Enumerable.Range(1, 10).Select(i => (string)success.Element("QR" + i) ?? "").ToList();
            // Slices are 256 characters long, and the first one is full.
            Assert.Equal(256, slices[0].Length);
            Assert.Equal(qr, string.Concat(slices));
            var failure = MingleRecord(numbers[1]);
            Assert.Equal("E", (string)failure.Element("RecordStatus"));
            // Only the newest row's messages are used, joined with a comma and a space, then cut
            // to 100 characters: "first, " is 7 characters, so the remark ends with 93 x's.
            Assert.Equal(("first, " + new string('x', 120)).Substring(0, 100), (string)failure.Element("Remarks"));
        }
    }
}
