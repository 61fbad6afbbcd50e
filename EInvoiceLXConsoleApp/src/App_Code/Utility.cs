/*
 * Moves invoices between a Mingle SOAP service, a PostgreSQL staging store reached through Npgsql
 * and an Entity Framework context, and the GST e-invoice API. GetMingleAuthToken obtains a bearer
 * token. GetMingleData uses it to list records with RecordStatus R, maps each EinvoiceAPI element
 * through MapHeader and MapLines, inserts the unseen ones into tcisli951110 and tcisli952110, and
 * returns their invoice numbers. GetAuthToken opens a GST session by RSA-encrypting the
 * credentials together with a fresh AES app key, then decrypts the returned session key (SEK) with
 * that app key. GenerateIRN and GenerateEWayBill take the AuthToken and SEK from the
 * Authentications table, AES-encrypt the request JSON, decrypt the reply, and record failed
 * replies in ErrorDetails and by mail. UpdateSuccessMingleIRNData and UpdateFailedMingleIRNData
 * then report IRN data or error remarks for the staged numbers back to Mingle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using EInvoice.Models;
using System.Net;
using EInvoiceLXConsoleApp.ViewModel;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Data.SqlClient;
using Npgsql;
using SqlConnection = Npgsql.NpgsqlConnection;
using SqlCommand = Npgsql.NpgsqlCommand;
using System.Globalization;
using Org.BouncyCastle.Crypto;
using System.Net.Mail;

namespace EInvoice.App_Code
{
    public static partial class Utility
    {
        /// <summary>
        /// Opens a GST e-invoice session for gstIn and returns the parsed reply, with Data.Sek
        /// replaced by the decrypted session key in Base64. That is the form EncryptBySymmetricKey
        /// and the SEK decoding in GenerateIRN and GenerateEWayBill read. Any exception along the
        /// way, including a missing key file, a network failure or a reply without Data, makes it
        /// return null, so callers have to check for null.
        /// </summary>
        public static AuthResponse GetAuthToken(string gstIn)
        {
            try
            {
                string clientid = string.Empty;
                string clientSecret = string.Empty;
                string userName = gstIn;
                string password = string.Empty;
                string gstnumber = string.Empty;
                using (EInvoiceEntities context = new EInvoiceEntities())
                {
                    // The whole parameter table is read into memory once and then searched by
                    // ParameterID, so the lookups below cost no further query; an ID that is not
                    // present gives null through the ?. operator.
                    var parameterConfigs = context.ParameterConfigurations.ToList();
                    var gstIn_temp = parameterConfigs.FirstOrDefault(x => x.ParameterID == "GSTIN")?.ParameterValue;
                    // Credentials are filled in only when the stored GSTIN equals gstIn; for any
                    // other GSTIN the four values stay empty strings and the request still goes
                    // out with them.
                    if (gstIn_temp == userName)
                    {
                        clientid = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientId")?.ParameterValue;
                        clientSecret = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientSecret")?.ParameterValue;
                        // The payload's UserName comes from the UserName parameter, while the
                        // gstin header below carries gstIn itself.
                        gstnumber = parameterConfigs.FirstOrDefault(x => x.ParameterID == "UserName")?.ParameterValue;
                        password = parameterConfigs.FirstOrDefault(x => x.ParameterID == "Password")?.ParameterValue;
                    }
                    else
                    {
                    }
                    // The path is relative to the executable folder, not the process working
                    // directory, so the key is found whatever folder the scheduler starts the
                    // job in.
                    using (var reader = File.OpenText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content/PublicKey/einv_sandbox.pem")))
                    {
                        // Removing the PEM armour lines and line feeds leaves the Base64 body of
                        // the DER public key, which EncryptData decodes and hands to
                        // BouncyCastle's PublicKeyFactory.
                        var filedata = reader.ReadToEnd()
                            .Replace("-----BEGIN PUBLIC KEY-----", "")
                            .Replace("-----END PUBLIC KEY-----", "")
                            .Replace("\n", "");

                        // ServicePointManager settings are process-wide and also apply to later
                        // connections. Requests are sent without waiting for a 100-Continue reply,
                        // and the TLS version is left to the operating system. A zero DNS refresh
                        // timeout and a zero idle time stop cached host lookups and idle
                        // connections from being reused. Every request method in this class sets
                        // the same four values before it connects.
                        System.Net.ServicePointManager.Expect100Continue = false;
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
                        System.Net.ServicePointManager.DnsRefreshTimeout = 0;
                        System.Net.ServicePointManager.MaxServicePointIdleTime = 0;

                        HttpClient httpClient = new HttpClient();
                        // Host lets an appSettings entry replace the sandbox address; the path is
                        // appended to whichever base is used.
                        var url = Host("GstPortalSandboxHost", "https://einv1api.gstsandbox.nic.in") + "/eivital/v1.04/auth"; //sandbox

                        //Adding Headers..
                        httpClient.DefaultRequestHeaders.Add("client-id", clientid);
                        httpClient.DefaultRequestHeaders.Add("client-secret", clientSecret);
                        httpClient.DefaultRequestHeaders.Add("gstin", gstIn);

                        // A new AES key is made for each call; Aes.Create produces a random
                        // 256-bit (32-byte) key by default. It travels inside the RSA-encrypted
                        // payload as Base64, and the server returns the SEK encrypted under it, so
                        // the same bytes have to be kept for the decryption at the end.
                        var appKey = GenerateSecureKey();
                        var appKeyEncoded = Convert.ToBase64String(appKey);

                        var model = new RequestPayload();
                        var payload = new Auth
                        {
                            Password = password,
                            AppKey = appKeyEncoded,
                            UserName = gstnumber,
                            ForceRefreshAccessToken = false
                        };
                        // The payload goes to JSON, then to UTF-8 bytes, then to Base64, and
                        // EncryptData RSA-encrypts the UTF-8 bytes of that Base64 text with PKCS#1
                        // v1.5 padding. That padding caps the input at the key length minus 11
                        // bytes. With a 2048-bit key that is 245 Base64 characters, so the JSON
                        // may be at most 183 bytes (245 / 4 rounded down, times 3).
                        var convertPayloadtoString = JsonConvert.SerializeObject(payload);
                        byte[] bytes_of_payloadstring = Encoding.UTF8.GetBytes(convertPayloadtoString);
                        model.Data = EncryptData(Convert.ToBase64String(bytes_of_payloadstring), filedata);
                        // The RSA ciphertext is wrapped as the Data member of RequestPayload, and
                        // that object is the JSON body posted below.
                        var strModel = JsonConvert.SerializeObject(model);

                        // .Result blocks the thread until the call completes. The status code is
                        // not checked: the body of any reply is deserialized, and a reply without
                        // Data makes the Sek decryption throw, which the catch turns into null.
                        var response = httpClient.PostAsync(url, new StringContent(strModel, Encoding.UTF8, "application/json")).Result;
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        httpClient.Dispose();
                        var responsemodel = JsonConvert.DeserializeObject<AuthResponse>(responseJson);
                        // The SEK arrives Base64-encoded and AES-ECB encrypted under the app key.
                        // DecryptBySymmetricKey returns the plaintext key re-encoded as Base64,
                        // and that string overwrites the field in the returned object.
                        responsemodel.Data.Sek = DecryptBySymmetricKey(responsemodel.Data.Sek, appKey);

                        return responsemodel;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends an encrypted e-way bill request for invoiceNumber and returns the decrypted reply
        /// JSON, or null when the reply carries no Data. There is no catch here, so database,
        /// encryption and network exceptions reach the caller, including the WebException that
        /// HttpWebRequest raises for 4xx and 5xx replies. moduleId is used only to tag error rows.
        /// </summary>
        public static string GenerateEWayBill(string request, string invoiceNumber, int moduleId)
        {
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
            System.Net.ServicePointManager.DnsRefreshTimeout = 0;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
            
                string clientid = string.Empty;
                string clientSecret = string.Empty;
                string GSTIn = string.Empty;
                string username = string.Empty;
                string password = string.Empty;

                using (EInvoiceEntities context = new EInvoiceEntities())
                {
                    var parameterConfigs = context.ParameterConfigurations.ToList();
                    // Credentials are loaded when the first three characters of invoiceNumber are
                    // one of the comma-separated values of the BraneraInvoicePrefix parameter,
                    // which is looked up by ParameterName rather than ParameterID. With a value of
                    // "ABC,XYZ", invoice "XYZ1001" gives "XYZ" and matches. First throws when that
                    // parameter row is absent, and Substring throws for invoice numbers shorter
                    // than three characters. For a prefix that does not match, all five values
                    // stay empty.
                    if (context.ParameterConfigurations.First(x => x.ParameterName == "BraneraInvoicePrefix").ParameterValue.Split(',').Contains(invoiceNumber.Substring(0, 3)))
                    {
                        clientid = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientId")?.ParameterValue;
                        clientSecret = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientSecret")?.ParameterValue;
                        username = parameterConfigs.FirstOrDefault(x => x.ParameterID == "UserName")?.ParameterValue;
                        password = parameterConfigs.FirstOrDefault(x => x.ParameterID == "Password")?.ParameterValue;
                        GSTIn = parameterConfigs.FirstOrDefault(x => x.ParameterID == "GSTIN")?.ParameterValue;
                    }
                    else
                    {
                    }

                    // The session comes from the Authentications row whose GSTIN equals the
                    // configured one, so a valid AuthToken and SEK have to be stored there
                    // beforehand. With no row, authToken is null and the method ends in an
                    // exception before any body is written.
                    var authToken = context.Authentications.FirstOrDefault(x => x.GSTIN == GSTIn);

                    // Header names here use underscores (client_id, client_secret, user_name) and
                    // carry the stored AuthToken; redirect replies are not followed.
                    var httpWebRequest2 = (HttpWebRequest)WebRequest.Create(Host("GstPortalSandboxHost", "https://einv1api.gstsandbox.nic.in") + "/eiewb/v1.03/ewaybill");
                    httpWebRequest2.Method = "POST";
                    httpWebRequest2.KeepAlive = true;
                    httpWebRequest2.AllowAutoRedirect = false;
                    httpWebRequest2.Accept = "*/*";
                    httpWebRequest2.ContentType = "application/json";
                    httpWebRequest2.Headers.Add("client_id", clientid);
                    httpWebRequest2.Headers.Add("client_secret", clientSecret);
                    httpWebRequest2.Headers.Add("Gstin", GSTIn);
                    httpWebRequest2.Headers.Add("AuthToken", authToken?.AuthToken);
                    httpWebRequest2.Headers.Add("user_name", username);
                    var serializer2 = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // The request JSON is turned into UTF-8 bytes and then Base64, which
                    // EncryptBySymmetricKey decodes straight back to the same bytes before AES-ECB
                    // encryption under the SEK. The Base64 ciphertext is then sent as the Data
                    // member through JavaScriptSerializer.
                    var encryted_request = EncryptBySymmetricKey(Convert.ToBase64String(Encoding.UTF8.GetBytes(request)), authToken?.SEK);
                    InvoiceRequestData dt = new InvoiceRequestData();
                    dt.Data = encryted_request;
                    // GetRequestStream has to come after every header is set, since HttpWebRequest
                    // refuses header changes once the request stream is open; closing the writer
                    // closes the stream and completes the body.
                    using (var writer = new StreamWriter(httpWebRequest2.GetRequestStream()))
                    {
                        var json = serializer2.Serialize(dt);
                        writer.Write(json);
                        writer.Flush();
                        writer.Close();
                    }

                    // GetResponse throws a WebException for error status codes, so only replies
                    // with a success status reach the checks and parsing below.
                    var httpResponse2 = httpWebRequest2.GetResponse();
                    string content = new StreamReader(httpResponse2.GetResponseStream()).ReadToEnd();
                    httpResponse2.Close();

                    // When the reply text contains "4002" anywhere, the e-way bill is looked up by
                    // IRN with a GET to the lookup host, and that reply replaces content. The IRN
                    // is cut from the request text, starting after the first "Irn":" and ending
                    // one character before the next comma. For "Irn":"abc123","Distance" the tail
                    // is abc123","Distance, the comma sits at index 7, and Substring(0, 6) gives
                    // abc123. The request has to contain an Irn member followed by a comma, or the
                    // indexing throws.
                    if (content.Contains("4002"))
                    {
                        var irnNo = request.Split(new string[] { "\"Irn\":\"" }, StringSplitOptions.None)[1];
                        var irnn = irnNo.Substring(0, irnNo.IndexOf(",")-1);
                        var httpWebRequest3 = (HttpWebRequest)WebRequest.Create(Host("GstPortalLookupHost", "https://api.einvoice1.gst.gov.in") + "/eiewb/v1.03/ewaybill/irn/" + irnn);
                        httpWebRequest3.Method = "GET";
                        httpWebRequest3.KeepAlive = true;
                        httpWebRequest3.AllowAutoRedirect = false;
                        httpWebRequest3.Accept = "*/*";
                        httpWebRequest3.ContentType = "application/json";
                        httpWebRequest3.Headers.Add("client_id", clientid);
                        httpWebRequest3.Headers.Add("client_secret", clientSecret);
                        httpWebRequest3.Headers.Add("Gstin", GSTIn);
                        httpWebRequest3.Headers.Add("AuthToken", authToken?.AuthToken);
                        httpWebRequest3.Headers.Add("user_name", username);

                        var httpResponse3 = httpWebRequest3.GetResponse();
                        content = new StreamReader(httpResponse3.GetResponseStream()).ReadToEnd();
                        httpResponse3.Close();
                    }

                    // Both paths end here, so content is either the creation reply or the lookup
                    // reply, and both are parsed with the same InvoiceResponsePayLoad shape.
                    var response = serializer2.Deserialize<InvoiceResponsePayLoad>(content);
                    // A reply with ErrorDetails is stored with its raw content and mailed, and
                    // processing then continues, so a reply carrying both Data and ErrorDetails is
                    // still decrypted and returned. UpdateFailedMingleIRNData later reads the
                    // newest of these rows for each invoice.
                    if (response.ErrorDetails != null)
                    {
                        // SendMail catches its own exceptions, so mailing before SaveChanges
                        // cannot keep the error row from being saved.
                        using (var errorContext = new EInvoiceEntities())
                        {
                            errorContext.ErrorDetails.Add(new ErrorDetail
                            {
                                Invoice_Num = invoiceNumber,
                                Moduleid = moduleId,
                                ErrorDetails = content,
                                ErrorDate = DateTime.Now,
                            });
                            var errmsg = invoiceNumber + "  " + content;
                            Utility.SendMail("errorlog@mail.example", "", "", "EinvoiceErrorLOG", errmsg, "ErrorDetails", null, true);
                            errorContext.SaveChanges();

                        }
                    }
                    // Data is AES-decrypted with the Base64-decoded SEK. DecryptBySymmetricKey
                    // returns the plaintext as Base64, so it is decoded once more and read as
                    // UTF-8 to give the JSON handed back to the caller. Data.ToString() has to
                    // yield the Base64 ciphertext for this to work.
                    var data = response.Data != null ? DecryptBySymmetricKey(response.Data.ToString(), Convert.FromBase64String(authToken?.SEK)) : null;

                    if (!String.IsNullOrEmpty(data))
                    {
                        var dat = Convert.FromBase64String(data);
                        var decodedResponse = System.Text.Encoding.UTF8.GetString(dat);
                        return decodedResponse;
                    }

                    return null;
                }
        }
        /// <summary>
        /// Sends an encrypted invoice to the IRN endpoint and returns the decrypted reply JSON, or
        /// null when the reply has no Data. Credential selection, session lookup, encryption and
        /// exception behaviour follow GenerateEWayBill, except that no password is read and the
        /// duplicate and failure checks differ.
        /// </summary>
        public static string GenerateIRN(string invoiceRequest, String invoiceNumber, int moduleId)
        {
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
            System.Net.ServicePointManager.DnsRefreshTimeout = 0;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
            
                string clientid = string.Empty;
                string clientSecret = string.Empty;
                string GSTIn = string.Empty;
                string username = string.Empty;

                using (EInvoiceEntities context = new EInvoiceEntities())
                {
                    var parameterConfigs = context.ParameterConfigurations.ToList();
                    if (context.ParameterConfigurations.First(x => x.ParameterName == "BraneraInvoicePrefix").ParameterValue.Split(',').Contains(invoiceNumber.Substring(0, 3)))
                    {
                        clientid = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientId")?.ParameterValue;
                        clientSecret = parameterConfigs.FirstOrDefault(x => x.ParameterID == "ClientSecret")?.ParameterValue;
                        username = parameterConfigs.FirstOrDefault(x => x.ParameterID == "UserName")?.ParameterValue;
                        GSTIn = parameterConfigs.FirstOrDefault(x => x.ParameterID == "GSTIN")?.ParameterValue;
                    }
                    else
                    {
                    }

                    var authToken = context.Authentications.FirstOrDefault(x => x.GSTIN == GSTIn);

                    var httpWebRequest2 = (HttpWebRequest)WebRequest.Create(Host("GstPortalSandboxHost", "https://einv1api.gstsandbox.nic.in") + "/eicore/v1.03/Invoice");
                    httpWebRequest2.Method = "POST";
                    httpWebRequest2.KeepAlive = true;
                    httpWebRequest2.AllowAutoRedirect = false;
                    httpWebRequest2.Accept = "*/*";
                    httpWebRequest2.ContentType = "application/json";
                    httpWebRequest2.Headers.Add("client_id", clientid);
                    httpWebRequest2.Headers.Add("client_secret", clientSecret);
                    httpWebRequest2.Headers.Add("Gstin", GSTIn);
                    httpWebRequest2.Headers.Add("AuthToken", authToken?.AuthToken);
                    httpWebRequest2.Headers.Add("user_name", username);
                    var serializer2 = new System.Web.Script.Serialization.JavaScriptSerializer();
                    var encryted_request = EncryptBySymmetricKey(Convert.ToBase64String(Encoding.UTF8.GetBytes(invoiceRequest)), authToken?.SEK);
                    InvoiceRequestData dt = new InvoiceRequestData();
                    dt.Data = encryted_request;
                    using (var writer = new StreamWriter(httpWebRequest2.GetRequestStream()))
                    {
                        var json = serializer2.Serialize(dt);
                        writer.Write(json);
                        writer.Flush();
                        writer.Close();
                    }

                    var httpResponse2 = httpWebRequest2.GetResponse();
                    string content = new StreamReader(httpResponse2.GetResponseStream()).ReadToEnd();
                    httpResponse2.Close();
                    // A reply naming both "2150" and "Duplicate IRN" switches to a GET for the
                    // existing IRN. Here the IRN is cut from the reply, not the request: it is
                    // everything after the first "Irn":" except the last five characters, so a
                    // tail of abc followed by five closing characters gives abc. The reply has to
                    // contain "Irn":" or the [1] index throws.
                    if (content.Contains("2150") && content.Contains("Duplicate IRN"))
                    {
                        var irnNo = content.Split(new string[] { "\"Irn\":\"" }, StringSplitOptions.None)[1];
                        var irnn = irnNo.Substring(0, irnNo.Length - 5);
                        var httpWebRequest3 = (HttpWebRequest)WebRequest.Create(Host("GstPortalLookupHost", "https://api.einvoice1.gst.gov.in") + "/eicore/v1.03/Invoice/irn/" + irnn);
                        httpWebRequest3.Method = "GET";
                        httpWebRequest3.KeepAlive = true;
                        httpWebRequest3.AllowAutoRedirect = false;
                        httpWebRequest3.Accept = "*/*";
                        httpWebRequest3.ContentType = "application/json";
                        httpWebRequest3.Headers.Add("client_id", clientid);
                        httpWebRequest3.Headers.Add("client_secret", clientSecret);
                        httpWebRequest3.Headers.Add("Gstin", GSTIn);
                        httpWebRequest3.Headers.Add("AuthToken", authToken?.AuthToken);
                        httpWebRequest3.Headers.Add("user_name", username);

                        var httpResponse3 = httpWebRequest3.GetResponse();
                        content = new StreamReader(httpResponse3.GetResponseStream()).ReadToEnd();
                        httpResponse3.Close();
                    }
                    var response = serializer2.Deserialize<InvoiceResponsePayLoad>(content);
                    // Failure here means a reply without Data, not one with ErrorDetails as in
                    // GenerateEWayBill. Such a reply is logged and mailed, and the method then
                    // returns null.
                    if (response.Data == null)
                    {
                        using (var errorContext = new EInvoiceEntities())
                        {
                            errorContext.ErrorDetails.Add(new ErrorDetail
                            {
                                Invoice_Num = invoiceNumber,
                                Moduleid = moduleId,
                                ErrorDetails = content,
                                ErrorDate = DateTime.Now,
                            });
                            var errmsg = invoiceNumber + "  " + content;
                            Utility.SendMail("errorlog@mail.example", "", "", "EinvoiceErrorLOG", errmsg, "ErrorDetails", null, true);
                            errorContext.SaveChanges();
                        }
                    }
                    var data = response.Data != null ? DecryptBySymmetricKey(response.Data.ToString(), Convert.FromBase64String(authToken?.SEK)) : null;

                    if (!String.IsNullOrEmpty(data))
                    {
                        var dat = Convert.FromBase64String(data);
                        var decodedResponse = System.Text.Encoding.UTF8.GetString(dat);
                        return decodedResponse;
                    }

                    return null;
                }
        }

        /// <summary>
        /// OAuth password grant against the ERP's SSO; returns null on any failure. Credentials
        /// travel URL-encoded in the query string.
        /// </summary>
        public static AuthMingleResponse GetMingleAuthToken()
        {
            try
            {
                string clientid = string.Empty;
                string clientsecret = string.Empty;
                string username = string.Empty;
                string password = string.Empty;

                using (EInvoiceEntities context = new EInvoiceEntities())
                {
                    // The four Mingle credentials are read by ParameterID. A missing one yields
                    // null, which UrlEncode passes through and string concatenation adds as an
                    // empty value.
                    var parameterConfigs = context.ParameterConfigurations.ToList();
                    clientid = parameterConfigs.FirstOrDefault(x => x.ParameterID == "MingleClientId")?.ParameterValue;
                    clientsecret = parameterConfigs.FirstOrDefault(x => x.ParameterID == "MingleClientSecret")?.ParameterValue;
                    username = parameterConfigs.FirstOrDefault(x => x.ParameterID == "MingleUsername")?.ParameterValue;
                    password = parameterConfigs.FirstOrDefault(x => x.ParameterID == "MinglePassword")?.ParameterValue;

                    HttpClient httpClient = new HttpClient();
                    // Each value is URL-encoded, so characters such as & or + in a password cannot
                    // split the query or change its meaning. The body sent is an empty JSON-typed
                    // string.
                    var url = Host("MingleSsoHost", "https://mingle-sso.eu1.inforcloudsuite.com:443") + "/TENANT_ID/as/token.oauth2?grant_type=password"
                        + "&username=" + WebUtility.UrlEncode(username) + "&password=" + WebUtility.UrlEncode(password)
                        + "&client_id=" + WebUtility.UrlEncode(clientid) + "&client_secret=" + WebUtility.UrlEncode(clientsecret);

                    // The status code is not checked, and the JSON of any reply is deserialized. A
                    // refused grant therefore yields whatever fields its JSON shares with
                    // AuthMingleResponse rather than null, unless parsing throws.
                    var response = httpClient.PostAsync(url, new StringContent(string.Empty, Encoding.UTF8, "application/json")).Result;
                    var responseJson = response.Content.ReadAsStringAsync().Result;
                    httpClient.Dispose();
                    var responsemodel = JsonConvert.DeserializeObject<AuthMingleResponse>(responseJson);
                    return responsemodel;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Pulls pending records from Mingle, stages the new ones and returns the invoice numbers
        /// inserted by this call; an empty list means nothing new was staged. Exceptions from the
        /// request, the XML parsing or the inserts are not caught here.
        /// </summary>
        public static List<string> GetMingleData(string authToken)
        {
            List<string> invoiceNumbers = new List<string>();

            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
            System.Net.ServicePointManager.DnsRefreshTimeout = 0;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(Host("MingleIonApiHost", "https://mingle-ionapi.eu1.inforcloudsuite.com") + "/TENANT_ID/LN/c4ws/services/EinvoiceAPI");
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.AllowAutoRedirect = false;
            httpWebRequest.Accept = "*/*";
            httpWebRequest.ContentType = "text/xml";
            httpWebRequest.Headers.Add("Authorization", "Bearer " + authToken);
            // The fixed envelope asks for every attribute of EinvoiceAPI records whose
            // RecordStatus equals R, at most 100 per call, so a larger backlog takes several runs.
            using (var writer = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                //get full data from mingle
                const string destination = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ein=\"http://www.infor.com/businessinterface/EinvoiceAPI\"><soapenv:Header><ein:Activation><username></username><password></password><company>0100</company></ein:Activation></soapenv:Header><soapenv:Body><ein:List><ListRequest><ControlArea><Selection><selectionAttribute><attributeName>*</attributeName></selectionAttribute></Selection><Filter><ComparisonExpression><comparisonOperator>eq</comparisonOperator><attributeName>EinvoiceAPI.RecordStatus</attributeName><instanceValue>R</instanceValue></ComparisonExpression></Filter><maxNumberOfObjects>100</maxNumberOfObjects></ControlArea></ListRequest></ein:List></soapenv:Body></soapenv:Envelope>";
                writer.Write(destination);
                writer.Flush();
                writer.Close();
            }
            // GetResponse throws a WebException on error status codes, including a SOAP fault sent
            // with status 500, and in that case nothing is staged.
            var httpResponse = httpWebRequest.GetResponse();
            var response = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
            httpResponse.Close();

            // A blank reply stages nothing and returns the empty list; a non-blank reply that is
            // not XML makes XDocument.Parse throw.
            if (!string.IsNullOrWhiteSpace(response))
            {
                //filter the XML to parse only EinvoiceAPI node - the key node for a record. We have key attributes as its child nodes.
                var xdoc = XDocument.Parse(response);
                XNamespace Env = "http://www.w3.org/2001/XMLSchema-instance";

                // Records are matched on local name alone, so the namespace prefix used in the
                // reply does not matter. The line elements have a different name and are not
                // picked up here.
                var invoices = xdoc.Descendants().Where(x => x.Name.LocalName == "EinvoiceAPI");
                using (var entity = new EInvoiceEntities())
                {
                    foreach (var invoice in invoices)
                    {
                        var headerRow = MapHeader(invoice);

                        // A record is skipped when a header with the same t_dcno and t_dcdt is
                        // already stored. Any runs a new query for each record, so when the
                        // EInvoiceConnection database is the one the context reads, a repeat later
                        // in the same reply is skipped too.
                        if (headerRow != null && !entity.tcisli951110.Any(x => x.t_dcno == headerRow.dcno && x.t_dcdt == headerRow.dcdt))
                        {
                            // The header and its lines go through separate connections with no
                            // shared transaction. If a line insert throws, the header row stays,
                            // and later runs skip that record because its number and date are then
                            // present.
                            string id = InsertHeader(headerRow, System.Configuration.ConfigurationManager.ConnectionStrings["EInvoiceConnection"].ConnectionString);
                            invoiceNumbers.Add(id);

                            var lines = MapLines(invoice);
                            foreach (var line in lines)
                            {
                                InsertLine(line, System.Configuration.ConfigurationManager.ConnectionStrings["EInvoiceConnection"].ConnectionString);
                            }
                        }
                    }
                }
            }
            return invoiceNumbers;
        }
        /// <summary>
        /// Sends one UpdateIRN SOAP call covering every staged header in invoceNos whose t_eror is
        /// not true, null included. Each entry carries the IRN, the acknowledgement number and
        /// date, and the QR code split into ten pieces. The request and the reply are logged
        /// together in MingleApiResponses.
        /// </summary>
        public static void UpdateSuccessMingleIRNData(string authToken, List<string> invoceNos)
        {
            using (var context = new EInvoiceEntities())
            {
                // Contains on the list becomes an IN query. t_eror != true keeps both false and
                // null rows, the complement of the filter in UpdateFailedMingleIRNData.
                var successHeaders = context.tcisli951110.Where(x => invoceNos.Contains(x.t_dcno) && x.t_eror != true).ToList();

                // Nothing is sent when no header qualifies, including when invoceNos is empty.
                if (successHeaders.Any())
                {
                    System.Net.ServicePointManager.Expect100Continue = false;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
                    System.Net.ServicePointManager.DnsRefreshTimeout = 0;
                    System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
                    //Update the IRN no in mingle
                    var httpWebRequestIRN = (HttpWebRequest)WebRequest.Create(Host("MingleIonApiHost", "https://mingle-ionapi.eu1.inforcloudsuite.com") + "/TENANT_ID/LN/c4ws/services/EinvoiceAPI");
                    httpWebRequestIRN.Method = "POST";
                    httpWebRequestIRN.KeepAlive = true;
                    httpWebRequestIRN.AllowAutoRedirect = false;
                    httpWebRequestIRN.Accept = "*/*";
                    httpWebRequestIRN.ContentType = "text/xml";
                    httpWebRequestIRN.Headers.Add("Authorization", "Bearer " + authToken);
                    string destinationIRN = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ein=\"http://www.infor.com/businessinterface/EinvoiceAPI\"><soapenv:Header><ein:Activation><company>0100</company></ein:Activation></soapenv:Header><soapenv:Body><ein:UpdateIRN><UpdateIRNRequest><DataArea>";
                    // Each header becomes one EinvoiceAPI element with QR1 to QR10 from GetQRCode.
                    // GetQRCode reads t_qrcode's Length, so a header whose t_qrcode is null throws
                    // here and no call is made.
                    foreach (var successHeader in successHeaders)
                    {
                        destinationIRN += "<EinvoiceAPI><InvoiceNo>" + successHeader.t_dcno + "</InvoiceNo><IRN>" + successHeader.t_irnn + "</IRN><IRNAckNO>" + successHeader.t_acno + "</IRNAckNO><IRNAckDate>" +
                             successHeader.t_acdt + "</IRNAckDate><QR1>" + GetQRCode(1, successHeader.t_qrcode) + "</QR1><QR2>" + GetQRCode(2, successHeader.t_qrcode) + "</QR2><QR3>" +
                             GetQRCode(3, successHeader.t_qrcode) + "</QR3><QR4>" + GetQRCode(4, successHeader.t_qrcode) + "</QR4><QR5>" + GetQRCode(5, successHeader.t_qrcode) + "</QR5><QR6>" +
                             GetQRCode(6, successHeader.t_qrcode) + "</QR6><QR7>" + GetQRCode(7, successHeader.t_qrcode) + "</QR7><QR8>" + GetQRCode(8, successHeader.t_qrcode) + "</QR8><QR9>" +
                             GetQRCode(9, successHeader.t_qrcode) + "</QR9><QR10>" + GetQRCode(10, successHeader.t_qrcode) + "</QR10></EinvoiceAPI>";
                    }
                    destinationIRN += "</DataArea></UpdateIRNRequest></ein:UpdateIRN></soapenv:Body></soapenv:Envelope>";
                    using (var writer = new StreamWriter(httpWebRequestIRN.GetRequestStream()))
                    {
                        writer.Write(destinationIRN);
                        writer.Flush();
                        writer.Close();
                    }
                    // GetResponse throws on an error status, and then no response row is written;
                    // a blank reply body is not logged either.
                    var httpResponseIRN = httpWebRequestIRN.GetResponse();
                    var responseIRN = new StreamReader(httpResponseIRN.GetResponseStream()).ReadToEnd();
                    httpResponseIRN.Close();
                    if (!string.IsNullOrWhiteSpace(responseIRN))
                    {
                        context.MingleApiResponses.Add(new MingleApiResponse
                        {
                            Request = destinationIRN,
                            Response = responseIRN,
                        });
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Sends one UpdateStatus SOAP call that marks every staged header in invoceNos whose
        /// t_eror is true with RecordStatus E and a remark taken from its newest logged error.
        /// Headers without a logged error are left out of the envelope, but the call is still made
        /// for the rest, even when none remain.
        /// </summary>
        public static void UpdateFailedMingleIRNData(string authToken, List<string> invoceNos)
        {
            using (var context = new EInvoiceEntities())
            {
                var failedHeaders = context.tcisli951110.Where(x => invoceNos.Contains(x.t_dcno) && x.t_eror == true).ToList();
                if (failedHeaders.Any())
                {
                    System.Net.ServicePointManager.Expect100Continue = false;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
                    System.Net.ServicePointManager.DnsRefreshTimeout = 0;
                    System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
                    var httpWebRequestErr = (HttpWebRequest)WebRequest.Create(Host("MingleIonApiHost", "https://mingle-ionapi.eu1.inforcloudsuite.com") + "/TENANT_ID/LN/c4ws/services/EinvoiceAPI");
                    httpWebRequestErr.Method = "POST";
                    httpWebRequestErr.KeepAlive = true;
                    httpWebRequestErr.AllowAutoRedirect = false;
                    httpWebRequestErr.Accept = "*/*";
                    httpWebRequestErr.ContentType = "text/xml";
                    httpWebRequestErr.Headers.Add("Authorization", "Bearer " + authToken);
                    string destinationErr = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ein=\"http://www.infor.com/businessinterface/EinvoiceAPI\"><soapenv:Header><ein:Activation><company>0100</company></ein:Activation></soapenv:Header><soapenv:Body><ein:UpdateStatus><UpdateStatusRequest><DataArea>";
                    foreach (var failedHeader in failedHeaders)
                    {
                        // ErrorDetails rows are matched by invoice number alone, so for each
                        // header the latest entry by ErrorDate is used, whichever module wrote it.
                        var errorDetail = context.ErrorDetails.OrderByDescending(x => x.ErrorDate).FirstOrDefault(x => x.Invoice_Num == failedHeader.t_dcno);
                        if (errorDetail != null)
                        {
                            // The stored ErrorDetails text is the raw reply saved by GenerateIRN
                            // or GenerateEWayBill, parsed back with Newtonsoft. A reply without
                            // ErrorDetails gets the fixed remark "Error in Invoice"; otherwise all
                            // messages are joined with ", ".
                            var invoiceRes = JsonConvert.DeserializeObject<InvoiceResponsePayLoad>(errorDetail.ErrorDetails);
                            var errorString = invoiceRes.ErrorDetails != null ? string.Join(", ", invoiceRes.ErrorDetails.Select(x => x.ErrorMessage)) : "Error in Invoice";
                            // The remark is cut to 100 characters and then XML-escaped, so
                            // escaping can lengthen it: a 100-character message containing one &
                            // becomes 104 characters.
                            destinationErr += "<EinvoiceAPI><InvoiceNo>" + failedHeader.t_dcno + "</InvoiceNo><RecordStatus>E</RecordStatus><Remarks>" + System.Security.SecurityElement.Escape(errorString.Substring(0, Math.Min(100, errorString.Length))) + "</Remarks></EinvoiceAPI>";
                        }

                    }
                    destinationErr += "</DataArea></UpdateStatusRequest></ein:UpdateStatus></soapenv:Body></soapenv:Envelope>";
                    using (var writer = new StreamWriter(httpWebRequestErr.GetRequestStream()))
                    {
                        writer.Write(destinationErr);
                        writer.Flush();
                        writer.Close();
                    }
                    var httpResponseErr = httpWebRequestErr.GetResponse();
                    var responseErr = new StreamReader(httpResponseErr.GetResponseStream()).ReadToEnd();
                    httpResponseErr.Close();
                    // Only a non-blank reply is logged, here with a date stamp next to the request
                    // that produced it.
                    if (!string.IsNullOrWhiteSpace(responseErr))
                    {
                        context.MingleApiResponses.Add(new MingleApiResponse
                        {
                            Request = destinationErr,
                            Response = responseErr,
                            Date = DateTime.Now,
                        });
                        context.SaveChanges();
                    }
                }
            }
        }
        /// <summary>
        /// Returns piece number count (1 to 10) of qrData, where each piece is 256 characters
        /// except possibly the last. It returns null when the data does not reach that piece or
        /// when count is outside 1 to 10. For 600 characters, piece 1 is 0–255, piece 2 is 256–511,
        /// piece 3 is the remaining 88 characters from 512, and piece 4 is null. Piece 1 of an
        /// empty string is an empty string, and characters past 2560 fall in no piece.
        /// </summary>
        private static string GetQRCode(int count, string qrData)
        {
            if (count == 1)
                return qrData.Substring(0, qrData.Length >= 256 ? 256 : qrData.Length);
            else if (count == 2)
                return qrData.Length > 256 ? qrData.Substring(256, qrData.Length >= 512 ? 256 : (qrData.Length - 256)) : null;
            else if (count == 3)
                return qrData.Length > 512 ? qrData.Substring(512, qrData.Length >= 768 ? 256 : (qrData.Length - 512)) : null;
            else if (count == 4)
                return qrData.Length > 768 ? qrData.Substring(768, qrData.Length >= 1024 ? 256 : (qrData.Length - 768)) : null;
            else if (count == 5)
                return qrData.Length > 1024 ? qrData.Substring(1024, qrData.Length >= 1280 ? 256 : (qrData.Length - 1024)) : null;
            else if (count == 6)
                return qrData.Length > 1280 ? qrData.Substring(1280, qrData.Length >= 1536 ? 256 : (qrData.Length - 1280)) : null;
            else if (count == 7)
                return qrData.Length > 1536 ? qrData.Substring(1536, qrData.Length >= 1792 ? 256 : (qrData.Length - 1536)) : null;
            else if (count == 8)
                return qrData.Length > 1792 ? qrData.Substring(1792, qrData.Length >= 2048 ? 256 : (qrData.Length - 1792)) : null;
            else if (count == 9)
                return qrData.Length > 2048 ? qrData.Substring(2048, qrData.Length >= 2304 ? 256 : (qrData.Length - 2048)) : null;
            else if (count == 10)
                return qrData.Length > 2304 ? qrData.Substring(2304, qrData.Length >= 2560 ? 256 : (qrData.Length - 2304)) : null;
            else
                return null;
        }

        /// <summary>
        /// AES-ECB encrypts the bytes that text encodes in Base64, using the key sek, also given in
        /// Base64, and returns the ciphertext as Base64. Setting Key resets KeySize to the key's
        /// actual length, so sek has to decode to 16, 24 or 32 bytes. PKCS7 padding adds 1 to 16
        /// bytes: 20 plaintext bytes become 32 cipher bytes and 44 Base64 characters. Exceptions,
        /// such as one for a null or malformed sek, are passed on to the caller.
        /// </summary>
        public static string EncryptBySymmetricKey(string text, string sek)
        {
            try
            {
                byte[] inBytes = Convert.FromBase64String(text);
                byte[] secretkeyByte = Convert.FromBase64String(sek);

                AesManaged aes = new AesManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Key = secretkeyByte;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = aes.CreateEncryptor();
                Byte[] resultArray = cTransform.TransformFinalBlock(inBytes, 0, inBytes.Length);
                aes.Clear();

                var result = Convert.ToBase64String(resultArray, 0, resultArray.Length);
                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Aes.Create produces a random key on the first read of Key, 256 bits (32 bytes) by
        /// default. Only the key is returned; the instance is not kept.
        /// </summary>
        public static byte[] GenerateSecureKey()
        {
            Aes generator = Aes.Create();
            return generator.Key;
        }

        /// <summary>
        /// RSA-encrypts the UTF-8 bytes of data with a public key given as Base64 DER, parsed by
        /// BouncyCastle, and returns the ciphertext as Base64. ToByteArrayUnsigned drops the sign
        /// byte a signed big integer may carry, because RSAParameters expects plain big-endian
        /// magnitudes. Encrypt with false selects PKCS#1 v1.5 padding, so data may be at most the
        /// key length minus 11 bytes. The cast throws for a key that is not RSA.
        /// </summary>
        public static string EncryptData(string data, string key)
        {
            byte[] keyBytes = Convert.FromBase64String(key);
            var asymmetricKeyParameter = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(keyBytes);
            var rsaKeyParameters = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)asymmetricKeyParameter;
            RSAParameters rsaParameters = new RSAParameters();
            rsaParameters.Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned();
            rsaParameters.Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParameters);
            byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] cipherbytes = rsa.Encrypt(dataToEncrypt, false);
            var cipherText = Convert.ToBase64String(cipherbytes);
            return cipherText;
        }

        /// <summary>
        /// Performs the same RSA encryption as EncryptData, but on raw bytes rather than a string,
        /// and clears the provider afterwards.
        /// </summary>
        public static string Encrypt(byte[] data, string key)
        {
            byte[] keyBytes = Convert.FromBase64String(key);
            var asymmetricKeyParameter = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(keyBytes);
            var rsaKeyParameters = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)asymmetricKeyParameter;
            RSAParameters rsaParameters = new RSAParameters();
            rsaParameters.Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned();
            rsaParameters.Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParameters);
            byte[] dataToEncrypt = data;
            byte[] cipherbytes = rsa.Encrypt(dataToEncrypt, false);
            rsa.Clear();
            var cipherText = Convert.ToBase64String(cipherbytes);
            return cipherText;
        }

        /// <summary>
        /// Performs the same steps as EncryptData: UTF-8 bytes of data, RSA with PKCS#1 v1.5 under
        /// the Base64 DER public key, and a Base64 result.
        /// </summary>
        public static string EncryptAsymmetric(string data, string key)
        {
            byte[] keyBytes = Convert.FromBase64String(key);
            var asymmetricKeyParameter = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(keyBytes);
            var rsaKeyParameters = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)asymmetricKeyParameter;
            RSAParameters rsaParameters = new RSAParameters();
            rsaParameters.Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned();
            rsaParameters.Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParameters);
            byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] cipherbytes = rsa.Encrypt(dataToEncrypt, false);
            var cipherText = Convert.ToBase64String(cipherbytes);
            return cipherText;
        }

        /// <summary>
        /// Reverses EncryptBySymmetricKey with the key given as raw bytes. The plaintext comes back
        /// Base64-encoded rather than as text, so callers decode it once more. A wrong key or
        /// damaged input usually fails the PKCS7 padding check and raises a CryptographicException,
        /// which is passed on.
        /// </summary>
        public static string DecryptBySymmetricKey(string encryptedText, byte[] key)
        {
            try
            {
                byte[] inBytes = Convert.FromBase64String(encryptedText);
                byte[] secretkeyByte = key;

                AesManaged aes = new AesManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Key = secretkeyByte;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = aes.CreateDecryptor();
                Byte[] resultArray = cTransform.TransformFinalBlock(inBytes, 0, inBytes.Length);
                aes.Clear();

                var result = Convert.ToBase64String(resultArray, 0, resultArray.Length);
                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Scheme, host and port of an outside server, from the appSettings key; the code keeps the
        /// paths.
        /// </summary>
        public static string Host(string key, string defaultHost) => System.Configuration.ConfigurationManager.AppSettings[key] ?? defaultHost;

        /// <summary>
        /// Trims surrounding whitespace. null and "" give null, while a string of only spaces gives
        /// "", because the emptiness check comes before the trim.
        /// </summary>
        public static string TrimValue(string text)
        {
            return !string.IsNullOrEmpty(text) ? text.Trim() : null;
        }

        #region--Send Mail--
        /// <summary>
        /// Sends one mail through the SMTP server named in appSettings; CC, BCC and Attachments are
        /// comma-separated, and each attachment entry is a file path. It returns false only when
        /// setting up the client or the message throws, for instance when the EmailSMTPPort key is
        /// absent or an attachment file is not found. A failure inside smtp.Send is caught and the
        /// result stays true.
        /// </summary>
        public static bool SendMail(string EmailTo, string CC, string BCC, string Subject, string Body, string DisplayName, string Attachments = null, bool IsBodyHtml = false)
        {
            bool sent = true;
            try
            {
                using (SmtpClient smtp = new SmtpClient())
                {
                    string SMTPUserID = System.Configuration.ConfigurationManager.AppSettings["EmailUserName"].ToString();
                    string SMTPPassword = System.Configuration.ConfigurationManager.AppSettings["EmailPassword"].ToString();
                    string SMTPServer = System.Configuration.ConfigurationManager.AppSettings["EmailSMTPHost"].ToString();
                    int SMTPPort = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["EmailSMTPPort"].ToString());
                    string MailFrom = System.Configuration.ConfigurationManager.AppSettings["EmailMailFrom"].ToString();
                    // Convert.ToBoolean turns a missing key (null) into false, so SSL is off
                    // unless EnableSsl holds a true value.
                    smtp.EnableSsl = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["EnableSsl"]);
                    smtp.Host = SMTPServer;
                    smtp.Port = SMTPPort;
                    //network credential
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new System.Net.NetworkCredential(SMTPUserID, SMTPPassword);
                    using (MailMessage mail = new MailMessage())
                    {
                        // From carries the display name when one is given, and Sender is set to
                        // the bare address.
                        mail.From = string.IsNullOrEmpty(DisplayName) ? new MailAddress(MailFrom) : new MailAddress(MailFrom, DisplayName);
                        mail.Sender = new MailAddress(MailFrom);
                        mail.Subject = Subject;
                        mail.IsBodyHtml = IsBodyHtml;
                        mail.Body = Body;
                        mail.To.Add(EmailTo);
                        if (!string.IsNullOrEmpty(CC))
                        {
                            foreach (string _CC in CC.Split(','))
                                mail.CC.Add(_CC);
                        }
                        if (!string.IsNullOrEmpty(BCC))
                        {
                            foreach (string _BCC in BCC.Split(','))
                                mail.Bcc.Add(_BCC);
                        }
                        if (!string.IsNullOrEmpty(Attachments))
                        {
                            foreach (string _Attachments in Attachments.Split(','))
                                mail.Attachments.Add(new Attachment(_Attachments));
                        }
                        try
                        {
                            smtp.Send(mail);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sent = false;
            }
            return sent;
        }
        #endregion
        /// <summary>
        /// Day-first pattern for callers that format or parse dates; ParseDate in this class does
        /// not use it and parses with the current culture instead.
        /// </summary>
        public static string DateTimeFormat = "dd/MM/yyyy";

        #region Mingle
        /// <summary>
        /// Maps one EinvoiceAPI element to a header row by reading its child elements. A missing
        /// child gives "", 0 or a null date, so a row is returned in every case. Buyer and ship-to
        /// legal names fall back to the trade names when blank.
        /// </summary>
        public static Cisli951 MapHeader(XElement node)
        {
            // The tax totals are paired as written: tgst is filled from TotalCGST, cgst from
            // TotalSGST, and tgsv from TotalIGST. Code that reads these columns has to follow the
            // same pairing.
            var row = new Cisli951
            {
                hdri = GetInt(node, "HeaderID"),
                rsta = GetString(node, "RecordStatus"),
                vrsn = GetString(node, "Version"),
                irnn = GetString(node, "IRN"),

                tsch = GetString(node, "TaxScheme"),
                spco = GetString(node, "SupplyTypeCode"),
                rchg = GetString(node, "IsReversedCharged"),
                dcty = GetString(node, "DocumentType"),
                dcno = GetString(node, "InvoiceNo"),
                dcdt = ParseDate(GetString(node, "DocumentDate")),

                sgst = GetString(node, "SupplierGSTIN"),
                bgst = GetString(node, "BuyerGSTIN"),
                byna = !string.IsNullOrWhiteSpace(GetString(node, "BuyerLegalName")) ? GetString(node, "BuyerLegalName") : GetString(node, "BuyerTradeName"),
                bytn = GetString(node, "BuyerTradeName"),
                byps = GetString(node, "BuyerPos"),
                byad1 = GetString(node, "BuyerAddress1"),
                byad2 = GetString(node, "BuyerAddress2"),
                bylc = GetString(node, "BuyerLocation"),
                bypn = GetString(node, "BuyerPIN"),
                bysc = GetString(node, "BuyerState"),
                byph = GetString(node, "BuyerPhone"),
                byem = GetString(node, "BuyerEmail"),

                dina = GetString(node, "DispatchCompanyName"),
                diad1 = GetString(node, "DispatchAddress1"),
                diad2 = GetString(node, "DispatchAddress2"),
                dilo = GetString(node, "DispatchLocation"),
                dpin = GetString(node, "DispatchPIN"),
                dstc = GetString(node, "DispatchState"),

                gstn = GetString(node, "ShippingToGstin"),
                stln = !string.IsNullOrWhiteSpace(GetString(node, "ShippingToLegalName")) ? GetString(node, "ShippingToLegalName") : GetString(node, "ShippingToTradeName"),
                sttn = GetString(node, "ShippingToTradeName"),
                shad1 = GetString(node, "ShippingAddress1"),
                shad2 = GetString(node, "ShippingAddress2"),
                sloc = GetString(node, "ShippingToLocation"),
                shpn = GetString(node, "ShippingPIN"),
                shsc = GetString(node, "ShippingState"),

                tavl = GetDecimal(node, "TotalAccValue"),
                tgst = GetDecimal(node, "TotalCGST"),
                cgst = GetDecimal(node, "TotalSGST"),
                tgsv = GetDecimal(node, "TotalIGST"),
                cess = GetDecimal(node, "TotalCess"),
                tces = GetDecimal(node, "TotalStateCessAmount"),

                dsdo = GetDecimal(node, "DiscountOnDocument"),
                ocdo = GetDecimal(node, "TotalOtherCharges"),
                roam = GetDecimal(node, "RoundOffAmount"),

                tinv = GetDecimal(node, "TotalInvoiceValueHC"),
                tnvf = GetDecimal(node, "TotalInvoiceValueFC"),

                // Payment
                pnam = GetString(node, "PayeeName"),
                pytr = GetString(node, "PaymentTerm"),

                // Transport
                trid = GetString(node, "TransporterID"),
                trsm = GetString(node, "TransporterName"),
                trmd = GetString(node, "TransporterMode"),
                dist = GetString(node, "Distance"),
                trdc = GetString(node, "TransporterDocumentNo"),
                trdt = ParseDate(GetString(node, "TransporterDocumentDate")),
                vhno = GetString(node, "Vehicle"),
                vhty = GetString(node, "VehicleType"),

                // Reference / EWAY
                ipsd = ParseDate(GetString(node, "InvoicePeriodStart")),
                iped = ParseDate(GetString(node, "InvoicePeriodEnd")),
                ewno = GetString(node, "EwayNo"),
                ewdt = ParseDate(GetString(node, "EwayDate")),
                ewvl = ParseDate(GetString(node, "EwayValidTill")),
                eror = GetString(node, "Error")
            };
            return row;
        }

        /// <summary>
        /// Builds one line row for each direct child named EinvoiceLinesAPI in the invoice
        /// element's own namespace. The invoice's HeaderID, RecordStatus, InvoiceNo and
        /// DocumentDate are copied onto every line. An invoice without such children gives an empty
        /// list. fqty and uqcc are set to 0 and "", and rcda to the local time of mapping.
        /// </summary>
        public static List<Cisli952> MapLines(XElement invoiceNode)
        {
            XNamespace ns = invoiceNode.Name.Namespace;
            var result = new List<Cisli952>();
            var hdri = GetInt(invoiceNode, "HeaderID");
            var rsta = GetString(invoiceNode, "RecordStatus");
            var dcno = GetString(invoiceNode, "InvoiceNo");
            var dcdt = ParseDate(GetString(invoiceNode, "DocumentDate"));
            var lineNodes = invoiceNode.Elements(ns + "EinvoiceLinesAPI");

            foreach (var line in lineNodes)
            {
                var row = new Cisli952
                {
                    hrid = hdri,
                    rsta = rsta,
                    docn = dcno,
                    dodt = dcdt,

                    item = GetInt(line, "SLNo"),
                    itcd = GetString(line, "ItemCode"),
                    itdc = GetString(line, "ItemDesc"),
                    iser = GetString(line, "IsServices"),
                    hncd = GetString(line, "HSNCode"),

                    qnty = GetDecimal(line, "Quantity"),
                    fqty = 0,
                    uqcc = "",
                    untp = GetDecimal(line, "Price"),
                    ttam = GetDecimal(line, "LineTotalAmount"),
                    itmd = GetDecimal(line, "Discount"),
                    ptvl = GetDecimal(line, "PreTaxValue"),
                    aamt = GetDecimal(line, "AssValue"),

                    igst = GetDecimal(line, "IGSTAmount"),
                    cgst = GetDecimal(line, "CGSTAmount"),
                    sgst = GetDecimal(line, "SGSTAmount"),
                    gstr = GetDecimal(line, "GSTRate"),

                    cesmt = GetDecimal(line, "CessNonAdvlAmount"),
                    sces = GetDecimal(line, "StateCessRate"),
                    ssat = GetDecimal(line, "StateCessAmount"),
                    ssna = GetDecimal(line, "StateCessNonAdvlAmount"),

                    ochg = GetDecimal(line, "OtherCharges"),
                    tval = GetDecimal(line, "TotalItemValue"),
                    rcda = DateTime.Now
                };

                result.Add(row);
            }
            return result;

        }

        /// <summary>
        /// Inserts one header row on its own connection and returns row.dcno, which GetMingleData
        /// collects. The SQL sets t_comp to 100 and t_frcr to 'USD'. Null strings are stored as "",
        /// except irnn, which becomes NULL when blank; missing dates become NULL.
        /// </summary>
        public static string InsertHeader(Cisli951 row, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                string query = @"
                INSERT INTO tcisli951110
                (t_hdri, t_rsta, t_vrsn, t_irnn, t_tsch, t_spco, t_rchg, t_dcty, t_dcno, t_dcdt,
                t_sgst, t_bgst, t_byna, t_bytn, t_bylc, t_bypn, t_bysc, t_byph, t_byem,
                t_tavl, t_tgst, t_cgst, t_tgsv, t_cess, t_tces,
                t_dsdo, t_ocdo, t_roam, t_tinv, t_tnvf, t_pnam, t_pytr,
                t_ipsd, t_iped, t_ewno, t_eror,t_comp,t_byps,t_byad1,t_byad2,
                t_dina,t_diad1,t_diad2,t_dilo,t_dpin,t_dstc,
                t_gstn,t_stln,t_sttn,t_shad1,t_shad2,t_sloc,t_shpn,t_shsc,t_frcr,
                t_trid,t_trsm,t_trmd,t_dist,t_trdc,t_trdt,t_vhno,t_vhty)
                VALUES
                (@hdri,@rsta,@vrsn,@irnn,@tsch,@spco,@rchg,@dcty,@dcno,@dcdt,
                 @sgst,@bgst,@byna,@bytn,@bylc,@bypn,@bysc,@byph,@byem,
                 @tavl,@tgst,@cgst,@tgsv,@cess,@tces,
                 @dsdo,@ocdo,@roam,@tinv,@tnvf,@pnam,@pytr,
                 @ipsd,@iped,@ewno,@eror,100,@byps,@byad1,@byad2,
                 @dina,@diad1,@diad2,@dilo,@dpin,@dstc,
                 @gstn,@stln,@sttn,@shad1,@shad2,@sloc,@shpn,@shsc,'USD',
                 @trid,@trsm,@trmd,@dist,@trdc,@trdt,@vhno,@vhty)";

                using (var cmd = new SqlCommand(query, conn))
                {
                    // Each typed Add goes through the extension in this class, which maps the
                    // SqlDbType to a DbType for Npgsql; the value is assigned right after.
                    cmd.Parameters.Add("@hdri", SqlDbType.Int).Value = row.hdri;
                    cmd.Parameters.Add("@rsta", SqlDbType.VarChar).Value = row.rsta ?? "";
                    cmd.Parameters.Add("@vrsn", SqlDbType.VarChar).Value = row.vrsn ?? "";
                    cmd.Parameters.Add("@irnn", SqlDbType.VarChar).Value = !string.IsNullOrWhiteSpace(row.irnn) ? row.irnn : (object)DBNull.Value;
                    cmd.Parameters.Add("@tsch", SqlDbType.VarChar).Value = row.tsch ?? "";
                    cmd.Parameters.Add("@spco", SqlDbType.VarChar).Value = row.spco ?? "";
                    cmd.Parameters.Add("@rchg", SqlDbType.VarChar).Value = row.rchg ?? "";
                    cmd.Parameters.Add("@dcty", SqlDbType.VarChar).Value = row.dcty ?? "";
                    cmd.Parameters.Add("@dcno", SqlDbType.VarChar).Value = row.dcno ?? "";
                    cmd.Parameters.Add("@dcdt", SqlDbType.DateTime).Value = row.dcdt.HasValue ? (object)row.dcdt : DBNull.Value;

                    cmd.Parameters.Add("@sgst", SqlDbType.VarChar).Value = row.sgst ?? "";
                    cmd.Parameters.Add("@bgst", SqlDbType.VarChar).Value = row.bgst ?? "";
                    cmd.Parameters.Add("@byna", SqlDbType.VarChar).Value = row.byna ?? "";
                    cmd.Parameters.Add("@bytn", SqlDbType.VarChar).Value = row.bytn ?? "";
                    cmd.Parameters.Add("@byps", SqlDbType.VarChar).Value = row.byps ?? "";
                    cmd.Parameters.Add("@byad1", SqlDbType.VarChar).Value = row.byad1 ?? "";
                    cmd.Parameters.Add("@byad2", SqlDbType.VarChar).Value = row.byad2 ?? "";
                    cmd.Parameters.Add("@bylc", SqlDbType.VarChar).Value = row.bylc ?? "";
                    cmd.Parameters.Add("@bypn", SqlDbType.VarChar).Value = row.bypn ?? "";
                    cmd.Parameters.Add("@bysc", SqlDbType.VarChar).Value = row.bysc ?? "";
                    // ?? binds tighter than ?:, so this reads byph == "0" ? "" : (byph ?? ""): "0"
                    // and null both become "", and any other value is kept.
                    cmd.Parameters.Add("@byph", SqlDbType.VarChar).Value = row.byph == "0" ? "" : row.byph ?? "";
                    cmd.Parameters.Add("@byem", SqlDbType.VarChar).Value = row.byem ?? "";

                    cmd.Parameters.Add("@dina", SqlDbType.VarChar).Value = row.dina ?? "";
                    cmd.Parameters.Add("@diad1", SqlDbType.VarChar).Value = row.diad1 ?? "";
                    cmd.Parameters.Add("@diad2", SqlDbType.VarChar).Value = row.diad2 ?? "";
                    cmd.Parameters.Add("@dilo", SqlDbType.VarChar).Value = row.dilo ?? "";
                    cmd.Parameters.Add("@dpin", SqlDbType.VarChar).Value = row.dpin ?? "";
                    cmd.Parameters.Add("@dstc", SqlDbType.VarChar).Value = row.dstc ?? "";

                    cmd.Parameters.Add("@gstn", SqlDbType.VarChar).Value = row.gstn ?? "";
                    cmd.Parameters.Add("@stln", SqlDbType.VarChar).Value = row.stln ?? "";
                    cmd.Parameters.Add("@sttn", SqlDbType.VarChar).Value = row.sttn ?? "";
                    cmd.Parameters.Add("@shad1", SqlDbType.VarChar).Value = row.shad1 ?? "";
                    cmd.Parameters.Add("@shad2", SqlDbType.VarChar).Value = row.shad2 ?? "";
                    cmd.Parameters.Add("@sloc", SqlDbType.VarChar).Value = row.sloc ?? "";
                    cmd.Parameters.Add("@shpn", SqlDbType.VarChar).Value = row.shpn ?? "";
                    cmd.Parameters.Add("@shsc", SqlDbType.VarChar).Value = row.shsc ?? "";

                    cmd.Parameters.Add("@tavl", SqlDbType.Decimal).Value = row.tavl;
                    cmd.Parameters.Add("@tgst", SqlDbType.Decimal).Value = row.tgst;
                    cmd.Parameters.Add("@cgst", SqlDbType.Decimal).Value = row.cgst;
                    cmd.Parameters.Add("@tgsv", SqlDbType.Decimal).Value = row.tgsv;
                    cmd.Parameters.Add("@cess", SqlDbType.Decimal).Value = row.cess;
                    cmd.Parameters.Add("@tces", SqlDbType.Decimal).Value = row.tces;

                    cmd.Parameters.Add("@dsdo", SqlDbType.Decimal).Value = row.dsdo;
                    cmd.Parameters.Add("@ocdo", SqlDbType.Decimal).Value = row.ocdo;
                    cmd.Parameters.Add("@roam", SqlDbType.Decimal).Value = row.roam;
                    cmd.Parameters.Add("@tinv", SqlDbType.Decimal).Value = row.tinv;
                    cmd.Parameters.Add("@tnvf", SqlDbType.Decimal).Value = row.tnvf;

                    cmd.Parameters.Add("@pnam", SqlDbType.VarChar).Value = row.pnam ?? "";
                    cmd.Parameters.Add("@pytr", SqlDbType.VarChar).Value = row.pytr ?? "";

                    cmd.Parameters.Add("@trid", SqlDbType.VarChar).Value = row.trid ?? "";
                    cmd.Parameters.Add("@trsm", SqlDbType.VarChar).Value = row.trsm ?? "";
                    cmd.Parameters.Add("@trmd", SqlDbType.VarChar).Value = row.trmd ?? "";
                    cmd.Parameters.Add("@dist", SqlDbType.VarChar).Value = row.dist ?? "";
                    cmd.Parameters.Add("@trdc", SqlDbType.VarChar).Value = row.trdc ?? "";
                    cmd.Parameters.Add("@trdt", SqlDbType.DateTime).Value = row.trdt.HasValue ? (object)row.trdt : DBNull.Value;
                    cmd.Parameters.Add("@vhno", SqlDbType.VarChar).Value = row.vhno ?? "";
                    cmd.Parameters.Add("@vhty", SqlDbType.VarChar).Value = row.vhty ?? "";

                    cmd.Parameters.Add("@ipsd", SqlDbType.DateTime).Value = row.ipsd.HasValue ? (object)row.ipsd : DBNull.Value;
                    cmd.Parameters.Add("@iped", SqlDbType.DateTime).Value = row.iped.HasValue ? (object)row.iped : DBNull.Value;
                    cmd.Parameters.Add("@ewno", SqlDbType.VarChar).Value = row.ewno ?? "";
                    cmd.Parameters.Add("@eror", SqlDbType.VarChar).Value = row.eror ?? "";

                    cmd.ExecuteNonQuery();
                    return row.dcno;
                }
            }
        }
        /// <summary>
        /// Passes the given SQL's typed parameters on to Npgsql, each SqlDbType as its DbType.
        /// </summary>
        public static NpgsqlParameter Add(this NpgsqlParameterCollection parameters, string parameterName, SqlDbType sqlDbType) =>
            parameters.Add(new NpgsqlParameter(parameterName, new SqlParameter { SqlDbType = sqlDbType }.DbType));

        public static void InsertLine(Cisli952 row, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                string query = @"
                INSERT INTO tcisli952110
                (t_hrid,t_dlid, t_rsta, t_docn, t_dodt, t_item, t_itcd, t_itdc, t_iser, t_hncd,
                t_qnty, t_untp, t_ttam, t_itmd, t_ptvl, t_aamt,
                t_igst, t_cgst, t_sgst, t_gstr,
                t_cesmt, t_sces, t_ssat, t_ssna,
                t_ochg, t_tval, t_rcda,t_comp)
                VALUES
                (@hrid,@hrid,@rsta,@docn,@dodt,@item,@itcd,@itdc,@iser,@hncd,
                 @qnty,@untp,@ttam,@itmd,@ptvl,@aamt,
                 @igst,@cgst,@sgst,@gstr,
                 @cesmt,@sces,@ssat,@ssna,
                 @ochg,@tval,@rcda,100)";


                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@hrid", row.hrid);
                    cmd.Parameters.AddWithValue("@rsta", row.rsta);
                    cmd.Parameters.AddWithValue("@docn", row.docn);
                    cmd.Parameters.AddWithValue("@dodt", row.dodt.HasValue ? (object)row.dodt : DBNull.Value);
                    cmd.Parameters.AddWithValue("@item", row.item);
                    cmd.Parameters.AddWithValue("@itcd", row.itcd ?? "");
                    cmd.Parameters.AddWithValue("@itdc", row.itdc ?? "");
                    cmd.Parameters.AddWithValue("@iser", row.iser ?? "");
                    cmd.Parameters.AddWithValue("@hncd", row.hncd ?? "");
                    cmd.Parameters.AddWithValue("@qnty", row.qnty);
                    cmd.Parameters.AddWithValue("@untp", row.untp);
                    cmd.Parameters.AddWithValue("@ttam", row.ttam);
                    cmd.Parameters.AddWithValue("@itmd", row.itmd);
                    cmd.Parameters.AddWithValue("@ptvl", row.ptvl);
                    cmd.Parameters.AddWithValue("@aamt", row.aamt);
                    cmd.Parameters.AddWithValue("@igst", row.igst);
                    cmd.Parameters.AddWithValue("@cgst", row.cgst);
                    cmd.Parameters.AddWithValue("@sgst", row.sgst);
                    cmd.Parameters.AddWithValue("@gstr", row.gstr);
                    cmd.Parameters.AddWithValue("@cesmt", row.cesmt);
                    cmd.Parameters.AddWithValue("@sces", row.sces);
                    cmd.Parameters.AddWithValue("@ssat", row.ssat);
                    cmd.Parameters.AddWithValue("@ssna", row.ssna);
                    cmd.Parameters.AddWithValue("@ochg", row.ochg);
                    cmd.Parameters.AddWithValue("@tval", row.tval);
                    cmd.Parameters.AddWithValue("@rcda", row.rcda);

                    cmd.ExecuteNonQuery();
                }
            }

        }


        /// <summary>
        /// A missing child element yields "" rather than null; the child is looked up in the
        /// parent's namespace.
        /// </summary>
        private static string GetString(XElement parent, string name) => parent.Element(parent.Name.Namespace + name)?.Value ?? "";
        /// <summary>
        /// A value that is missing or not a whole number, such as "12.5" or "", gives 0.
        /// </summary>
        private static int GetInt(XElement parent, string name) { int.TryParse(GetString(parent, name), out int val); return val; }
        /// <summary>
        /// Parsed with the invariant culture and NumberStyles.Any, so "1,234.50" reads as 1234.50,
        /// and a missing or unparsable value gives 0.
        /// </summary>
        private static decimal GetDecimal(XElement parent, string name) { decimal.TryParse(GetString(parent, name), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal val); return val; }
        /// <summary>
        /// Removes backslashes, then converts with the current culture's rules; blank or unparsable
        /// text gives null. value must not be null, since Replace runs outside the try; every
        /// GetString result meets this.
        /// </summary>
        private static DateTime? ParseDate(string value)
        {
            value = value.Replace("\\", string.Empty);
            try
            {
                return (!string.IsNullOrWhiteSpace(value)) ? Convert.ToDateTime(value) : (DateTime?)null;
            }
            catch { return null; }
        }
        #endregion
    }
}
