/*
 * Keeps the user's license in memory, on disk and in Icons8Core. At start it loads a saved JSON
 * copy, then asks the info endpoint to refresh it by hash. Login replies arrive asynchronously as
 * XML, which is parsed into a License, checked against an RSA signature over selected fields,
 * saved and pushed to Icons8Core. The current license sits in the volatile _license field. The
 * response callback replaces it, and the export checks and the UserLicenseInfo property read it.
 * Each change is announced through Messenger and Icons8Core.Post messages, followed by an
 * analytics identity call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Velvotro.Common;
using Velvotro.Interfaces;
using Newtonsoft.Json;
using NLog;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;

namespace Velvotro.License
{
    public sealed class LicenseService : ILicenseService
    {
        private const string LicenseFileName = "license.json";

        /// <summary>
        /// PNG and ICO sizes strictly below this are free: 96 passes without a license, while 128
        /// needs the NoLink feature.
        /// </summary>
        private const int MinPngPaidSize = 128;

        private readonly IAnalyticsService _analyticsService;
        private readonly string _apiLoginUrl;
        private readonly string _apiInfoUrl;

        /// <summary>
        /// Volatile because the BeginGetResponse callback assigns it on a thread-pool thread while
        /// other threads read it.
        /// </summary>
        private volatile License _license = null;

        public LicenseService()
        {
            // The analytics service comes from the SimpleIoc container, so it must be registered
            // before this service is built; either URL is null if its app setting is missing.
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
            _apiLoginUrl = ConfigurationManager.AppSettings["ApiLoginUrl"];
            _apiInfoUrl = ConfigurationManager.AppSettings["ApiInfoUrl"];
        }

        /// <summary>
        /// Initialize license service with loading license from license file
        /// </summary>
        public void Initialize()
        {
            // Any failure while loading, such as bad JSON or a malformed signature, is logged and
            // treated the same as having no saved license.
            License license = null;
            try
            {
                license = LoadLicense();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to load license from file");
            }

            if (license == null)
            {
                // With nothing restored, only the identity call is made; no LicenseAppliedMessage
                // is sent.
                _analyticsService.SendIdentity();
                return;
            }

            // The restored copy is applied before any server check, with saved set to true so
            // listeners can tell it came from disk.
            _license = license;
            NotifyNewLicenseApplied(true);

            // A license without a hash cannot be refreshed and stays as loaded.
            if (string.IsNullOrEmpty(_license.Hash))
                return;

            try
            {
                // The reply is handled by OnEndLicenseRequest, the same path as login, so a fresh
                // reply replaces both _license and the saved file.
                var request = (HttpWebRequest) WebRequest.Create(_apiInfoUrl + "?hash=" + _license.Hash);
                request.Method = "GET";
                request.Headers["caller"] = "icons8winapp";
                request.BeginGetResponse(OnEndLicenseRequest, request);

                Log.Debug("Sent license validation request");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send license validation request");
            }
        }

        /// <summary>
        /// Send register request
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        public void SendRegisterRequest(string name, string email, string password)
        {
            try
            {
                // Registration is synchronous: the body is written, then GetResponse blocks until
                // the server answers.
                var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ApiRegisterUrl"] ?? "https://api.graphics-shop.example/api/auth/register");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers["charset"] = "UTF-8";
                request.Headers["caller"] = "icons8winapp";

                //write post params
                using (Stream stream = request.GetRequestStream())
                {
                    // EscapeDataString percent-encodes each value, so a password such as "a&b=c"
                    // is sent as "a%26b%3Dc" and cannot split the form fields.
                    string postData = string.Format("email={0}&password={1}",
                        Uri.EscapeDataString(email),
                        Uri.EscapeDataString(password));
                    byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var streamReader = new StreamReader(stream))
                {
                    // The body is read and discarded; only getting a response matters, since
                    // HttpWebRequest throws a WebException for error status codes. On success,
                    // login follows with the same credentials.
                    string data = streamReader.ReadToEnd();
                }

                //process licence
                SendLoginRequest(email, password);

                Log.Debug("Sent registration request");
            }
            catch (Exception ex)
            {
                // Only failures of the registration request itself end here; SendLoginRequest
                // catches its own failures, so those never reach this block.
                Log.Error(ex, "Failed to send registration request. Url: '{0}'", _apiLoginUrl);

                Messenger.Default.Send(new LicenseRequestFailedMessage());
            }

        }

        /// <summary>
        /// Send login request
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        public void SendLoginRequest(string email, string password)
        {
            try
            {
                // The body is sent synchronously, but BeginGetResponse returns at once. Failures
                // found in the reply are reported later as LicenseResponceProcessingFailedMessage
                // rather than LicenseRequestFailedMessage.
                var request = (HttpWebRequest) WebRequest.Create(_apiLoginUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers["charset"] = "UTF-8";
                request.Headers["caller"] = "icons8winapp";

                //write post params
                using (Stream stream = request.GetRequestStream())
                {
                    string postData = string.Format("email={0}&password={1}",
                        Uri.EscapeDataString(email),
                        Uri.EscapeDataString(password));
                    byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                request.BeginGetResponse(OnEndLicenseRequest, request);

                Log.Debug("Sent login request");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send login request. Url: '{0}'", _apiLoginUrl);

                Messenger.Default.Send(new LicenseRequestFailedMessage());
            }
        }

        private void OnEndLicenseRequest(IAsyncResult asyncResult)
        {
            // Kept so that, after processing, the code can tell whether the license actually
            // changed.
            License oldLicense = _license;
            try
            {
                using (WebResponse response = ((HttpWebRequest) asyncResult.AsyncState).EndGetResponse(asyncResult))
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null)
                        throw new Exception(
                            "Failed to send license request: responce is empty");
                    using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string data = streamReader.ReadToEnd();

                        // ProcessLicense throws on any unusable reply, so SaveLicense is skipped
                        // and the saved file is left as it was.
                        _license = ProcessLicense(data);

                        SaveLicense(_license);
                        
                        Log.Debug("Processed license responce");
                    }
                }
            }
            catch (WebException ex)
            {
                // Network and HTTP errors keep the current license, so a failed refresh does not
                // drop a working one; the error text goes to listeners.
                Log.Error(ex, "Failed to send license request");

                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(ex.Message));
            }
            catch (AggregateException ex)
            {
                // ProcessLicense throws AggregateException for a server error element: the license
                // is cleared and the server's message is passed on.
                _license = null;

                Log.Error(ex, "Failed to send license request");

                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(ex.Message));
            }
            catch (Exception ex)
            {
                // Other failures, such as bad XML, a missing profile, a wrong signature or a file
                // write error, clear the license and send no text. If SaveLicense threw, the
                // freshly parsed license is cleared here as well.
                _license = null;

                Log.Error(ex, "Failed to send license request");

                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage());
            }

            // ProcessLicense always builds a new object, so equal content is detected by comparing
            // JSON. A refresh that returns identical data serializes the same, and no notification
            // is sent.
            if ((oldLicense == null && _license != null)
                || (oldLicense != null && _license == null)
                || (oldLicense != null && _license != null && JsonConvert.SerializeObject(oldLicense) != JsonConvert.SerializeObject(_license)))
            {
                NotifyNewLicenseApplied();
            }

            // Runs after every reply, changed or not, including with null.
            Icons8Core.SetLicense(_license);
        }

        /// <summary>
        /// Process answer from login url
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static License ProcessLicense(string data)
        {
            //fill info
            var license = new License
            {
                UserInfo = new UserInfo(),
                LicenseInfo = new LicenseInfo
                {
                    ProductInfo = new ProductInfo(),
                    UpgradeInfo = new UpgradeInfo
                    {
                        NewIcons = new NewIcons
                        {
                            NewIconsByPlatforms = new List<NewIconsByPlatform>()
                        }
                    }
                }
            };

            //parse xml
            XDocument xDocument = XDocument.Parse(data);

            //check error
            if (xDocument.Root == null)
                throw new Exception(
                    "Failed to process login responce: wrong responce content");

            // An XPath beginning with "//" searches the whole document, so an error element
            // anywhere under a velvotro element counts.
            XElement errorElement = xDocument.Root.XPathSelectElement("//velvotro/error");
            if (errorElement != null)
            {
                var parsingEx = new Exception(string.Format("Failed to process login responce. Code: '{0}', Message: '{1}'",
                    GetAttrValue(errorElement, "code"), errorElement.Value));

                // The server's text becomes the exception message, which OnEndLicenseRequest
                // forwards to listeners.
                throw new AggregateException(errorElement.Value, parsingEx);
            }

            XElement profileElement = xDocument.Root.XPathSelectElement("//velvotro/result/profile");
            XElement licenseElement = xDocument.Root.XPathSelectElement("//velvotro/result/licenses/license");

            // A profile is required, while the license element is optional. Without it, the result
            // has user data, a hash and empty license info built from the skeleton above.
            if (profileElement == null)
                throw new Exception(
                    "Failed to process login responce: wrong responce content");

            //fill info
            license.Hash = GetNodeValue(xDocument.Root.XPathSelectElement("//velvotro/result"), "login");

            // Used when the result has no login child: the hash is then read from the hash
            // attribute of the info element.
            if (string.IsNullOrEmpty(license.Hash))
            {
                //new method to extract hash
                license.Hash = GetAttrValue(xDocument.Root.XPathSelectElement("//velvotro/result/info"), "hash");
            }

            int id;
            // A missing or non-numeric id leaves UserInfo.Id at its default.
            if (int.TryParse(GetNodeValue(profileElement, "id"), out id))
                license.UserInfo.Id = id;
            license.UserInfo.Name = GetNodeValue(profileElement, "name");
            license.UserInfo.Email = GetNodeValue(profileElement, "email");

            if (licenseElement != null)
            {
                license.LicenseInfo.Name = GetAttrValue(licenseElement, "name");
                license.LicenseInfo.Email = GetNodeValue(licenseElement, "email");
                license.LicenseInfo.ProductInfo.CodeName = GetNodeValue(licenseElement, "product");
                license.LicenseInfo.ProductInfo.Name = GetAttrValue(licenseElement.XPathSelectElement("product"), "name");
                license.LicenseInfo.ProductInfo.Cost = GetAttrValue(licenseElement.XPathSelectElement("product"), "cost");
                license.LicenseInfo.ProductInfo.Currency = GetAttrValue(licenseElement.XPathSelectElement("product"), "currency");

                license.LicenseInfo.PurchasedStr = GetNodeValue(licenseElement, "purchased");
                // A missing date becomes DateTime.MinValue. DateTime.Parse uses the current
                // culture and throws on an unreadable date, which clears the license in the
                // callback.
                license.LicenseInfo.Purchased = string.IsNullOrEmpty(license.LicenseInfo.PurchasedStr)
                    ? DateTime.MinValue
                    : DateTime.Parse(license.LicenseInfo.PurchasedStr);
                license.LicenseInfo.ExpiresStr = GetNodeValue(licenseElement, "expiry");
                license.LicenseInfo.Expires = string.IsNullOrEmpty(license.LicenseInfo.ExpiresStr)
                    ? DateTime.MinValue
                    : DateTime.Parse(license.LicenseInfo.ExpiresStr);
                // FeaturesStr joins the three raw values in the order nolink, vector, updates, so
                // "1", "0", "1" gives "101"; a missing value adds nothing. This exact string is
                // part of the signed data, so the order matters.
                var featuresStr = string.Empty;
                // These paths begin with "//", so they search the whole document rather than only
                // licenseElement.
                string nolink = GetNodeValue(licenseElement, "//features/nolink");
                featuresStr += nolink;
                // A flag is set only for the exact text "1"; any other value leaves it clear.
                if (nolink == "1")
                    license.LicenseInfo.Features |= LicenseFeature.NoLink;
                string vector = GetNodeValue(licenseElement, "//features/vector");
                featuresStr += vector;
                if (vector == "1")
                    license.LicenseInfo.Features |= LicenseFeature.Vector;
                string updates = GetNodeValue(licenseElement, "//features/updates");
                featuresStr += updates;
                if (updates == "1")
                    license.LicenseInfo.Features |= LicenseFeature.Updates;
                license.LicenseInfo.FeaturesStr = featuresStr;
                license.LicenseInfo.DownloadCode = GetNodeValue(licenseElement, "download-code");
                license.LicenseInfo.Signature = GetNodeValue(licenseElement, "signature");

                //upgrade
                int totalIcons;
                // The total is set only when the attribute parses as a number.
                if (int.TryParse(GetAttrValue(licenseElement.XPathSelectElement("//upgrade/new-icons"), "total"), out totalIcons))
                    license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons = totalIcons;
                foreach (XElement platformElement in licenseElement.XPathSelectElements("//upgrade/new-icons/platform"))
                {
                    string name = GetAttrValue(platformElement, "name");
                    int value;
                    // A platform count that fails to parse is still added, with 0.
                    int.TryParse(platformElement.Value, out value);

                    license.LicenseInfo.UpgradeInfo.NewIcons.NewIconsByPlatforms.Add(new NewIconsByPlatform
                    {
                        Platform = name,
                        TotalIcons = value
                    });
                }

                // Each availability is true only when its attribute is exactly "1".
                license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable =
                    GetAttrValue(licenseElement.XPathSelectElement("//upgrade/upgrade"), "available") == "1";
                license.LicenseInfo.UpgradeInfo.UpgradeUrl =
                    GetAttrValue(licenseElement.XPathSelectElement("//upgrade/upgrade"), "url");
                license.LicenseInfo.UpgradeInfo.IsRenewAvaliable =
                    GetAttrValue(licenseElement.XPathSelectElement("//upgrade/renew"), "available") == "1";
                license.LicenseInfo.UpgradeInfo.RenewUrl =
                    GetAttrValue(licenseElement.XPathSelectElement("//upgrade/renew"), "url");

                // The signature is checked only when a license element exists; a mismatch throws,
                // and the callback then clears the license.
                if (!CheckSignature(license.LicenseInfo))
                    throw new Exception(
                        "Failed to process login responce: wrong signature");

                // Icons8Core gets the license here and again in the callback after saving.
                Icons8Core.SetLicense(license);
            }
            return license;
        }

        /// <summary>
        /// Get node value from xml element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        private static string GetNodeValue(XNode element,
            string elementName)
        {
            // A null element gives null; XElement.Value joins the text of all descendants.
            XElement xElement = element?.XPathSelectElement(elementName);
            if (xElement == null)
                return null;
            return xElement.Value;
        }

        /// <summary>
        /// Get attribute value from xml element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private static string GetAttrValue(XElement element,
            string attrName)
        {
            // Null-safe: a missing element or a missing attribute both give null.
            XAttribute xAttribute = element?.Attribute(attrName);
            if (xAttribute == null)
                return null;
            return xAttribute.Value;
        }

        /// <summary>
        /// Check signature using gibed public key
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <returns></returns>
        private static bool CheckSignature(LicenseInfo licenseInfo)
        {
            // The signed message is Email, DownloadCode, FeaturesStr and ExpiresStr joined with no
            // separators; a null field contributes nothing. The same string must be rebuilt from
            // the saved file for the check to pass there.
            var licenceFields = licenseInfo.Email + licenseInfo.DownloadCode + licenseInfo.FeaturesStr +
                          licenseInfo.ExpiresStr;

            byte[] licenceFieldsAscii = Encoding.UTF8.GetBytes(licenceFields);

            const string publicKey = "-----BEGIN PUBLIC KEY-----\r\n" +
"MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqjridmxmD7t92igu8fl/\r\n" +
"rioESJBuUPb38N4obMxs0e5oDkGHUxsJVYXNTjztZV5DlJrQHhGxLF5uiKdmxFwY\r\n" +
"CmQsAs191Rpy+iZiiKfheKGBOBfKcfRfv9rbLiOzZwneX2c6/zZfAe49RlIM0yUK\r\n" +
"zWQaegz8zL5A3Qlbuf6l+P3HSseLtjH9TldYoJE5ULKawdzD03ut0BQSzVXtrlDw\r\n" +
"SLvHXMLdKY/jMQdIdwbMcE2qwHLetI4zx9aHfPGmjqWasPOVqCIi37b9o2A0GKf0\r\n" +
"u0YxSH/MG5PViTEfs+Cs2a+Kk1qmPGsZi//SqQ1+jKutwDJQnCl9o89WAMd9wo1N\r\n" +
"8QIDAQAB\r\n" +
"-----END PUBLIC KEY-----";

            // Convert throws for a null or malformed Base64 signature; callers catch this through
            // their own handlers.
            byte[] signMessage = Convert.FromBase64String(licenseInfo.Signature);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(publicKey)))
            using (var textReader = new StreamReader(stream))
            {
                // The PEM text holds an RSA public key. Init(false, …) sets the signer up to
                // verify, using SHA-1 with RSA.
                var publicKeyParameter = (RsaKeyParameters)new PemReader(textReader).ReadObject();
                var signer = SignerUtilities.GetSigner("SHA-1withRSA");
                signer.Init(false, publicKeyParameter);

                signer.BlockUpdate(licenceFieldsAscii, 0, licenceFieldsAscii.Length);
                // Returns false when the signature does not match the field bytes.
                return signer.VerifySignature(signMessage);
            }
        }

        private static License LoadLicense()
        {
            // The same AppData\Velvotro\Data\license.json path is used by SaveLicense and Logout.
            string filePath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Velvotro", "Data", LicenseFileName);

            if (!File.Exists(filePath))
                return null;

            // A file without LicenseInfo throws here; Initialize logs it and treats it as no
            // license.
            var license = JsonConvert.DeserializeObject<License>(File.ReadAllText(filePath));
            // A saved copy with an empty FeaturesStr skips the signature check and is kept with
            // Features forced to None: user data stays, but no paid features apply.
            if (string.IsNullOrEmpty(license.LicenseInfo.FeaturesStr))
                license.LicenseInfo.Features = LicenseFeature.None;
            else if (!CheckSignature(license.LicenseInfo))
                return null;

            Icons8Core.SetLicense(license);
            return license;
        }

        /// <summary>
        /// Serialize object to JSON, write to license file
        /// </summary>
        /// <param name="license"></param>
        private static void SaveLicense(License license)
        {
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Velvotro", "Data");

            if (!Directory.Exists(dataFolder))
            {
                // Created on first save; later saves overwrite the file.
                Directory.CreateDirectory(dataFolder);
            }

            // The full License is written, including Signature and the raw strings, so LoadLicense
            // can recheck the signature.
            string json = JsonConvert.SerializeObject(license);

            string filePath = Path.Combine(dataFolder, LicenseFileName);
            File.WriteAllText(filePath, json);

            Log.Debug("Saved license. File: '{0}'", filePath);

            Icons8Core.SetLicense(license);
        }

        private void NotifyNewLicenseApplied(bool saved = false)
        {
            // Read once, so every message below sees the same snapshot. The property builds a new
            // object on each call.
            UserLicenseInfo userLicenseInfo = UserLicenseInfo;
            Messenger.Default.Send(new LicenseAppliedMessage(userLicenseInfo, saved));
            // Enabled is posted only when a product name is present and disabled only when there
            // is no license, so a license without a product name posts neither.
            if (userLicenseInfo != null && userLicenseInfo.ProductName != null)
                Icons8Core.Post.Send(new LicenseEnabledMessage());
            if (userLicenseInfo == null)
                Icons8Core.Post.Send(new LicenseDisabledMessage());
            _analyticsService.SendIdentity();
        }

        /// <summary>
        /// Delete license file
        /// </summary>
        public void Logout()
        {
            // Cleared first, so the in-memory license is gone even if the file cannot be deleted.
            _license = null;

            try
            {
                string filePath =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Velvotro", "Data", LicenseFileName);
                // With no file, this returns before Icons8Core.SetLicense(null) and the
                // notification run.
                if (!File.Exists(filePath))
                    return;

                File.Delete(filePath);
                Log.Debug("Deleted license file");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to delete license file");
            }

            Icons8Core.SetLicense(null);

            NotifyNewLicenseApplied();
        }

        /// <summary>
        /// Check if product is paid to use xf export type
        /// </summary>
        /// <param name="exportType"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool CanUseExportType(FormatType exportType, int size)
        {
            switch (exportType)
            {
                case FormatType.Png:
                case FormatType.Ico:
                    // && binds tighter than ||: below 128 is always allowed; otherwise NoLink is
                    // needed. For example, 256 with no license gives false.
                    return size < MinPngPaidSize || _license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.NoLink);
                case FormatType.Svg:
                case FormatType.Xaml:
                case FormatType.Pdf:
                case FormatType.Eps:
                    // Vector formats need the Vector feature at any size; any other format type,
                    // such as Favicon, gives false.
                    return _license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.Vector);
                default:
                    return false;
            }
        }

        public bool IsIconExportable(Velvotro.Interfaces.Icon icon, FormatType exportType, int size)
        {
            // The user's own imported icons, created with Platform My, are exportable in every
            // format and size.
            if (icon.Platform == PlatformType.My)
                return true;

            if (exportType == FormatType.Png && size < MinPngPaidSize)
                return true;

            // Free categories are decided by Icons8Core; here too, only sizes below 128 pass.
            if (Icons8Core.IsFreeCategory(icon.Category) && size < MinPngPaidSize)
                return true;

            if (CanUseExportType(exportType, size))
            {
                // The lifted comparison is false when _license is null, so the second operand
                // covers that case: for example, ICO at 64 with no license reaches here and
                // returns true. With a license, the icon must have been created on or before
                // Expires, and a missing expiry of DateTime.MinValue fails for any later date.
                return icon.CreatedDate <= _license?.LicenseInfo.Expires
                       || _license == null;
            }
            return false;
        }

        /// <summary>
        /// Get license information
        /// </summary>
        public UserLicenseInfo UserLicenseInfo
        {
            get
            {
                // Null means no license; listeners of LicenseAppliedMessage receive this null
                // after logout or a failed reply.
                if (_license == null)
                    return null;

                // Upgrade and renew are reported only when the flag is set and the URL is
                // non-empty.
                UserLicenseInfo userLicenseInfo = new UserLicenseInfo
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
                    IsUpgradeAvaliable = _license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable &&
                                         !String.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.UpgradeUrl),
                    IsRenewAvaliable = _license.LicenseInfo.UpgradeInfo.IsRenewAvaliable &&
                                       !String.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.RenewUrl),
                    TotalNewIcons = _license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons
                };
                return userLicenseInfo;
            }
        }

        /// <summary>
        /// Null when there is no license; it is the value Initialize sends to the info endpoint.
        /// </summary>
        public string LicenseHash => _license?.Hash;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }

    public sealed class LicenseAppliedMessage
    {
        /// <summary>
        /// Null when no license is applied.
        /// </summary>
        public UserLicenseInfo LicenseInfo { get; }

        /// <summary>
        /// True when the licence was restored from the saved file at start.
        /// </summary>
        public bool Saved { get; }

        public LicenseAppliedMessage(UserLicenseInfo licenseInfo, bool saved = false)
        {
            LicenseInfo = licenseInfo;
            Saved = saved;
        }
    }

    public sealed class LicenseRequestFailedMessage
    {
    }

    public sealed class RegisterRequestFailedMessage
    {
    }

    public sealed class LicenseResponceProcessingFailedMessage
    {
        /// <summary>
        /// Null when the failure did not come with an error text, as in the general catch of
        /// OnEndLicenseRequest.
        /// </summary>
        public readonly string Message;

        public LicenseResponceProcessingFailedMessage() : this(null)
        {
        }

        public LicenseResponceProcessingFailedMessage(string message)
        {
            Message = message;
        }
    }
}
