/*
 * Configures OWIN sign-in with an application cookie, an external sign-in cookie, and OpenID
 * Connect against an Azure AD B2C policy built from appSettings. A validated ID token also yields
 * a Forms authentication cookie keyed by the user's email. Failed sign-ins are logged and sent
 * back to the login page.
 */
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;
using System.Configuration;
using System.IdentityModel.Claims;
using System.Threading.Tasks;
using System.Web.Security;

namespace EInvoice
{
    public class Startup
    {
        public void ConfigureAuth(IAppBuilder app)
        {
            // This is a process-wide setting, so every outgoing ServicePointManager connection in
            // the app may negotiate TLS 1.0, 1.1 or 1.2, not just the B2C metadata fetch.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls
            | System.Net.SecurityProtocolType.Tls11;

            app.UseCookieAuthentication(new Microsoft.Owin.Security.Cookies.CookieAuthenticationOptions
            {
                AuthenticationType = "ApplicationCookie",
                LoginPath = new Microsoft.Owin.PathString("/Account/Login")
            });

            // This makes ExternalCookie the default sign-in type, so the OpenID Connect middleware
            // below writes its validated identity into that cookie.
            app.UseExternalSignInCookie("ExternalCookie");

            // === Read from Web.config ===
            var tenant = ConfigurationManager.AppSettings["AzureAD_B2C_Tenant"];
            // Missing keys come back null and are not checked; a null tenant or policy leaves an
            // empty segment in the authority URL.
            var clientId = ConfigurationManager.AppSettings["AzureAD_B2C_ClientId"];
            var policy = ConfigurationManager.AppSettings["AzureAD_B2C_Policy"];
            var redirectUri = ConfigurationManager.AppSettings["AzureAD_B2C_RedirectUri"];

            var authority =
              $"https://{tenant}.b2clogin.com/tfp/{tenant}/{policy}/v2.0";

            // Only an ID token is requested with the openid scope, so no access token is obtained.
            app.UseOpenIdConnectAuthentication(
              new OpenIdConnectAuthenticationOptions
              {
                  ClientId = clientId,
                  Authority = authority,
                  RedirectUri = redirectUri,
                  ResponseType = "id_token",
                  Scope = "openid",
                  PostLogoutRedirectUri = ConfigurationManager.AppSettings["AzureAD_B2C_PostLogoutRedirectUri"],
                  Notifications =
                  new OpenIdConnectAuthenticationNotifications
                  {
                      SecurityTokenValidated = n =>
                      {
                          // Email comes from the first claim present: ClaimTypes.Email, then the
                          // B2C emails claim, then ClaimTypes.Name.
                          var id = n.AuthenticationTicket.Identity;

                          // Email from claims (ClaimTypes.Email or B2C email)
                          var email =
                            id.FindFirst(ClaimTypes.Email)?.Value
                            ?? id.FindFirst("emails")?.Value
                            ?? id.FindFirst(ClaimTypes.Name)?.Value;

                          // If none is found, no Forms cookie is written, but the OWIN sign-in
                          // still completes; the false argument makes the cookie session-only.
                          if (!string.IsNullOrEmpty(email))
                              FormsAuthentication.SetAuthCookie(email, false);

                          return Task.FromResult(0);
                      },
                      AuthenticationFailed = n =>
                      {
                          // Log the error so you can see it in logs, and send user back to login page
                          try
                          {
                              // Any exception from logging is swallowed so the redirect below
                              // still runs.
                              EInvoice.App_Code.Utility.WriteLog(string.Format("OpenIdConnect Authentication failed: {0}", n.Exception?.ToString()));
                          }
                          catch { }

                          // HandleResponse stops the middleware from processing further or
                          // rethrowing, leaving this redirect as the response.
                          n.HandleResponse();
                          n.Response.Redirect("/Account/Login?error=auth");
                          return Task.FromResult(0);
                      }
                  }
              });
        }

        /// <summary>
        /// OWIN's startup convention calls Configuration, and all setup here is delegated to
        /// ConfigureAuth.
        /// </summary>
        public void Configuration(IAppBuilder app)
        {
            ConfigureAuth(app);
        }
    }
}
