/*
 * Registers one script bundle that serves jQuery validation together with a custom extension file.
 */
using System.Web;
using System.Web.Optimization;

namespace EInvoice
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {

            // The wildcard pulls in every file in that folder whose name starts with
            // jquery.validate.
            bundles.Add(new ScriptBundle("~/bundles/jqueryval").Include(
                        "~/Content/AdminLTE/jquery/jquery.validate*",
                        "~/Content/AdminLTE/jquery/custom-jquery.validate.js"));
        }

    }
}
