/*
 * Manages the user's license. It signs the user in with email and password or through Microsoft,
 * GitHub, Google or Facebook, parses the server's XML reply into a License, checks an RSA
 * signature over the license fields, saves the result as JSON under the application data folder,
 * and answers questions about which exports are allowed. Login, registration and refresh requests
 * all finish in OnEndLicenseRequest, which calls ProcessLicense and SaveLicense and sends messages
 * when the license changed. Initialize restores a saved license and starts a refresh. State is
 * shared through the _license field and the static core License property, which several methods
 * overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Velvotro.Core.License
{
    public sealed class LicenseService : ILicenseService
    {
        private const string LicenseFileName = "license.json";

        /// <summary>
        /// Exclusive upper bound of the second free range in IsFreeSize, so PNG sizes 9 through 127
        /// are free.
        /// </summary>
        private const int MinPngPaidSize = 128;

        /// <summary>
        /// Written from the thread-pool callback OnEndLicenseRequest while other threads read it;
        /// volatile makes those reads see the latest reference.
        /// </summary>
        private volatile License _license;

        /// <summary>
        /// Captured once when the service is constructed, so LicenseActive compares expiry with
        /// that moment, not with the current time.
        /// </summary>
        private readonly DateTime Now = DateTime.Now;

        /// <summary>
        /// JSON shape returned by the getToken endpoint; ReceiveMicrosoftToken reads only
        /// PurchaseToken.
        /// </summary>
        [JsonObject]
        public class MsTokenResponse
        {
            public MsTokenResponse()
            { }

            [JsonProperty("purchaseToken")]
            public string PurchaseToken { get; set; }

            [JsonProperty("collectionsToken")]
            public string CollectionsToken { get; set; }

            [JsonProperty("success")]
            public bool Success { get; set; }
        }

        private IStoreService _storeService;

        /// <summary>
        /// Resolved from SimpleIoc on first access and cached in _storeService after that.
        /// </summary>
        private IStoreService StoreService => _storeService ?? (_storeService = SimpleIoc.Default.GetInstance<IStoreService>());

        public string LicenseHash { get { return _license?.Hash; } }

        public string LicenseToken { get { return _license?.Token; } }

        /// <summary>
        /// Load failures are logged and treated the same as having no saved license. On success,
        /// listeners are told the license came from disk (saved = true) before a refresh request
        /// goes out.
        /// </summary>
        public async Task Initialize()
        {
            License savedLicense = null;
            try
            {
                // Task.Run keeps file reading and the signature check off the caller's thread;
                // ConfigureAwait(false) means the messages below may be sent from a pool thread.
                savedLicense = await Task.Run(LoadLicense).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to load license from file");
            }

            // With no saved license, no message is sent at all.
            if (savedLicense == null)
                return;

            _license = savedLicense;
            NotifyNewLicenseApplied(true);

            // Asks the server to revalidate using the stored hash; the answer arrives later in
            // OnEndLicenseRequest.
            UpdateLicenseInfo();
        }

        public async Task AuthorizeWithMicrosoft()
        {
            var msAuthService = SimpleIoc.Default.GetInstance<IMsAuthService>();
            var token = await msAuthService.GetUserMsAuthToken();

            // A null token from the auth service ends the flow with a failure message and no
            // request.
            if (token == null)
            {
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("Failed to get token"));
                return;
            }

            try
            {
                var req = (HttpWebRequest) WebRequest.Create(Icons8Core.Urls.MsAuthUrl);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.Timeout = 5000;
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                req.Headers["Authorization"] = "Bearer " + token;
                // BeginGetResponse returns at once and the reply is handled in
                // OnEndLicenseRequest, so the catch below only sees errors raised while building
                // or starting the request.
                req.BeginGetResponse(OnEndLicenseRequest, req);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send login request. Url: '" + Icons8Core.Urls.MsAuthUrl + "'");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No Internet Connection"));
            }
        }

        public void AuthorizeWithGitHub()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            // ShowWebAuthDialog returns the URL the browser reached, or null if none came back.
            var resultUrl = dialogService.ShowWebAuthDialog("GitHub", "https://github.com/login/oauth/authorize?client_id=YOUR_GITHUB_CLIENT_ID&scope=user&state=github.modal", "https://app.example/?code=");

            if (resultUrl == null)
            {
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("Failed to get token"));
                return;
            }

            var code = resultUrl.Replace("https://app.example/?code=", "").Replace("&state=github.modal", "");

            try
            {
                var req = (HttpWebRequest) WebRequest.Create("https://api.app.example/api/auth/login/github/");
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = 5000;
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                var data = Encoding.UTF8.GetBytes("{\"code\": \"" + code + "\"}");
                // GetRequestStream blocks until the connection is open, so the body is written
                // synchronously before the asynchronous wait for the response.
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                req.BeginGetResponse(OnEndLicenseRequest, req);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send login request. Url: 'https://api.app.example/api/auth/login/github/'");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No Internet Connection"));
            }
        }

        public void AuthorizeWithGoogle()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            var resultUrl = dialogService.ShowWebAuthDialog("Google", "https://accounts.google.com/o/oauth2/v2/auth?client_id=YOUR_GOOGLE_CLIENT_ID&scope=profile email&access_type=offline&state=google&redirect_uri=https://app.example&response_type=code", "https://app.example/?state=google&code=");

            if (resultUrl == null)
            {
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("Failed to get token"));
                return;
            }

            // After the prefix is removed, everything from the first '&' is cut, e.g.
            // "xyz&scope=profile" becomes "xyz".
            var code = resultUrl.Replace("https://app.example/?state=google&code=", "");
            code = code.Remove(code.IndexOf("&"));

            try
            {
                var req = (HttpWebRequest) WebRequest.Create("https://api.app.example/api/auth/login/google/");
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = 5000;
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                var data = Encoding.UTF8.GetBytes("{\"code\": \"" + code + "\"}");
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                req.BeginGetResponse(OnEndLicenseRequest, req);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send login request. Url: 'https://api.app.example/api/auth/login/google/'");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No Internet Connection"));
            }
        }

        public void AuthorizeWithFacebook()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            // Facebook uses response_type=token, so the returned URL carries an access token after
            // '#access_token=' rather than a code; it is still sent in the "code" field.
            var resultUrl = dialogService.ShowWebAuthDialog("Facebook", "https://www.facebook.com/v6.0/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&display=popup&response_type=token&redirect_uri=https://app.example", "https://app.example/?#access_token=");

            if (resultUrl == null)
            {
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("Failed to get token"));
                return;
            }

            // Same trim as Google: the prefix is removed, then the text is cut at the first '&',
            // leaving only the token.
            var code = resultUrl.Replace("https://app.example/?#access_token=", "");
            code = code.Remove(code.IndexOf("&"));

            try
            {
                var req = (HttpWebRequest) WebRequest.Create("https://api.app.example/api/auth/login/facebook/");
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = 5000;
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                var data = Encoding.UTF8.GetBytes("{\"code\": \"" + code + "\"}");
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                req.BeginGetResponse(OnEndLicenseRequest, req);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send login request. Url: 'https://api.app.example/api/auth/login/facebook/'");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No Internet Connection"));
            }
        }

        /// <summary>
        /// Sends a GET with the stored hash as a query parameter; an empty hash means no request.
        /// The reply goes through the same OnEndLicenseRequest path as a login.
        /// </summary>
        public void UpdateLicenseInfo()
        {
            if (string.IsNullOrEmpty(_license.Hash))
                return;

            try
            {
                var req = (HttpWebRequest) WebRequest.Create(Icons8Core.Urls.ApiInfoUrl + "?hash=" + _license.Hash);
                req.Method = "GET";
                req.Headers["caller"] = "icons8winapp";
                req.BeginGetResponse(OnEndLicenseRequest, req);
                Icons8Core.Log.Debug("Sent license validation request");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send license validation request");
            }
        }

        /// <summary>
        /// Synchronous call with a 60-second timeout. On a WebException it sends a failure message
        /// through HandleWebException and returns a response with HasLicense and Success false and
        /// the exception text. Other exception types reach the caller.
        /// </summary>
        public RestoreMicrosoftLicenseResponse RestoreMicrosoftLicense(string token, string microsoftStoreID)
        {
            try
            {
                var req = (HttpWebRequest) WebRequest.Create(@"https://store-api.app.example/siteApi/payments/microsoft/restoreLicense");
                req.Method = "POST";
                req.Timeout = 60000;
                req.ContentType = "application/json";
                req.Headers["charset"] = "UTF-8";
                req.Headers["Authorization"] = "Bearer " + token;

                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(new RestoreMicrosoftLicenseRequest() { MicrosoftStoreID = microsoftStoreID }));
                }

                using (var streamReader = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    // The response body is read whole and deserialized into
                    // RestoreMicrosoftLicenseResponse.
                    return JsonConvert.DeserializeObject<RestoreMicrosoftLicenseResponse>(streamReader.ReadToEnd());
                }
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return new RestoreMicrosoftLicenseResponse() { HasLicense = false, Success = false, Error = e.Message };
            }
        }

        /// <summary>
        /// Synchronous GET that returns the purchase token from the JSON reply, or null after a
        /// WebException has been reported.
        /// </summary>
        public string ReceiveMicrosoftToken(string token)
        {
            try
            {
                var req = (HttpWebRequest) WebRequest.Create(@"https://store-api.app.example/siteApi/payments/microsoft/getToken");
                req.Method = "GET";
                req.Timeout = 60000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.Headers["charset"] = "UTF-8";
                req.Headers["Authorization"] = "Bearer " + token;

                using (var streamReader = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject<MsTokenResponse>(streamReader.ReadToEnd()).PurchaseToken;
                }
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return null;
            }
        }

        /// <summary>
        /// Synchronous POST. The response body is not read; reaching the next step only means no
        /// WebException was thrown. It then logs in with the same email and password, so the
        /// license arrives through OnEndLicenseRequest.
        /// </summary>
        public void SendRegisterRequest(string name, string email, string password)
        {
            try
            {
                var req = (HttpWebRequest) WebRequest.Create(Icons8Core.Urls.ApiRegisterUrl);
                req.Method = "POST";
                req.Timeout = 10000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                using (var stream = req.GetRequestStream())
                {
                    // EscapeDataString keeps '&' or '=' inside a value from splitting the form
                    // fields, e.g. "a&b" becomes "a%26b".
                    string postData = "email=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password);
                    var data = Encoding.UTF8.GetBytes(postData);
                    stream.Write(data, 0, data.Length);
                }
                // For error status codes GetResponse throws WebException, which skips the login
                // step and goes to HandleWebException.
                req.GetResponse();
                SendLoginRequest(email, password);
                Icons8Core.Log.Debug("Sent registration request");
            }
            catch (WebException ex)
            {
                HandleWebException(ex);
            }
        }

        /// <summary>
        /// Tries to read an XML body from the error response and send the text of root/error as the
        /// failure message. If anything in that fails (no response, body not XML, element missing),
        /// the empty catch falls through to logging and a generic no-connection message.
        /// </summary>
        private void HandleWebException(System.Net.WebException exception)
        {
            try
            {
                using (var stream = exception.Response.GetResponseStream())
                {
                    var error = XDocument.Load(stream).Root.Element("error").Value;
                    Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(error));
                    return;
                }
            }
            catch { }

            Icons8Core.Log.Error(exception, "Failed to send registration request. Url: '" + Icons8Core.Urls.ApiLoginUrl + "'");
            Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No internet connection"));
        }

        public void SendLoginRequest(string email, string password)
        {
            try
            {
                var req = (HttpWebRequest) WebRequest.Create(Icons8Core.Urls.ApiLoginUrl);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.Timeout = 5000;
                req.Headers["charset"] = "UTF-8";
                req.Headers["caller"] = "icons8winapp";
                using (var stream = req.GetRequestStream())
                {
                    string postData = "email=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password);
                    var data = Encoding.UTF8.GetBytes(postData);
                    stream.Write(data, 0, data.Length);
                }
                req.BeginGetResponse(OnEndLicenseRequest, req);
                Icons8Core.Log.Debug("Sent login request");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send login request. Url: '" + Icons8Core.Urls.ApiLoginUrl + "'");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No internet connection"));
            }
        }

        /// <summary>
        /// Callback for every asynchronous license request; it runs on a thread-pool thread.
        /// prevLicense is a snapshot used afterwards to decide whether anything changed.
        /// </summary>
        private void OnEndLicenseRequest(IAsyncResult asyncResult)
        {
            var prevLicense = _license;

            try
            {
                using (var response = ((HttpWebRequest) asyncResult.AsyncState).EndGetResponse(asyncResult))
                using (var responceStream = response.GetResponseStream())
                {
                    if (responceStream == null)
                        throw new Exception("Failed to send license request: responce is empty");
                    using (var reader = new StreamReader(responceStream, Encoding.UTF8))
                    {
                        var responceStr = reader.ReadToEnd();
                        // ProcessLicense throws for error replies, bad content or a bad signature,
                        // so SaveLicense runs only for a license that parsed and verified.
                        _license = ProcessLicense(responceStr);
                        SaveLicense(_license);
                        Icons8Core.Log.Debug("Processed license responce");
                    }
                }
            }
            catch (WebException ex)
            {
                Icons8Core.Log.Error(ex, "Failed to send license request");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(ex.Message));
            }
            catch (AggregateException ex)
            {
                _license = null;
                Icons8Core.Log.Error(ex, "Failed to send license request");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(ex.Message));
            }
            catch (Exception ex)
            {
                _license = null;
                Icons8Core.Log.Error(ex, "Failed to send license request");
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage());
            }

            // Counts as a change when going from none to some, from some to none, or when both
            // exist but their JSON differs. A refresh that returns identical content notifies
            // nobody and restores nothing.
            if (prevLicense == null && _license != null ||
                prevLicense != null && _license == null ||
                prevLicense != null && _license != null &&
                JsonConvert.SerializeObject(prevLicense) != JsonConvert.SerializeObject(_license))
            {
                NotifyNewLicenseApplied();
                // After any change, store purchases are restored on a pool thread so this callback
                // does not wait for it.
                Task.Run(() => { SimpleIoc.Default.GetInstance<IStoreService>().RestorePurchasesIfNeeded(); });
            }

            // Runs on every path, so the core property ends up matching _license whatever happened
            // above.
            Icons8Core.License = _license;
        }

        /// <summary>
        /// Expects a root holding either an error element or a result with profile,
        /// licenses/license, authToken, login and info. The nested objects are built in advance so
        /// the later assignments need no null checks, and a reply with no license element still
        /// gives a non-null LicenseInfo with default values.
        /// </summary>
        private static License ProcessLicense(string data)
        {
            var license = new License { UserInfo = new UserInfo(), LicenseInfo = new LicenseInfo { ProductInfo = new ProductInfo(), UpgradeInfo = new UpgradeInfo { NewIcons = new NewIcons { NewIconsByPlatforms = new List<NewIconsByPlatform>() } } } };

            var xmlDocument = XDocument.Parse(data);
            if (xmlDocument.Root == null)
                throw new Exception("Failed to process login responce: wrong responce content");

            // A path starting with '//' is searched from the document root, so the element it
            // starts from does not limit the search.
            var errElement = xmlDocument.Root.XPathSelectElement("//velvotro/error");
            if (errElement != null)
            {
                var errEx = new Exception("Failed to process login responce. Code: '" + GetAttrValue(errElement, "code") +
                                          "', Message: '" + errElement.Value + "'");
                // AggregateException marks an error the server reported; OnEndLicenseRequest
                // catches it separately and sends its message (the server text) to listeners.
                throw new AggregateException(errElement.Value, errEx);
            }

            var userElement = xmlDocument.Root.XPathSelectElement("//velvotro/result/profile");
            var licenseElement = xmlDocument.Root.XPathSelectElement("//velvotro/result/licenses/license");
            if (userElement == null)
                throw new Exception("Failed to process login responce: wrong responce content");

            // Token comes from authToken. Hash comes from the login element, or from the hash
            // attribute of info when login is missing or empty.
            license.Token = GetNodeValue(xmlDocument.Root.XPathSelectElement("//velvotro/result"), "authToken");
            license.Hash = GetNodeValue(xmlDocument.Root.XPathSelectElement("//velvotro/result"), "login");
            if (string.IsNullOrEmpty(license.Hash))
                license.Hash = GetAttrValue(xmlDocument.Root.XPathSelectElement("//velvotro/result/info"), "hash");

            int userId;
            // A missing or non-numeric id leaves UserInfo.Id at its default.
            if (int.TryParse(GetNodeValue(userElement, "id"), out userId))
                license.UserInfo.Id = userId;
            license.UserInfo.Name = GetNodeValue(userElement, "name");
            license.UserInfo.Email = GetNodeValue(userElement, "email");

            if (licenseElement != null)
            {
                license.LicenseInfo.Name = GetAttrValue(licenseElement, "name");
                license.LicenseInfo.Email = GetNodeValue(licenseElement, "email");
                license.LicenseInfo.ProductInfo.CodeName = GetNodeValue(licenseElement, "product");
                license.LicenseInfo.ProductInfo.Name = GetAttrValue(licenseElement.XPathSelectElement("product"), "name");
                license.LicenseInfo.ProductInfo.Cost = GetAttrValue(licenseElement.XPathSelectElement("product"), "cost");
                license.LicenseInfo.ProductInfo.Currency = GetAttrValue(licenseElement.XPathSelectElement("product"), "currency");
                license.LicenseInfo.PurchasedStr = GetNodeValue(licenseElement, "purchased");
                // An empty or missing date becomes DateTime.MinValue; otherwise DateTime.Parse
                // reads it with the current culture.
                license.LicenseInfo.Purchased = string.IsNullOrEmpty(license.LicenseInfo.PurchasedStr)
                    ? DateTime.MinValue
                    : DateTime.Parse(license.LicenseInfo.PurchasedStr);
                license.LicenseInfo.ExpiresStr = GetNodeValue(licenseElement, "expiry");
                license.LicenseInfo.Expires = string.IsNullOrEmpty(license.LicenseInfo.ExpiresStr)
                    ? DateTime.MinValue
                    : DateTime.Parse(license.LicenseInfo.ExpiresStr);

                // featuresStr joins the raw nolink, vector and updates texts in that order, e.g.
                // "1", "1", "0" gives "110". This exact string is part of the signed data, so the
                // order must stay the same. A missing node adds nothing because concatenating null
                // adds an empty string.
                string featuresStr = string.Empty;
                // Because these paths start with '//', they match the first features element
                // anywhere in the document, not only inside licenseElement.
                var noLink = GetNodeValue(licenseElement, "//features/nolink");
                featuresStr += noLink;
                // Only the exact text "1" sets a flag; any other value leaves it clear.
                if (noLink == "1")
                    license.LicenseInfo.Features |= LicenseFeature.NoLink;

                var vector = GetNodeValue(licenseElement, "//features/vector");
                featuresStr += vector;
                if (vector == "1")
                    license.LicenseInfo.Features |= LicenseFeature.Vector;

                var updates = GetNodeValue(licenseElement, "//features/updates");
                featuresStr += updates;
                if (updates == "1")
                    license.LicenseInfo.Features |= LicenseFeature.Updates;

                license.LicenseInfo.FeaturesStr = featuresStr;
                license.LicenseInfo.DownloadCode = GetNodeValue(licenseElement, "download-code");
                license.LicenseInfo.Signature = GetNodeValue(licenseElement, "signature");

                int ni;
                // total sets TotalIcons only when it parses; a platform entry whose text does not
                // parse is still added, with a count of 0 from TryParse.
                if (int.TryParse(GetAttrValue(licenseElement.XPathSelectElement("//upgrade/new-icons"), "total"), out ni))
                    license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons = ni;
                var platforms = licenseElement.XPathSelectElements("//upgrade/new-icons/platform");
                foreach (var platform in platforms)
                {
                    var p = GetAttrValue(platform, "name");
                    int icons;
                    int.TryParse(platform.Value, out icons);
                    license.LicenseInfo.UpgradeInfo.NewIcons.NewIconsByPlatforms.Add(new NewIconsByPlatform { Platform = p, TotalIcons = icons });
                }
                // An upgrade or renew option counts as available only when the attribute is
                // exactly "1"; UserLicenseInfo also requires a non-empty URL.
                license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable = GetAttrValue(licenseElement.XPathSelectElement("//upgrade/upgrade"), "available") == "1";
                license.LicenseInfo.UpgradeInfo.UpgradeUrl = GetAttrValue(licenseElement.XPathSelectElement("//upgrade/upgrade"), "url");
                license.LicenseInfo.UpgradeInfo.IsRenewAvaliable = GetAttrValue(licenseElement.XPathSelectElement("//upgrade/renew"), "available") == "1";
                license.LicenseInfo.UpgradeInfo.RenewUrl = GetAttrValue(licenseElement.XPathSelectElement("//upgrade/renew"), "url");

                // A failed check throws a plain Exception, which OnEndLicenseRequest handles by
                // clearing the license. The check runs only when a license element exists.
                if (!CheckSignature(license.LicenseInfo))
                    throw new Exception("Failed to process login responce: wrong signature");
                // Published here already; OnEndLicenseRequest sets the core property again once
                // the outcome is known.
                Icons8Core.License = license;
            }

            return license;
        }

        /// <summary>
        /// Takes an XPath expression, not just a child name, and returns null when the element is
        /// null or nothing matches.
        /// </summary>
        private static string GetNodeValue(XNode element, string elementName)
        {
            var result = element?.XPathSelectElement(elementName);
            return result?.Value;
        }

        /// <summary>
        /// Returns null when the element is null or does not have the attribute.
        /// </summary>
        private static string GetAttrValue(XElement element, string attrName)
        {
            var result = element?.Attribute(attrName);
            return result?.Value;
        }

        /// <summary>
        /// The signed message is Email, DownloadCode, FeaturesStr and ExpiresStr joined with no
        /// separators and encoded as UTF-8. It is checked as SHA-1 with RSA against the embedded
        /// PEM public key, and Signature must be Base64 text. A null or malformed Signature makes
        /// Convert.FromBase64String throw, which callers see as an exception rather than a false
        /// result.
        /// </summary>
        private static bool CheckSignature(LicenseInfo licenseInfo)
        {
            string signedDataStr = licenseInfo.Email + licenseInfo.DownloadCode + licenseInfo.FeaturesStr + licenseInfo.ExpiresStr;
            var signedData = Encoding.UTF8.GetBytes(signedDataStr);
            // key holds the decoded signature bytes passed to VerifySignature, not key material.
            var key = Convert.FromBase64String(licenseInfo.Signature);

            var pubKey =
@"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqjridmxmD7t92igu8fl/
rioESJBuUPb38N4obMxs0e5oDkGHUxsJVYXNTjztZV5DlJrQHhGxLF5uiKdmxFwY
CmQsAs191Rpy+iZiiKfheKGBOBfKcfRfv9rbLiOzZwneX2c6/zZfAe49RlIM0yUK
zWQaegz8zL5A3Qlbuf6l+P3HSseLtjH9TldYoJE5ULKawdzD03ut0BQSzVXtrlDw
SLvHXMLdKY/jMQdIdwbMcE2qwHLetI4zx9aHfPGmjqWasPOVqCIi37b9o2A0GKf0
u0YxSH/MG5PViTEfs+Cs2a+Kk1qmPGsZi//SqQ1+jKutwDJQnCl9o89WAMd9wo1N
8QIDAQAB
-----END PUBLIC KEY-----";
            using (var pubKeyReader = new MemoryStream(Encoding.UTF8.GetBytes(pubKey)))
            using (var pubKeyReaderSr = new StreamReader(pubKeyReader))
            {
                // PemReader turns the PEM public-key block into RsaKeyParameters; Init(false, ...)
                // puts the signer in verify mode.
                var pubKeyObj = (RsaKeyParameters) new PemReader(pubKeyReaderSr).ReadObject();
                var signer = SignerUtilities.GetSigner("SHA-1withRSA");
                signer.Init(false, pubKeyObj);
                signer.BlockUpdate(signedData, 0, signedData.Length);

                return signer.VerifySignature(key);
            }
        }

        #region load/save license
        /// <summary>
        /// Returns null when the file is missing. When the saved license has a features string, the
        /// signature is checked again and a mismatch rejects the whole file. Expires is then
        /// recomputed from ExpiresStr, so only the signed text decides expiry.
        /// </summary>
        private static License LoadLicense()
        {
            string currentDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pichon", "Data");

            if (!File.Exists(Path.Combine(currentDirectory, LicenseFileName)))
                return null;

            using (var fs = File.OpenRead(Path.Combine(currentDirectory, LicenseFileName)))
            using (var streamReader = new StreamReader(fs))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                var json = new JsonSerializer();
                var result = json.Deserialize<License>(jsonReader);
                if (!string.IsNullOrEmpty(result.LicenseInfo.FeaturesStr))
                {
                    if (!CheckSignature(result.LicenseInfo))
                        return null;
                    result.LicenseInfo.Expires = string.IsNullOrEmpty(result.LicenseInfo.ExpiresStr)
                        ? DateTime.MinValue
                        : DateTime.Parse(result.LicenseInfo.ExpiresStr);
                }
                else
                {
                    // Without a features string, any stored flags are cleared, so a file with no
                    // signed features grants none.
                    result.LicenseInfo.Features = default(LicenseFeature);
                }
                // The loaded license is published to the core property before Initialize also
                // stores it in _license.
                Icons8Core.License = result;
                return result;
            }
        }

        /// <summary>
        /// Creates the data folder if needed and overwrites any existing license file. Write errors
        /// are not caught here; in OnEndLicenseRequest they go to the general catch.
        /// </summary>
        private static void SaveLicense(License license)
        {
            string currentDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pichon", "Data");

            if (!Directory.Exists(currentDirectory))
                Directory.CreateDirectory(currentDirectory);

            var text = JsonConvert.SerializeObject(license);
            var path = Path.Combine(currentDirectory, LicenseFileName);
            File.WriteAllText(path, text);
            Icons8Core.Log.Debug("Saved license. File: '" + path + "'");
            Icons8Core.License = license;
        }
        #endregion

        /// <summary>
        /// Always sends LicenseAppliedMessage first (its info is null with no license), then
        /// LicenseDisabledMessage when there is no product name and LicenseEnabledMessage
        /// otherwise. A login reply without a license element therefore ends in the disabled state.
        /// </summary>
        private void NotifyNewLicenseApplied(bool saved = false)
        {
            var licInfo = UserLicenseInfo;
            Messenger.Default.Send(new LicenseAppliedMessage(licInfo, saved));
            if (licInfo?.ProductName == null)
            {
                Messenger.Default.Send(new LicenseDisabledMessage());
                return;
            }
            Messenger.Default.Send(new LicenseEnabledMessage());
        }

        /// <summary>
        /// Clears the in-memory license first, then deletes the saved file. A delete failure is
        /// logged and the reset still continues.
        /// </summary>
        public void Logout()
        {
            _license = null;

            try
            {
                string currentDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pichon", "Data");
                var licFile = Path.Combine(currentDirectory, LicenseFileName);
                if (!File.Exists(licFile))
                    return;

                File.Delete(licFile);
                Icons8Core.Log.Debug("Deleted license file");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to delete license file");
            }

            Icons8Core.License = null;
            NotifyNewLicenseApplied();
        }

        /// <summary>
        /// Free sizes are below 3 or from 9 to 127: 2 is free, 5 is not, 64 is free, 128 is not.
        /// </summary>
        public bool IsFreeSize(int size)
        {
            return size < 3 || size > 8 && size < MinPngPaidSize;
        }

        /// <summary>
        /// An active UWP license allows everything. PNG and ICO are allowed at free sizes or with
        /// the NoLink flag; vector formats need the Vector flag; any other format is refused.
        /// Expiry is not checked here, unlike in LicenseActive.
        /// </summary>
        public bool CanUseExportType(FormatType exportType, int size)
        {
            if (Icons8Core.IsUwpLicenseActive)
                return true;

            switch (exportType)
            {
                case FormatType.Png:
                case FormatType.Ico:
                    return IsFreeSize(size) || (_license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.NoLink));
                case FormatType.Svg:
                case FormatType.Eps:
                case FormatType.Pdf:
                case FormatType.Xaml:
                    return _license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.Vector);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks run in order and the first one that passes allows the export. Icons on the My
        /// platform are always allowed; then come free raster sizes, the UWP license, an active
        /// license and free categories. Last, the icon id is looked up in the store's purchased
        /// list, but only while the store service is active.
        /// </summary>
        public bool IsIconExportable(Icon icon, FormatType exportType, int size)
        {
            if (icon.Platform == PlatformType.My)
                return true;

            if ((exportType == FormatType.Png || exportType == FormatType.Ico) && (IsFreeSize(size) || LicenseActive))
                return true;

            if (Icons8Core.IsUwpLicenseActive)
                return true;

            if (LicenseActive)
                return true;

            if (Icons8Core.IsFreeCategory(icon.Category))
                return true;

            if (StoreService.IsActive && StoreService.PurchasedIconsList.Count > 0 &&
                StoreService.PurchasedIconsList.Any(x => x == icon.Id))
                return true;

            return false;
        }

        /// <summary>
        /// Needs the Vector flag and an expiry at or after Now; a license with no expiry date has
        /// Expires = DateTime.MinValue and never passes.
        /// </summary>
        private bool LicenseActive
        {
            get { return _license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.Vector) && _license.LicenseInfo.Expires >= Now; }
        }

        /// <summary>
        /// Builds a new snapshot on each read, or returns null with no license; upgrade and renew
        /// show as available only when a URL is also present.
        /// </summary>
        public UserLicenseInfo UserLicenseInfo
        {
            get
            {
                if (_license == null)
                    return null;
                return new UserLicenseInfo
                {
                    UserId = _license.UserInfo.Id,
                    UserEmail = _license.UserInfo.Email,
                    UserName = _license.UserInfo.Name,
                    ProductCodeName = _license.LicenseInfo.ProductInfo.CodeName,
                    ProductName = _license.LicenseInfo.ProductInfo.Name,
                    ProductCost = _license.LicenseInfo.ProductInfo.Cost,
                    ProductCurrency = _license.LicenseInfo.ProductInfo.Currency,
                    Expires = _license.LicenseInfo.Expires,
                    Purchased = _license.LicenseInfo.Purchased,
                    IsUpgradeAvaliable = _license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable && !string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.UpgradeUrl),
                    IsRenewAvaliable = _license.LicenseInfo.UpgradeInfo.IsRenewAvaliable && !string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.RenewUrl),
                    TotalNewIcons = _license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons
                };
            }
        }
    }
}
