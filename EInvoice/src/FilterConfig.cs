/*
 * Adds HandleErrorAttribute globally; with customErrors on, unhandled action exceptions render the
 * Error view.
 */
using System.Web;
using System.Web.Mvc;

namespace EInvoice
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
