using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using EInvoice.App_Code;
using EInvoice.Models;
using EInvoice.Repository;
using EInvoice.ViewModels;

namespace EInvoice.Example
{
    /// <summary>
    /// Does the web host's part, then lists the invoices with an IRN, with the list's totals, and
    /// prints the first of them into InvoicePrint.html.
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            SignIn("admin", "100");
            var repository = new InvoiceRepository();
            var invoices = repository.GetInvoiceIRNGenerated(new InvoiceVM { PageNumber = 1, PageSize = 10, IsPagingRequired = true }).ToList();
            Console.WriteLine("Invoices with an IRN: {0} in {1} page(s)", invoices.FirstOrDefault()?.TotalRecords ?? 0, invoices.FirstOrDefault()?.TotalPageCount ?? 0);
            foreach (var invoice in invoices)
                Console.WriteLine("{0}  {1}  {2}  {3}  {4:0.00}", invoice.t_dcno, invoice.t_dcdt_formated, invoice.t_byna, invoice.t_irnn, invoice.t_tavl);
            var first = invoices.FirstOrDefault();
            if (first != null)
                Console.WriteLine(repository.GenerateHTML(first.t_dcno, first.t_dcdt.Value, first.t_comp.Value, File.ReadAllText("InvoicePrint.html"), 1));
        }

        /// <summary>
        /// The host's part: a request context with a session that holds the signed-in user's values,
        /// as the web part keeps them after sign-in.
        /// </summary>
        public static void SignIn(string userCode, string companyCode)
        {
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            UseProgramConfiguration();
            using (var entities = new EInvoiceEntities())
                Utility.EmailId = entities.Users.First(x => x.UserCode == userCode).Email;
            Utility.ModuleId = ModuleEnum.Lx;
            Utility.CompanyCode = companyCode;
            Utility.UserCode = userCode;
        }

        /// <summary>
        /// Outside a web host System.Web takes over the configuration and looks for a hosted
        /// application's; this gives the program its own configuration back.
        /// </summary>
        public static void UseProgramConfiguration() =>
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
    }
}
