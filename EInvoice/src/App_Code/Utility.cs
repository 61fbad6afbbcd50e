using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using EInvoice.Models;
using EInvoice.ViewModels;

namespace EInvoice.App_Code
{
    /// <summary>
    /// The web part's half: the signed-in user's values, kept in the user's session, the log file,
    /// and the calls to the ASN portal, whose address and credentials are settings.
    /// </summary>
    public static partial class Utility
    {
        public static ModuleEnum? ModuleId
        {
            get { return (ModuleEnum?)HttpContext.Current.Session["ModuleId"]; }
            set { HttpContext.Current.Session["ModuleId"] = value; }
        }

        public static string CompanyCode
        {
            get { return (string)HttpContext.Current.Session["CompanyCode"]; }
            set { HttpContext.Current.Session["CompanyCode"] = value; }
        }

        public static string UserCode
        {
            get { return (string)HttpContext.Current.Session["UserCode"]; }
            set { HttpContext.Current.Session["UserCode"] = value; }
        }

        public static string EmailId
        {
            get { return (string)HttpContext.Current.Session["EmailId"]; }
            set { HttpContext.Current.Session["EmailId"] = value; }
        }

        /// <summary>
        /// Appends a dated line to App_Data/Log.txt under the application's folder.
        /// </summary>
        public static void WriteLog(string message)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        /// <summary>
        /// A token of the ASN portal for the configured credentials; null when it refuses or fails.
        /// </summary>
        public static ViewModels.AuthResponse GetAuthToken()
        {
            try
            {
                var credentials = new JavaScriptSerializer().Serialize(new
                {
                    username = ConfigurationManager.AppSettings["ASNPortalUserName"],
                    password = ConfigurationManager.AppSettings["ASNPortalPassword"]
                });
                return new JavaScriptSerializer().Deserialize<ViewModels.AuthResponse>(PostASNPortal("/api/token", credentials, null));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts an ASN request with the token; a refusal (401, 400 with its messages) comes back as
        /// the WebException of its status.
        /// </summary>
        public static ASNCreateResponse GenerateASN(string asnRequest, string authToken) =>
            new JavaScriptSerializer().Deserialize<ASNCreateResponse>(PostASNPortal("/api/asn/create", asnRequest, authToken));

        static string PostASNPortal(string path, string json, string authToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ASNPortalUrl"] + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            if (authToken != null)
                request.Headers.Add("Authorization", "Bearer " + authToken);
            var body = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
