/*
 * Base for API clients that build request URLs from a configured host and send GET or JSON POST
 * requests, returning the response body as text. A subclass supplies the licence hash, and GetUrl
 * puts it first in every query string.
 */
using Newtonsoft.Json;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Velvotro.Api
{
    public abstract class WebService
    {
        public virtual string Host { get; }

        public WebService()
        {
            // The getter-only Host can be set only here, so each instance reads the ApiHost
            // setting once.
            Host = ConfigurationManager.AppSettings["ApiHost"];
        }

        public virtual string GetUrl(string path, object urlParameters = null, string host = null)
        {
            host = host ?? Host;
            var parametersStr = urlParameters is null ? null : GetUrlParameters(urlParameters);
            // With hash "h1", path "/icons" and new { q = "cat" }, the result is
            // host/icons?hash=h1&q=cat. With no parameters, it ends "?hash=h1&".
            parametersStr = SetGeneralParameters(parametersStr);

            return host + path + "?" + parametersStr;
        }

        private string SetGeneralParameters(string parametersStr)
        {
            var licenseHash = GetLicenseHash();
            // Any non-null hash matches, including an empty one.
            if (licenseHash is {}) {
                parametersStr = "hash=" + licenseHash + "&" + parametersStr;
            }

            return parametersStr;
        }

        protected static string GetUrlParameters(object urlParameters)
        {
            // Reads each public property by reflection. A null value formats as empty, and values
            // are URL-encoded but names are not.
            var parametersArray = urlParameters.GetType().GetProperties()
                .Select(x => $"{x.Name}={WebUtility.UrlEncode($"{x.GetValue(urlParameters, null)}")}")
                .ToArray();
            return string.Join("&", parametersArray);
        }

        protected static string GetResponse(string url)
        {
            var request = WebRequest.Create(url);
            request.Headers["caller"] = "icons8winapp";

            using (var reader = new StreamReader(request.GetResponse().GetResponseStream())) {
                return reader.ReadToEnd();
            }
        }

        protected string GetPostResponse(string url, string content)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "application/json";
            request.Method = "POST";
            request.Headers["caller"] = "icons8winapp";

            using (var streamWriter = new StreamWriter(request.GetRequestStream())) {
                streamWriter.Write(content);
                streamWriter.Flush();
                streamWriter.Close();
            }

            // The body is fully written and closed before the response is requested. A non-success
            // status makes GetResponse throw WebException.
            using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream())) {
                return streamReader.ReadToEnd();
            }
        }

        protected abstract string GetLicenseHash();
    }
}
