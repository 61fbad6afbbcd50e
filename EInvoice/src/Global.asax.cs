/*
 * On application start, registers the global MVC filters, then the bundles, once per application.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;

namespace EInvoice
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
        }
    }
}
