/*
 * Drives the running web part's sign-in callback over HTTP and checks the forms-authentication
 * cookie it answers with. Token builds a three-segment token from a claims object. PostToken posts
 * that token as a form to the callback without following the redirect. SignedInUser decrypts the
 * forms cookie from the response with the web part's machine key. The tests check which claim
 * becomes the user name, and that an unreadable token is logged and redirected to the login page.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.Security;
using Xunit;

namespace EInvoice.Tests
{
    /// <summary>
    /// The web part as started in its host (EInvoice/start.sh): the sign-in callback through the
    /// project's Startup, as the OWIN stand-in's module joins it.
    /// </summary>
    public class SignInTests
    {
        const string Callback = "http://127.0.0.1:8080/signin-oidc";

        static string Token(object claims)
        {
            // Base64url: '=' padding is dropped and '+' and '/' become '-' and '_', so each
            // segment fits the dot-separated token form.
            Func<string, string> encode = json => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // The third segment is the fixed text signature and is not derived from the first two.
            return encode("{\"alg\":\"RS256\",\"typ\":\"JWT\"}") + "." + encode(new JavaScriptSerializer().Serialize(claims)) + ".signature";
        }

        static HttpWebResponse PostToken(string idToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(Callback);
            request.Method = "POST";
            // Redirects are not followed, so the 302 itself comes back with its Location and
            // Set-Cookie headers.
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            // UrlEncode keeps any reserved characters in the token from changing the form fields.
            var body = Encoding.ASCII.GetBytes("id_token=" + HttpUtility.UrlEncode(idToken) + "&state=signin");
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>The user name in the forms cookie the response sets, or null without one.</summary>
        static string SignedInUser(HttpWebResponse response)
        {
            // System.Web, outside a web host, is given the web part's machine key from this program's
            // configuration.
            Example.Program.UseProgramConfiguration();
            var key = (MachineKeySection)ConfigurationManager.GetSection("system.web/machineKey");
            // Clearing the request context and setting the application paths lets
            // GetWebApplicationSection run in a process that is not a web host.
            HttpContext.Current = null;
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                var webKey = (MachineKeySection)WebConfigurationManager.GetWebApplicationSection("system.web/machineKey");
                // With the web part's keys and algorithm, FormsAuthentication.Decrypt can read the
                // cookies it issued.
                webKey.ValidationKey = key.ValidationKey;
                webKey.DecryptionKey = key.DecryptionKey;
                webKey.Decryption = key.Decryption;
                // A missing header gives an empty string and so null. The split breaks apart
                // cookie attributes and several cookies joined in one header, and only the piece
                // starting with the forms cookie name and '=' is decrypted.
                foreach (var cookie in (response.Headers["Set-Cookie"] ?? "").Split(';', ','))
                    if (cookie.Trim().StartsWith(FormsAuthentication.FormsCookieName + "="))
                        return FormsAuthentication.Decrypt(cookie.Trim().Substring(FormsAuthentication.FormsCookieName.Length + 1)).Name;
                return null;
            }
            finally
            {
                // This runs even when Decrypt throws, so the program configuration is put back for
                // the code that follows.
                Example.Program.UseProgramConfiguration();
            }
        }

        [Fact]
        public void ATokenWithAnEmailNameClaimSignsThatUserIn()
        {
            // Precedence traced: email wins over emails and name, then the first emails entry,
            // then name, and an empty email alone signs nobody in.
            using (var response = PostToken(Token(new { sub = "1", email = "user@buyer.example", emails = new[] { "other@buyer.example" }, name = "User" })))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("user@buyer.example", SignedInUser(response));
            }
            using (var response = PostToken(Token(new { sub = "2", emails = new[] { "b2c@buyer.example" }, name = "B2C User" })))
                Assert.Equal("b2c@buyer.example", SignedInUser(response));
            using (var response = PostToken(Token(new { sub = "3", name = "Named User" })))
                Assert.Equal("Named User", SignedInUser(response));
            using (var response = PostToken(Token(new { sub = "4", email = "" })))
                Assert.Null(SignedInUser(response));
        }

        [Fact]
        public void AnUnreadableTokenIsLoggedAndSentBackToTheLoginPage()
        {
            var log = Path.Combine(Db.Root, "EInvoice", "src", "App_Data", "Log.txt");
            // Lines are counted before the post so that the new entry can be told apart from older
            // ones.
            var before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            using (var response = PostToken("not-a-token"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/Account/Login?error=auth", response.Headers["Location"]);
                Assert.Null(SignedInUser(response));
            }
            Assert.Contains(File.ReadAllLines(log), line => line.Contains("OpenIdConnect Authentication failed: System.IndexOutOfRangeException"));
            // The larger count shows the matching line came from this post, not an earlier run.
            Assert.True(File.ReadAllLines(log).Length > before);
        }
    }
}
