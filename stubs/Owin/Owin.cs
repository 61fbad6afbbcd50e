// Stand-in for the OWIN pipeline and Azure AD B2C sign-in: a plain stand-in for a sign-in service.
// It holds the members the project's Startup calls, and a System.Web module that runs Startup once and
// handles the sign-in callback by reading the claims of the posted id_token. It checks no key and no
// signature: whatever token is posted is believed.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Owin
{
    public interface IAppBuilder
    {
        IList<object> Middleware { get; }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options) => Use(app, options);

        public static IAppBuilder UseExternalSignInCookie(this IAppBuilder app, string externalAuthenticationType) =>
            Use(app, new CookieAuthenticationOptions { AuthenticationType = externalAuthenticationType });

        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options) => Use(app, options);

        static IAppBuilder Use(IAppBuilder app, object options)
        {
            app.Middleware.Add(options);
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value) { Value = value; }
        public string Value { get; }
    }

    public interface IOwinResponse
    {
        void Redirect(string location);
    }

    class OwinResponse : IOwinResponse
    {
        readonly HttpResponse response;
        public OwinResponse(HttpResponse response) { this.response = response; }

        public void Redirect(string location)
        {
            response.StatusCode = 302;
            response.RedirectLocation = location;
        }
    }

    /// <summary>
    /// The module that runs the application's startup class (appSettings "owin:appStartup") once, then
    /// answers the sign-in callback: a POST of an id_token to an OpenID Connect RedirectUri.
    /// </summary>
    public class OwinHttpModule : IHttpModule
    {
        static readonly object sync = new object();
        static AppBuilder app;

        class AppBuilder : global::Owin.IAppBuilder
        {
            public IList<object> Middleware { get; } = new List<object>();
        }

        public void Init(HttpApplication application)
        {
            lock (sync)
            {
                if (app == null)
                {
                    var startupType = Type.GetType(ConfigurationManager.AppSettings["owin:appStartup"], true);
                    var builder = new AppBuilder();
                    startupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startupType), new object[] { builder });
                    app = builder;
                }
            }
            application.BeginRequest += (sender, e) => OnBeginRequest(((HttpApplication)sender).Context);
        }

        public void Dispose() { }

        static void OnBeginRequest(HttpContext context)
        {
            var request = context.Request;
            // Requests are matched only here. The stored cookie options never act on a request,
            // whereas the Katana host runs every registered middleware, so apart from the sign-in
            // POST every request passes through untouched.
            var options = app.Middleware.OfType<OpenIdConnectAuthenticationOptions>().FirstOrDefault(o =>
                o.RedirectUri != null && request.HttpMethod == "POST" &&
                string.Equals(new Uri(o.RedirectUri).AbsolutePath.TrimEnd('/'), request.Path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (options == null || request.Form["id_token"] == null)
                return;

            var message = new OpenIdConnectMessage { IdToken = request.Form["id_token"], State = request.Form["state"] };
            var response = new OwinResponse(context.Response);
            BaseNotification<OpenIdConnectAuthenticationOptions> notification;
            try
            {
                var identity = new ClaimsIdentity(ReadClaims(message.IdToken), options.AuthenticationType);
                var validated = new SecurityTokenValidatedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>(response, options)
                {
                    ProtocolMessage = message,
                    AuthenticationTicket = new AuthenticationTicket(identity, new AuthenticationProperties())
                };
                options.Notifications?.SecurityTokenValidated?.Invoke(validated).Wait();
                notification = validated;
            }
            catch (Exception exception)
            {
                var failed = new AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>(response, options)
                {
                    ProtocolMessage = message,
                    Exception = exception
                };
                options.Notifications?.AuthenticationFailed?.Invoke(failed).Wait();
                if (!failed.HandledResponse)
                    throw;
                notification = failed;
            }
            // No cookie is written here, unlike the Katana middleware, which signs the validated
            // ticket in under the cookie authentication type before redirecting. Unless a
            // notification handled the response, the browser is sent back to RedirectUri itself.
            if (!notification.HandledResponse)
                response.Redirect(options.RedirectUri);
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>The claims of a JWT's payload, read without any check; short names as the token handler maps them.</summary>
        static IEnumerable<Claim> ReadClaims(string token)
        {
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')));
            // Only these three short names are renamed. The token handler's inbound claim map has
            // more entries, such as given_name and family_name.
            var types = new Dictionary<string, string> { { "email", ClaimTypes.Email }, { "name", ClaimTypes.Name }, { "sub", ClaimTypes.NameIdentifier } };
            foreach (var pair in new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json))
                foreach (var value in pair.Value is System.Collections.ArrayList list ? list.Cast<object>() : new[] { pair.Value })
                    yield return new Claim(types.TryGetValue(pair.Key, out var type) ? type : pair.Key, Convert.ToString(value));
        }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties { }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; }
        public PathString LoginPath { get; set; }
    }
}

namespace Microsoft.Owin.Security.Notifications
{
    public class BaseNotification<TOptions>
    {
        public BaseNotification(IOwinResponse response, TOptions options)
        {
            Response = response;
            Options = options;
        }

        public IOwinResponse Response { get; }
        public TOptions Options { get; }
        public bool HandledResponse { get; private set; }

        public void HandleResponse() { HandledResponse = true; }
    }

    public class SecurityTokenValidatedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public SecurityTokenValidatedNotification(IOwinResponse response, TOptions options) : base(response, options) { }

        public TMessage ProtocolMessage { get; set; }
        public AuthenticationTicket AuthenticationTicket { get; set; }
    }

    public class AuthenticationFailedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public AuthenticationFailedNotification(IOwinResponse response, TOptions options) : base(response, options) { }

        public TMessage ProtocolMessage { get; set; }
        public Exception Exception { get; set; }
    }
}

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public class OpenIdConnectAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "OpenIdConnect";
        public string ClientId { get; set; }
        public string Authority { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string ResponseType { get; set; }
        public string Scope { get; set; }
        public OpenIdConnectAuthenticationNotifications Notifications { get; set; }
    }

    public class OpenIdConnectAuthenticationNotifications
    {
        public Func<SecurityTokenValidatedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> SecurityTokenValidated { get; set; }
        public Func<AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> AuthenticationFailed { get; set; }
    }
}
