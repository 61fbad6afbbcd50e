using EInvoiceLXConsoleApp.App_Code;
using EInvoiceLXConsoleApp.Models;
using EInvoiceLXConsoleApp.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using static EInvoiceLXConsoleApp.App_Code.Utility;


namespace EInvoiceLXConsoleApp
{
    partial class Program
    {
        static void Main(string[] args)
        {
            //Mingle
            try
            {
                // French culture with "." as decimal separator and a dd/MM/yyyy short date
                // pattern, so dates from the ERP parse day-first. The Clone result is discarded by
                // the next line.
                CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                ci = new System.Globalization.CultureInfo("fr-FR");

                ci.NumberFormat.NumberDecimalSeparator = ".";
                ci.DateTimeFormat.ShortDatePattern = Utility.DateTimeFormat;
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

                // Nothing runs until the configured StartDate has passed; an unparseable value
                // throws and is logged below.
                if (Convert.ToDateTime(System.Configuration.ConfigurationManager.AppSettings["StartDate"]) < DateTime.Now) //Check start date
                {
                    // Runs only between 01:00 and 06:59 local time; outside that window the job
                    // exits without doing anything.
                    if (DateTime.Now.Hour >= 01 && DateTime.Now.Hour <= 06)
                    {
                        var mingleAuthModel = Utility.GetMingleAuthToken(); // Step-1: Get Auth Token
                        if (mingleAuthModel != null && !string.IsNullOrWhiteSpace(mingleAuthModel.access_token))
                        {
                            List<String> invoceNumbers = Utility.GetMingleData(mingleAuthModel.access_token);// Step-2: Get Data & Save to local database
                            if(invoceNumbers.Any())
                            {
                                using (var entity = new EInvoiceEntities())
                                {
                                    // Only invoices with t_fire false are submitted first.
                                    var headers = entity.tcisli951110.Where(x => invoceNumbers.Contains(x.t_dcno) && x.t_fire == false).ToList();
                                    if (headers.Any())
                                    {
                                        foreach (var header in headers)
                                        {
                                            GenerateIRN(header.t_dcno, 110);// Step-3: Generate IRN & QRCode
                                        }
                                    }
                                }
                                Utility.UpdateSuccessMingleIRNData(mingleAuthModel.access_token, invoceNumbers); // Step-4 Update Success 
                                using (var entity = new EInvoiceEntities())
                                {
                                    // Invoices with an error flag are submitted a second time
                                    // after the success update, then reported as failed below.
                                    var headers = entity.tcisli951110.Where(x => invoceNumbers.Contains(x.t_dcno) && x.t_eror == true).ToList();
                                    if (headers.Any())
                                    {
                                        foreach (var header in headers)
                                        {
                                            GenerateIRN(header.t_dcno, 110);// Step-5: Generate IRN & QRCode
                                        }
                                    }
                                }
                                Utility.UpdateFailedMingleIRNData(mingleAuthModel.access_token, invoceNumbers); // Step-6 Update Failed
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The stored detail is the plain message, not portal JSON, and the invoice number
                // is empty.
                using(var entity=new EInvoiceEntities())
                {
                    entity.ErrorDetails.Add(new ErrorDetail
                    {
                        ErrorDate = DateTime.Now,
                        ErrorDetails=ex.Message,
                        Invoice_Num="",
                        Moduleid=110
                    });
                    entity.SaveChanges();
                }
            }
            //End Mingle  
        }
    }
}
