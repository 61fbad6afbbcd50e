/*
 * Registers sales invoices from a local database with an e-invoicing service and then with an
 * e-way bill service, and writes the returned numbers back to each invoice header row. Main fixes
 * the order: get a token for the GetMingleData source, pull invoice numbers from it, get a token
 * and SEK pair for the registration calls, register every header with no IRN, request e-way bills
 * for already registered headers, report successes, retry flagged headers, then report failures.
 * GenerateIRN builds one request from a tcisli951110 header and its tcisli952110 lines, using
 * GetStateCode and GetUOM to turn names into codes. The t_eror flag on each header is the shared
 * state: any failing step sets it, it keeps the header out of later batch queries, and it decides
 * what is reported as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using EInvoice.App_Code;
using EInvoice.Models;
using EInvoiceLXConsoleApp.ViewModel;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace EInvoiceLXConsoleApp
{
    /// <summary>
    /// All members are static, and most methods open and dispose their own EInvoiceEntities
    /// context, so an entity loaded by one method is not tracked by another method's context.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The arguments are never read. The whole run sits inside one try, so the first exception
        /// that escapes ends the run, and only one error row with an empty invoice number is logged
        /// for it.
        /// </summary>
        static void Main(string[] args)
        {
            //Mingle
            try
            {
                // French culture with "." as decimal separator and a dd/MM/yyyy short date
                // pattern, so dates from the ERP parse day-first.
                CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");

                // fr-FR uses a comma as its decimal separator by default, so this override makes
                // culture-dependent parsing and formatting on this thread use "." instead,
                // including the Convert.ToDateTime calls on setting and date text later on.
                ci.NumberFormat.NumberDecimalSeparator = ".";
                ci.DateTimeFormat.ShortDatePattern = Utility.DateTimeFormat;
                // Both cultures are set only on the current thread, so work done on any other
                // thread would not see them.
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

                // StartDate is parsed with the culture set above, and nothing runs before that
                // moment. Convert.ToDateTime returns DateTime.MinValue for a null string, so a
                // missing setting lets the run go ahead.
                if (Convert.ToDateTime(System.Configuration.ConfigurationManager.AppSettings["StartDate"]) < DateTime.Now) //Check start date
                {
                    // Hours 1 to 6 inclusive means the work runs only from 01:00 to 06:59. A start
                    // at 06:59 passes, while a start at 07:00 or 00:30 exits without doing
                    // anything.
                    if (DateTime.Now.Hour >= 01 && DateTime.Now.Hour <= 06)
                    {
                        #region "Mingle Transaction"

                        // This same token is passed again to the success and failure updates at
                        // the end, so a refresh done here has to last for the whole run.
                        string authToken = GetSetMingleAuthToken(); // Step-1: Get Auth Token
                        // The returned invoice numbers start the list of everything handled in
                        // this run, and both update calls later read that list.
                        List<string> mingleInvoice = GetMingleData(authToken);// Step-2: Get Data & Save to local database

                        #endregion

                        #region "Ardent Transaction"

                        // The result is dynamic, so authToken and sek are looked up by member name
                        // at runtime. Renaming them in GetSetAuthToken would fail only when this
                        // line runs, not at compile time.
                        dynamic authData = GetSetAuthToken();

                        // Numbers from the registration pass are appended, so one invoice can
                        // appear twice if both sources return it. This is why both update calls
                        // use Distinct.
                        mingleInvoice.AddRange(GetSetInvoiceData(authData.authToken, authData.sek));// Step-3: Generate IRN & QRCode

                        #endregion
                        // Successes are reported before the retry below, so an invoice that only
                        // succeeds during the retry is not part of this success call.
                        Utility.UpdateSuccessMingleIRNData(authToken, mingleInvoice.Distinct().ToList()); // Step-4 Update Success 
                        using (var entity = new EInvoiceEntities())
                        {
                            // Only headers from this run's list that are still flagged are picked.
                            // The in-memory Contains becomes a SQL IN list over the collected
                            // numbers.
                            var headers = entity.tcisli951110.Where(x => mingleInvoice.Contains(x.t_dcno) && x.t_eror == true).ToList();
                            if (headers.Any())
                            {
                                foreach (var header in headers)
                                {
                                    // The configuration lists are passed as null, so GenerateIRN
                                    // loads its own. The returned list is discarded because these
                                    // numbers are already in mingleInvoice.
                                    GenerateIRN(header.t_dcno, (int)ModuleEnum.Lx);// Step-5: Generate IRN & QRCode
                                }
                            }
                        }
                        // Failures are reported after the retry, so they reflect the t_eror flags
                        // as they stand once step 5 has finished.
                        Utility.UpdateFailedMingleIRNData(authToken, mingleInvoice.Distinct().ToList()); // Step-6 Update Failed
                    }
                }
            }
            catch(Exception ex)
            {
                // Only ex.Message is stored, with no inner exception or stack. If this save throws
                // as well, the exception leaves Main unhandled.
                using(var entity=new EInvoiceEntities())
                {
                    entity.ErrorDetails.Add(new ErrorDetail
                    {
                        ErrorDate = DateTime.Now,
                        ErrorDetails=ex.Message,
                        Invoice_Num="",
                        Moduleid=(int)ModuleEnum.Lx
                    });
                    entity.SaveChanges();
                }
            }
            //End Mingle  
        }

        /// <summary>
        /// Walks every Authentication row that has a GSTIN and refreshes any row whose token
        /// expires within ten minutes. The captured authToken and sek are overwritten for each row,
        /// so the returned pair comes from the last row in list order. With no rows, both are empty
        /// strings.
        /// </summary>
        public static dynamic GetSetAuthToken()
        {
            string authToken = string.Empty;
            string sek = string.Empty;

            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                List<Authentication> authentications = dataContext.Authentications
                    .Where(x=> x.GSTIN != null).ToList();
                
                authentications.ForEach((Authentication authentication) =>
                {
                    AuthResponse apiResponse = new AuthResponse();
                    // Suppose expiry is 02:05. At 01:56, now plus ten minutes is 02:06, which is
                    // at or past expiry, so a new token is requested. At 01:50 it is 02:00, so the
                    // stored token is kept.
                    if(authentication.TokenExpiry <= DateTime.Now.AddMinutes(10))
                        apiResponse = Utility.GetAuthToken(authentication.GSTIN);

                    // A new token is saved straight away for each row, so one row's refresh stays
                    // saved even if a later row throws.
                    if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Data.AuthToken))
                    {
                        //token
                        authToken = apiResponse.Data.AuthToken;
                        sek = apiResponse.Data.Sek;
                        authentication.AuthToken = apiResponse.Data.AuthToken;
                        // The expiry comes back as text and is parsed under the thread culture set
                        // in Main.
                        authentication.TokenExpiry = Convert.ToDateTime(apiResponse.Data.TokenExpiry);
                        authentication.SEK = apiResponse.Data.Sek;
                        dataContext.SaveChanges();
                    }
                    else
                    {
                        // Otherwise the row's stored token and SEK are used unchanged.
                        authToken = authentication.AuthToken;
                        sek = authentication.SEK;
                    }
                });
                return new
                {
                    authToken = authToken,
                    sek = sek
                };
            }
        }

        /// <summary>
        /// The token for GetMingleData lives in the Authentication row whose GSTIN is null. This is
        /// the same table as the registration tokens, and GetSetAuthToken's GSTIN filter keeps this
        /// row out of its own loop. If several such rows exist, only the first is used.
        /// </summary>
        public static string GetSetMingleAuthToken()
        {
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {

                var apiResponse = new AuthMingleResponse();

                Authentication authentication = dataContext.Authentications.FirstOrDefault(x => x.GSTIN == null);
                if (authentication != null)
                {
                    // This uses the same ten-minute margin as GetSetAuthToken, so a token close to
                    // expiry is replaced before the run starts using it.
                    if (authentication.TokenExpiry <= DateTime.Now.AddMinutes(10))
                    {
                        apiResponse = Utility.GetMingleAuthToken();
                        authentication.AuthToken = apiResponse.access_token;
                        // expires_in is in seconds. For example, 3600 received at 02:00 stores an
                        // expiry of 03:00, and a run from 02:50 onward requests a new token.
                        authentication.TokenExpiry = DateTime.Now.AddSeconds(apiResponse.expires_in);
                        dataContext.SaveChanges();
                        return apiResponse?.access_token;
                    }
                    else
                    {
                        return authentication.AuthToken;
                    }
                }
                else
                {
                    // generate token and save
                    apiResponse = Utility.GetMingleAuthToken();
                    // On a first run with no such row, one is inserted with a null GSTIN, so later
                    // runs take the branch above.
                    dataContext.Authentications.Add(new Authentication
                    {
                        AuthToken = apiResponse.access_token,
                        TokenExpiry = DateTime.Now.AddSeconds(apiResponse.expires_in)
                    });
                    dataContext.SaveChanges();
                    return apiResponse?.access_token;
                }
            }
        }

        public static List<string> GetMingleData(string authToken)
        {
            // Passes straight through to Utility. The returned invoice numbers become the run list
            // in Main.
            return Utility.GetMingleData(authToken);
        }

        /// <summary>
        /// Configuration and suppliers are loaded once and shared by every invoice in the
        /// registration pass. The e-way pass runs afterwards, so it can also pick up headers
        /// registered moments earlier whose e-way number is still empty. Only numbers from the
        /// registration pass are returned.
        /// </summary>
        public static List<string> GetSetInvoiceData(string authToken, string sek)
        {
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                List<ParameterConfiguration> parameterConfigurations = dataContext.ParameterConfigurations.ToList();
                List<Port_Code> codeMapping = dataContext.Port_Code.ToList();
                List<Supplier> suppliers = dataContext.Suppliers.ToList();
                List<string> invoices = GenerateInvoise(parameterConfigurations, suppliers);
                GenerateInvoiceEwayBill(parameterConfigurations, suppliers);
                return invoices;
            }
        }

        /// <summary>
        /// Requests e-way bills for headers that already have an IRN but no e-way number. Results
        /// are written to the header rows only, and nothing is added to the run's invoice list.
        /// </summary>
        public static void GenerateInvoiceEwayBill(List<ParameterConfiguration> parameterConfigurations, List<Supplier> suppliers)
        {
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                // A timeout of 0 removes the command time limit for this context, so a long query
                // is not cut off.
                dataContext.Database.CommandTimeout = 0;
                // t_eror == false leaves out headers whose flag is null, unlike the registration
                // query, which accepts null. IsEwayBillUpdated must also be exactly true.
                List<tcisli951110> SIHList = dataContext.tcisli951110.Where(x => !string.IsNullOrEmpty(x.t_irnn) && string.IsNullOrEmpty(x.t_ewno) && x.IsEwayBillUpdated == true && x.t_eror == false).ToList();

                foreach (tcisli951110 item in SIHList)
                {
                    // The response is reset for each row, so one row's result never carries over
                    // to the next.
                    GenerateEWayBillResponse apiEwayResponse = new GenerateEWayBillResponse();
                    try
                    {
                        // Distance text is trimmed before conversion, so " 120 " becomes 120.
                        // Non-numeric text throws and the catch below flags the row. VehType is
                        // "R" only when t_vhty is 0, and "O" otherwise.
                        EWayBillRequest jsonEwayData = new EWayBillRequest()
                        {
                            Irn = item.t_irnn,
                            TransMode = item.t_trmd?.ToString(),
                            TransId = item.t_trid,
                            TransName = item.t_trsm,
                            TrnDocDt = item.t_trdt == null ? string.Empty : item.t_trdt?.ToString("dd/MM/yyyy"),
                            TrnDocNo = item.t_trdc,
                            VehNo = item.t_vhno,
                            VehType = item.t_vhty == 0 ? "R" : "O",
                            Distance = !string.IsNullOrEmpty(item.t_dist) ? Convert.ToInt32(item.t_dist.Trim()) : 0
                        };
                        string dataSerializeObject = JsonConvert.SerializeObject(jsonEwayData);
                        // The last argument is 1 here and 4 in GenerateIRN. It is passed through
                        // to Utility unchanged.
                        string ewayBillResponse = Utility.GenerateEWayBill(dataSerializeObject, item.t_dcno, 1);
                        // The request is written with Json.NET and the reply is read with
                        // JavaScriptSerializer. A null reply becomes a null response, and the row
                        // is then flagged.
                        apiEwayResponse = ewayBillResponse != null? new JavaScriptSerializer().Deserialize<GenerateEWayBillResponse>(ewayBillResponse) : null;

                        // A successful reply copies only the four e-way fields and leaves the IRN
                        // data untouched.
                        if (apiEwayResponse != null)
                        {
                            item.t_ewdt = apiEwayResponse?.EwbDt;
                            item.t_ewno = apiEwayResponse?.EwbNo;
                            item.t_ewvl = apiEwayResponse?.EwbValidTill;
                            item.t_remk = apiEwayResponse?.Remarks;
                        }
                        else
                            item.t_eror = true ;
                      }
                    catch (Exception)
                    {
                        // Any exception for a row only sets the flag. Unlike GenerateIRN, no error
                        // row is written here.
                        item.t_eror = true;
                    }
                    // Saving inside the loop keeps earlier rows' results if a later row fails. A
                    // SaveChanges that throws leaves the method and skips the remaining rows.
                    dataContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Registers, one at a time, every header with an empty IRN and a t_eror that is not true,
        /// meaning false or null. It collects each number GenerateIRN returns.
        /// </summary>
        public static List<string> GenerateInvoise(List<ParameterConfiguration> parameterConfigurations, List<Supplier> suppliers)
        {
            List<string> invoices = new List<string>();
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                // A header with t_irnn "" and t_eror null is picked up. One with t_eror true is
                // skipped on every run until that flag is cleared.
                List<tcisli951110> SIHList = dataContext.tcisli951110.Where(x => string.IsNullOrEmpty(x.t_irnn) && x.t_eror != true).ToList();
                foreach (tcisli951110 dbSIH in SIHList)
                {
                    // An exception for one invoice is logged and flags it, so the rest of the
                    // batch still runs and the invoice is reported as failed.
                    invoices.AddRange(GenerateIRN(dbSIH.t_dcno, (int)ModuleEnum.Lx, parameterConfigurations, suppliers));
                }
            }

            // Numbers of failed invoices are included too, because GenerateIRN returns the number
            // on both paths.
            return invoices;
        }

        /// <summary>
        /// Registers one invoice, with its e-way bill in the same pass, and returns its number once
        /// the outcome is saved. Errors are logged under moduleId.
        /// </summary>
        public static List<string> GenerateIRN(string invoiceNumber, int moduleId, List<ParameterConfiguration> parameterConfigurations = null, List<Supplier> suppliers = null)
        {
            // The list holds at most one number: the invoice's own on success, and invoiceNumber
            // on failure.
            List<string> invoices = new List<string>();
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                // The batch pass supplies lists loaded once. The retry in Main passes null, so
                // they are loaded from this context instead.
                parameterConfigurations = parameterConfigurations ?? dataContext.ParameterConfigurations.ToList();
                suppliers = suppliers ?? dataContext.Suppliers.ToList();
                // All line rows are loaded into memory, and the header's lines are then matched
                // in memory by trimmed document number and document date text.
                List<tcisli952110> SIHNList = dataContext.tcisli952110.ToList();
                // This lookup is outside the try. When no header matches, First throws
                // InvalidOperationException to the caller rather than being logged here, and in a
                // Main run it reaches the outer catch and ends the run.
                tcisli951110 dbSIH = dataContext.tcisli951110.First(x => x.t_dcno == invoiceNumber);
                try
                {
                    string supplier_Gstin = parameterConfigurations.FirstOrDefault(x => x.ParameterID == "GSTIN")?.ParameterValue;
                    // The supplier is matched on the header's t_sgst. With no match, supplier is
                    // null, so every SellerDtls field is null and Pin is 0, because the ?. chain
                    // skips Trim.
                    Supplier supplier = suppliers.FirstOrDefault(x => x.Supplier_GSTIN == dbSIH.t_sgst);
                    // Lines match on the trimmed document number and on the ToString text of both
                    // dates, so the dates must format to identical text. When nothing matches,
                    // ItemList is empty and both running sums stay 0.
                    List<tcisli952110> items = SIHNList.Where(x => x.t_docn.Trim() == dbSIH.t_dcno.Trim() && x.t_dodt.ToString().Trim() == dbSIH.t_dcdt.ToString().Trim()).ToList();
                    
                    // A blank pin is sent as 0, but a null pin throws at Trim and the catch below
                    // flags the invoice. For EXPWP and EXPWOP, the buyer state comes from the
                    // EXPBuyerStateCode setting instead of t_bysc. IgstOnIntra defaults to N.
                    InvoiceRequest jsonData = new InvoiceRequest()
                    {
                        Version = parameterConfigurations.FirstOrDefault(x => x.ParameterID == "Version")?.ParameterValue.Trim(),
                        TranDtls = new TranDtls()
                        {
                            TaxSch = parameterConfigurations.FirstOrDefault(x => x.ParameterID == "TaxScheme")?.ParameterValue,
                            SupTyp = dbSIH.t_spco,
                            IgstOnIntra = !string.IsNullOrEmpty(dbSIH.t_igst) ? dbSIH.t_igst : TranDtlsIgstOnIntraEnum.N.ToString(),
                        },
                        DocDtls = new DocDtls()
                        {
                            Typ = Utility.TrimValue(dbSIH.t_dcty),
                            Dt = dbSIH.t_dcdt.ToString("dd/MM/yyyy").Trim(),
                            No = Utility.TrimValue(dbSIH.t_dcno),
                        },
                        SellerDtls = new SellerDtls()
                        {
                            Gstin = Utility.TrimValue(supplier?.Supplier_GSTIN),
                            LglNm = Utility.TrimValue(supplier?.Supplier_Legal_Name),
                            TrdNm = Utility.TrimValue(supplier?.Supplier_trading_name),
                            Addr1 = Utility.TrimValue(supplier?.Supplier_Address1),
                            Addr2 = Utility.TrimValue(supplier?.Supplier_Address2),
                            Loc = Utility.TrimValue(supplier?.Supplier_Place),
                            Pin = !string.IsNullOrEmpty(supplier?.Supplier_Pincode.Trim()) ? Convert.ToInt32(supplier?.Supplier_Pincode.Trim()) : 0,
                            Stcd = GetStateCode(Utility.TrimValue(supplier?.Supplier_State)),
                            Em = Utility.TrimValue(supplier?.Supplier_Email),
                            Ph = Utility.TrimValue(supplier?.Supplier_Phone)
                        },
                        BuyerDtls = new BuyerDtls()
                        {
                            Gstin = Utility.TrimValue(dbSIH.t_bgst),
                            LglNm = Utility.TrimValue(dbSIH.t_byna),
                            TrdNm = Utility.TrimValue(dbSIH.t_bytn),
                            Addr1 = Utility.TrimValue(dbSIH.t_byad1),
                            Addr2 = Utility.TrimValue(dbSIH.t_byad2),
                            Pos = Utility.TrimValue(dbSIH.t_byps),
                            Loc = Utility.TrimValue(dbSIH.t_bylc),
                            Pin = !string.IsNullOrEmpty(dbSIH.t_bypn.Trim()) ? Convert.ToInt32(dbSIH.t_bypn.Trim()) : 0,
                            Stcd = GetStateCode(Utility.TrimValue((dbSIH.t_spco == "EXPWP" || dbSIH.t_spco == "EXPWOP") ? parameterConfigurations.FirstOrDefault(x => x.ParameterID == "EXPBuyerStateCode")?.ParameterValue.Trim() : dbSIH.t_bysc)),
                            Ph = Utility.TrimValue(dbSIH.t_byph),
                            Em = Utility.TrimValue(dbSIH.t_byem)
                        },
                        DispDtls = new DispDtls()
                        {
                            Nm = Utility.TrimValue(dbSIH.t_dina),
                            Addr1 = Utility.TrimValue(dbSIH.t_diad1),
                            Addr2 = Utility.TrimValue(dbSIH.t_diad2),
                            Loc = Utility.TrimValue(dbSIH.t_dilo),
                            Pin = !string.IsNullOrEmpty(dbSIH.t_dpin.Trim()) ? Convert.ToInt32(dbSIH.t_dpin.Trim()) : 0    ,
                            Stcd = GetStateCode(Utility.TrimValue(dbSIH.t_dstc))
                        }
                    };
                    // RegRev and EcmGstin are set only when the header has a non-blank value, so
                    // blank values are never sent as empty strings.
                    if (!string.IsNullOrEmpty(Utility.TrimValue(dbSIH.t_rchg)))
                        jsonData.TranDtls.RegRev = Utility.TrimValue(dbSIH.t_rchg);
                    if (!string.IsNullOrEmpty(Utility.TrimValue(dbSIH.t_egst)))
                        jsonData.TranDtls.EcmGstin = Utility.TrimValue(dbSIH.t_egst);
                    // Port codes are reloaded for each invoice inside the try and are used only
                    // for the export port mapping below.
                    List<Port_Code> portCodes = dataContext.Port_Code.ToList();
                    // For the ship-to pin, inner spaces are removed before conversion as well, so
                    // "400 001" becomes 400001. The other pins are only trimmed. Stcd is sent as
                    // stored, without GetStateCode.
                    jsonData.ShipDtls = new ShipDtls()
                    {
                        Gstin = Utility.TrimValue(dbSIH.t_gstn),
                        LglNm = Utility.TrimValue(dbSIH.t_stln),
                        TrdNm = Utility.TrimValue(dbSIH.t_sttn),
                        Addr1 = Utility.TrimValue(dbSIH.t_shad1),
                        Addr2 = Utility.TrimValue(dbSIH.t_shad2),
                        Loc = Utility.TrimValue(dbSIH.t_sloc),
                        Pin = !string.IsNullOrEmpty(dbSIH.t_shpn.Trim())? Convert.ToInt32(dbSIH.t_shpn.Replace(" ", string.Empty).Trim()) : 0,
                        Stcd = Utility.TrimValue(dbSIH.t_shsc)
                    };
                    // These totals add up each item's rounded TotItemVal and AssAmt, and ValDtls
                    // is built from them.
                    List<Item> item = new List<Item>();
                    double totalItemVal = 0;
                    double totalItemAssAmt = 0;
                    foreach (tcisli952110 SII in items)
                    {
                        // AssAmt is t_aamt when positive, otherwise quantity (negatives count as
                        // 0) times unit price, minus the discount in both cases. For example, qty
                        // 10 at 25.5 with discount 5 gives 250. TotItemVal is t_tval when
                        // positive, otherwise quantity times price, minus discount, plus rounded
                        // CGST, IGST, SGST, both cess amounts, state cess and other charges. For
                        // example, 2 at 50 with discount 10 and CGST and SGST of 8.1 each gives
                        // 106.2.
                        Item itemDetails = new Item()
                        {
                            SlNo = SII.t_item.ToString(),
                            PrdDesc = Utility.TrimValue(SII.t_itdc),
                            IsServc = Utility.TrimValue(SII.t_iser),
                            HsnCd = Utility.TrimValue(SII.t_hncd),
                            Barcde = Utility.TrimValue(SII.t_brcd),
                            Qty = Convert.ToDouble(SII.t_qnty),
                            FreeQty = SII.t_fqty != null ? Convert.ToDouble(SII.t_fqty) : 0,
                            Unit = GetUOM(!string.IsNullOrEmpty(Utility.TrimValue(SII.t_uqcc)) ? Utility.TrimValue(SII.t_uqcc) : Utility.TrimValue(parameterConfigurations.FirstOrDefault(x => x.ParameterID == "UQC")?.ParameterValue)),
                            UnitPrice = Math.Round(SII.t_untp != null ? Convert.ToDouble(SII.t_untp) : 0, 2),
                            TotAmt = Math.Round(Convert.ToDouble(SII.t_ttam), 2),
                            Discount = SII.t_itmd != null ? Convert.ToDouble(SII.t_itmd) : 0,
                            PreTaxVal = SII.t_ptvl != null ? Convert.ToDouble(SII.t_ptvl) : 0,
                            AssAmt = Math.Round(Convert.ToDouble(SII.t_aamt != null && SII.t_aamt > 0 ? SII.t_aamt : (SII.t_qnty > 0 ? SII.t_qnty : 0) * SII.t_untp) - (SII.t_itmd != null ? SII.t_itmd.Value : 0), 2),
                            GstRt = Convert.ToDouble(SII.t_gstr),
                            IgstAmt = Math.Round(SII.t_igst != null ? Convert.ToDouble(SII.t_igst) : 0, 2),
                            CgstAmt = Math.Round(SII.t_cgst != null ? Convert.ToDouble(SII.t_cgst) : 0, 2),
                            SgstAmt = Math.Round(SII.t_sgst != null ? Convert.ToDouble(SII.t_sgst) : 0, 2),
                            CesRt = Convert.ToDouble(SII.t_cess),
                            CesAmt = SII.t_cesa != null ? Convert.ToDouble(SII.t_cesa) : 0,
                            CesNonAdvlAmt = SII.t_cesmt != null ? Convert.ToDouble(SII.t_cesmt) : 0,
                            StateCesRt = SII.t_sces != null ? Convert.ToDouble(SII.t_sces) : 0,
                            StateCesAmt = SII.t_ssat != null ? Convert.ToDouble(SII.t_ssat) : 0,
                            StateCesNonAdvlAmt = SII.t_ssna != null ? Convert.ToDouble(SII.t_ssna) : 0,
                            OthChrg = SII.t_ochg != null ? Convert.ToDouble(SII.t_ochg) : 0,
                            TotItemVal = Math.Round(SII.t_tval > 0 ? Convert.ToDouble(SII.t_tval) : Convert.ToDouble((SII.t_qnty > 0 ? SII.t_qnty : 0) * SII.t_untp) - (SII.t_itmd != null ? SII.t_itmd.Value : 0) + (SII.t_cgst != null ? Math.Round(Convert.ToDouble(SII.t_cgst), 2) : 0) + (SII.t_igst != null ? Math.Round(Convert.ToDouble(SII.t_igst), 2) : 0) + (SII.t_sgst != null ? Math.Round(Convert.ToDouble(SII.t_sgst), 2) : 0) + (SII.t_cesa != null ? Math.Round(Convert.ToDouble(SII.t_cesa), 2) : 0) + (SII.t_cesmt != null ? Math.Round(Convert.ToDouble(SII.t_cesmt), 2) : 0) + (SII.t_ssat != null ? Convert.ToDouble(SII.t_ssat) : 0) + (SII.t_ochg != null ? Convert.ToDouble(SII.t_ochg) : 0), 2),
                            OrdLineRef = Utility.TrimValue(SII.t_oref),
                            OrgCntry = Utility.TrimValue(SII.t_ocon),
                        };
                        totalItemVal += itemDetails.TotItemVal;
                        totalItemAssAmt += itemDetails.AssAmt;
                        // Batch expiry and warranty text are parsed under the thread culture and
                        // reformatted with Utility.DateTimeFormat. Null or unparsable text throws,
                        // and the invoice is flagged.
                        if (!string.IsNullOrEmpty(Utility.TrimValue(SII.t_btnm)))
                        {
                            itemDetails.BchDtls = new BchDtls()
                            {
                                Nm = Utility.TrimValue(SII.t_btnm),
                                ExpDt = Convert.ToDateTime(SII.t_btex.Trim()).ToString(Utility.DateTimeFormat),
                                WrDt = Convert.ToDateTime(SII.t_bwrdt.Trim()).ToString(Utility.DateTimeFormat)
                            };
                        }
                        // This check uses the untrimmed t_anoi, so a name made only of spaces
                        // still adds an attribute, whose trimmed name is then sent.
                        if (!string.IsNullOrEmpty(SII.t_anoi))
                        {
                            List<AttribDtls> attribDtls = new List<AttribDtls>
                            {
                                new AttribDtls()
                                {
                                    Nm = Utility.TrimValue(SII.t_anoi),
                                    Val = Utility.TrimValue(SII.t_avoi)
                                }
                            };
                            itemDetails.AttribDtls = attribDtls;
                        }
                        item.Add(itemDetails);
                    }
                    jsonData.ItemList = item;
                    // AssVal uses the header's t_tavl when positive, otherwise the summed item
                    // AssAmt. The tax totals pass through Math.Abs, so -18.5 is sent as 18.5.
                    // TotInvVal is the summed item values plus t_ocdo minus t_dsdo: 106.2 + 50 + 5
                    // - 1.2 gives 160.
                    jsonData.ValDtls = new ValDtls()
                    {
                        AssVal = Math.Round(dbSIH.t_tavl > 0 ? Convert.ToDouble(dbSIH.t_tavl) : totalItemAssAmt, 2),
                        CgstVal = Math.Abs(Math.Round(Convert.ToDouble(dbSIH.t_tgst), 2)),
                        SgstVal = Math.Abs(Math.Round(Convert.ToDouble(dbSIH.t_cgst), 2)),
                        IgstVal = Math.Abs(Math.Round(Convert.ToDouble(dbSIH.t_tgsv), 2)),
                        CesVal = Math.Round(Convert.ToDouble(dbSIH.t_cess), 2),
                        StCesVal = Math.Round(Convert.ToDouble(dbSIH.t_tces), 2),
                        RndOffAmt = Math.Round(Convert.ToDouble(dbSIH.t_roam), 2),
                        OthChrg = Math.Round(Convert.ToDouble(dbSIH.t_ocdo), 2),
                        Discount = Math.Round(Convert.ToDouble(dbSIH.t_dsdo), 2),
                        TotInvVal = Math.Round((totalItemVal + Convert.ToDouble(dbSIH.t_ocdo) - Convert.ToDouble(dbSIH.t_dsdo)), 2),
                        TotInvValFc = Math.Round(dbSIH.t_tnvf != null ? Convert.ToDouble(dbSIH.t_tnvf) : 0, 2)
                    };
                    // CrDay is 0 when t_crdt is null. PaidAmt and PaymtDue are 0 when null or not
                    // positive, so negative amounts are never sent.
                    jsonData.PayDtls = new PayDtls()
                    {
                        Nm = Utility.TrimValue(dbSIH.t_pnam),
                        AccDet = Utility.TrimValue(dbSIH.t_pacd),
                        Mode = Utility.TrimValue(dbSIH.t_modp),
                        FinInsBr = Utility.TrimValue(dbSIH.t_fbrn),
                        PayTerm = Utility.TrimValue(dbSIH.t_pytr),
                        PayInstr = Utility.TrimValue(dbSIH.t_pyin),
                        CrTrn = Utility.TrimValue(dbSIH.t_ctrs),
                        DirDr = Utility.TrimValue(dbSIH.t_ddeb),
                        CrDay = dbSIH.t_crdt != null ? Convert.ToInt32(dbSIH.t_crdt) : 0,
                        PaidAmt = (dbSIH.t_pamt != null && dbSIH.t_pamt > 0) ? Math.Round(Convert.ToDouble(dbSIH.t_pamt), 2) : 0,
                        PaymtDue = (dbSIH.t_pamd != null && dbSIH.t_pamd > 0) ? Math.Round(Convert.ToDouble(dbSIH.t_pamd), 2) : 0
                    };

                    List<PrecDocDtls> precDocDtls = new List<PrecDocDtls>();
                    // A preceding document is added only when t_prin is non-blank. An empty list
                    // is then left off RefDtls at the check below.
                    if (!string.IsNullOrEmpty(Utility.TrimValue(dbSIH.t_prin)))
                    {
                        precDocDtls.Add(new PrecDocDtls()
                        {
                            InvNo = Utility.TrimValue(dbSIH.t_prin),
                            InvDt = string.IsNullOrEmpty(dbSIH.t_pidt.ToString()) ? null : dbSIH.t_pidt.ToString().Trim(),
                            OthRefNo = Utility.TrimValue(dbSIH.t_oref)
                        });
                    }
                    // The contract block is always sent with exactly one entry, even when every
                    // reference is empty. Its dates are parsed and reformatted the same way as the
                    // batch dates.
                    List<ContrDtls> contrDtls = new List<ContrDtls> {
                        new ContrDtls()
                        {
                            RecAdvRefr = Utility.TrimValue(dbSIH.t_radv),
                            RecAdvDt = !string.IsNullOrEmpty(dbSIH.t_radt) ? Convert.ToDateTime(dbSIH.t_radt.Trim()).ToString(Utility.DateTimeFormat) : null,
                            TendRefr = Utility.TrimValue(dbSIH.t_tref),
                            ContrRefr = Utility.TrimValue(dbSIH.t_crfn),
                            ExtRefr = Utility.TrimValue(dbSIH.t_eref),
                            ProjRefr = Utility.TrimValue(dbSIH.t_pref),
                            PORefr = Utility.TrimValue(dbSIH.t_vrpo),
                            PORefDt = !string.IsNullOrEmpty(dbSIH.t_podt) ? Convert.ToDateTime(dbSIH.t_podt.Trim()).ToString(Utility.DateTimeFormat) : null,
                        }
                    };
                    jsonData.RefDtls = new RefDtls()
                    {
                        InvRm = Utility.TrimValue(dbSIH.t_inrk),
                        ContrDtls = contrDtls
                    };
                    if (precDocDtls.Count > 0)
                    {
                        jsonData.RefDtls.PrecDocDtls = precDocDtls;
                    }
                    List<AddlDocDtls> addlDocDtls = new List<AddlDocDtls>();
                    // AddlDocDtls is always sent as an empty list.
                    jsonData.AddlDocDtls = addlDocDtls;
                    // For export supply types, the ERP port code is mapped through Port_Code, and
                    // no match sends null. Other types send t_port as stored. ShipBDt is null when
                    // t_shdt is null.
                    jsonData.ExpDtls = new ExpDtls()
                    {
                        ShipBNo = Utility.TrimValue(dbSIH.t_shno),
                        ShipBDt = dbSIH.t_shdt == null ? null : Convert.ToDateTime(dbSIH.t_shdt.ToString().Trim()).ToString(Utility.DateTimeFormat),
                        Port = Utility.TrimValue((dbSIH.t_spco == "EXPWP" || dbSIH.t_spco == "EXPWOP") ? portCodes.FirstOrDefault(x => x.ERPPortCode == dbSIH.t_port)?.Port_Code1.Trim() : dbSIH.t_port),
                        RefClm = Utility.TrimValue(dbSIH.t_clmr),
                        ForCur = Utility.TrimValue(dbSIH.t_frcr),
                        CntCode = Utility.TrimValue(dbSIH.t_cncd),
                    };
                    // EwbDtls is attached only when a transporter id is present. Without one, the
                    // request carries no e-way details.
                    if(!string.IsNullOrEmpty(Utility.TrimValue(dbSIH.t_trid)))
                    {
                        jsonData.EwbDtls = new EwbDtls()
                        {
                            TransId = Utility.TrimValue(dbSIH.t_trid),
                            TransName = Utility.TrimValue(dbSIH.t_trsm),
                            Distance = !string.IsNullOrEmpty(dbSIH.t_dist) ? Convert.ToInt32(dbSIH.t_dist.Trim()) : 0,
                            TransDocNo = Utility.TrimValue(dbSIH.t_trdc),
                            TransDocDt = dbSIH.t_trdt?.ToString("dd/MM/yyyy").Trim(),
                            VehNo = Utility.TrimValue(dbSIH.t_vhno),
                            VehType = dbSIH.t_vhty == 0 ? "R" : "O",
                            TransMode = Utility.TrimValue(dbSIH.t_trmd.ToString())
                        };
                    }
                    string json = JsonConvert.SerializeObject(jsonData);
                    // An empty or null reply leaves the IRN unset and flags the invoice at the
                    // else below.
                    string resultJson = Utility.GenerateIRN(json, dbSIH.t_dcno, moduleId);
                    if (!string.IsNullOrEmpty(resultJson))
                    {
                        GenerateIRNResponse apiResponse = new JavaScriptSerializer().Deserialize<GenerateIRNResponse>(resultJson);
                        GenerateEWayBillResponse apiEwayResponse = new GenerateEWayBillResponse();
                        try
                        {
                            // Any line whose t_iser is not exactly "Y", including null or
                            // lowercase, counts as goods and triggers an e-way request. A
                            // services-only invoice keeps the empty response object, which is not
                            // null, so it is not flagged.
                            var ships = items.Any(x => x.t_iser != "Y");
                            if (ships)
                            {
                                EWayBillRequest jsonEwayData = new EWayBillRequest()
                                {
                                    Irn = apiResponse.Irn,
                                    TransMode = dbSIH.t_trmd?.ToString(),
                                    TransId = dbSIH.t_trid,
                                    TransName = dbSIH.t_trsm,
                                    TrnDocDt = dbSIH.t_trdt == null ? string.Empty : dbSIH.t_trdt?.ToString("dd/MM/yyyy"),
                                    TrnDocNo = dbSIH.t_trdc.Trim(),
                                    Distance = !string.IsNullOrEmpty(dbSIH.t_dist) ? Convert.ToInt32(dbSIH.t_dist.Trim()) : 0,
                                    VehNo = dbSIH.t_vhno,
                                    VehType = dbSIH.t_vhty == 0 ? "R" : "O",
                                };
                                // For export supply types the ship-to fields are sent as the
                                // export shipping block; Convert.ToInt32 on t_shpn throws here
                                // if the pin is blank or not numeric, and the catch below
                                // then drops the response, so the invoice is flagged.
                                if (dbSIH.t_spco == "EXPWP" || dbSIH.t_spco == "EXPWOP")
                                {
                                    // Export supply types add a shipping block built from ship-to
                                    // fields of the header.
                                    jsonEwayData.ExpShipDtls = new ExpShipDtls
                                    {
                                        Addr1 = dbSIH.t_stln,
                                        Addr2 = dbSIH.t_shad1,
                                        Loc = dbSIH.t_sloc,
                                        Pin = Convert.ToInt32(dbSIH.t_shpn),
                                        Stcd = dbSIH.t_shsc
                                    };
                                }
                                string dataSerializeObject = JsonConvert.SerializeObject(jsonEwayData);
                                // The last argument here is 4, while the e-way pass passes 1.
                                string ewayBillResponse = Utility.GenerateEWayBill(dataSerializeObject, dbSIH.t_dcno, 4);
                                apiEwayResponse = ewayBillResponse != null ? new JavaScriptSerializer().Deserialize<GenerateEWayBillResponse>(ewayBillResponse) : null;
                            }
                        }
                        catch(Exception)
                        {
                            // An e-way failure only drops its response. The IRN data parsed above
                            // is still saved below.
                            apiEwayResponse = null;
                        }
                        // The IRN fields are stored whether or not the e-way bill worked. A header
                        // that has an IRN but is flagged is left out of the e-way pass, because
                        // that pass needs t_eror to be false.
                        dbSIH.t_irnn = apiResponse.Irn;
                        dbSIH.t_qrcode = apiResponse.SignedQRCode;
                        dbSIH.t_acno = apiResponse.AckNo;
                        dbSIH.t_acdt = apiResponse.AckDt;
                        dbSIH.t_nici = apiResponse.Status;
                        dbSIH.t_jsonres = resultJson;
                        dbSIH.t_ewdt = apiEwayResponse?.EwbDt;
                        dbSIH.t_ewno = apiEwayResponse?.EwbNo;
                        dbSIH.t_ewvl = apiEwayResponse?.EwbValidTill;
                        dbSIH.t_remk = apiEwayResponse?.Remarks;
                        // The flag is set when the e-way response is null, which covers a null
                        // reply and any exception in the block above.
                        if (apiEwayResponse != null)
                        {
                            dbSIH.t_ewdt = apiEwayResponse?.EwbDt;
                            dbSIH.t_ewno = apiEwayResponse?.EwbNo;
                            dbSIH.t_ewvl = apiEwayResponse?.EwbValidTill;
                            dbSIH.t_remk = apiEwayResponse?.Remarks;
                        }
                        else
                            dbSIH.t_eror = true;
                    }
                    else
                    {
                        dbSIH.t_eror = true;
                    }
                    // IRN data, e-way data and the flag are saved together. If the save throws,
                    // control goes to the catch, which flags the invoice from a fresh context.
                    dataContext.SaveChanges();
                    invoices.Add(dbSIH.t_dcno);
                    // The mail is sent only after the save, when either number is set. If SendMail
                    // throws, the catch logs an error and flags the invoice even though its IRN is
                    // already saved.
                    if (dbSIH.t_irnn!= null || dbSIH.t_ewno !=null)
                    {
                        string mailBody = " Invoice No.: "+dbSIH.t_dcno + " / IRN No:- "+dbSIH.t_irnn + " / Ack No:- "+dbSIH.t_acno + " /  Ack Date:-"+dbSIH.t_acdt + " / Eway Bill No:-"+dbSIH.t_ewno+" / EWay Bill Date :- "+dbSIH.t_ewdt+ " / Eway Bill Valid Till Date:- "+dbSIH.t_ewvl;
                        Utility.SendMail("invoice.sender@mail.example", "invoice.recipient@mail.example", "", "E-invoiceIRNDetails", mailBody, "IRNDetails");
                    }
                   Console.WriteLine("Invoice Number: " + dbSIH.t_dcno);
                }
                catch (Exception ex)
                {
                    // The failure is logged under moduleId in the portal's error form, which the
                    // failure report reads, and the invoice is flagged and returned, so it is
                    // reported as failed instead of being sent again unseen. A second context is
                    // used, so the save does not depend on the changes this one could not save.
                    using (var errorContext = new EInvoiceEntities())
                    {
                        // The error is stored as a serialized InvoiceResponsePayLoad holding
                        // ex.Message, keyed by the invoiceNumber argument.
                        errorContext.ErrorDetails.Add(new ErrorDetail
                        {
                            Invoice_Num = invoiceNumber,
                            Moduleid = moduleId,
                            ErrorDetails = JsonConvert.SerializeObject(new InvoiceResponsePayLoad { ErrorDetails = new List<ErrorDetails> { new ErrorDetails { ErrorMessage = ex.Message } } }),
                            ErrorDate = DateTime.Now,
                        });
                        // The header is reloaded in the new context, so the flag and the error row
                        // are written by the same SaveChanges.
                        errorContext.tcisli951110.First(x => x.t_dcno == invoiceNumber).t_eror = true;
                        errorContext.SaveChanges();
                    }
                    // The same number is returned as on success, so callers cannot tell the
                    // outcome from the list. Only t_eror tells them.
                    invoices.Add(invoiceNumber);
                }

            }

            return invoices;
        }

        /// <summary>
        /// Text of two characters or fewer is treated as a code already and returned unchanged, so
        /// "27" stays "27". Longer text must equal a trimmed State_Name, and no match returns null.
        /// Each call opens its own context.
        /// </summary>
        public static string GetStateCode(string stateName)
        {
            if (string.IsNullOrEmpty(stateName) || stateName.Length <= 2)
                return stateName;
            using (EInvoiceEntities dataContext = new EInvoiceEntities())
            {
                return dataContext.State_Code_Maintenance.FirstOrDefault(x => x.State_Name.Trim() == stateName)?.State_Code?.Trim();
            }
        }

        /// <summary>
        /// Non-empty text is compared trimmed and lowercased with UnitDesc. A match returns the
        /// trimmed UnitCode, anything else is returned as given, and null or empty passes through.
        /// Each item line causes one query.
        /// </summary>
        public static string GetUOM(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (EInvoiceEntities dataContext = new EInvoiceEntities())
                {
                    UOM UOM = dataContext.UOMs.FirstOrDefault(x => x.UnitDesc.Trim().ToLower() == value.Trim().ToLower());
                    return UOM != null ? UOM?.UnitCode?.Trim() : value;
                }
            }
            return value;
        }
    }
}
