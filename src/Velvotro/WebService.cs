/*
 * Base for the HTTP clients. It builds request URLs from the ApiHost setting, a path, an optional
 * parameter object and the license hash supplied by the subclass, and it sends GET or JSON POST
 * requests. Each request runs the begin callback, the request itself, then the completion
 * callback. Any exception along the way goes to the log and to the failure callback. The Async
 * variants queue the same call on the thread pool, so their callbacks run there and errors never
 * reach the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using NLog;

namespace Velvotro
{
	public abstract class WebService
	{
		protected readonly Logger Log;

		public WebService()
		{
			// Named after the runtime type, so log lines show the concrete service, such as
			// SyncService.
			Log = LogManager.GetLogger(GetType().Name);
			Host = ConfigurationManager.AppSettings["ApiHost"];
		}

		protected abstract string GetLicenseHash();

		public virtual string Host { get; private set; }

		public virtual string GetUrl(string path, object urlParameters = null, string host = null)
		{
			host = host ?? Host;
			var parametersStr = urlParameters != null ? GetUrlParameters(urlParameters) : null;
			parametersStr = SetGeneralParameters(parametersStr);
			// With host h, path /p, parameters {CollectionID=7} and hash abc, the result is
			// h/p?hash=abc&CollectionID=7. Without parameters it ends in hash=abc&, and with
			// neither a hash nor parameters it ends in a bare ?.
			return $"{host}{path}?{parametersStr}";
		}

		/// <summary>
		/// A null hash leaves the parameters unchanged; a non-null hash is put first.
		/// </summary>
		private string SetGeneralParameters(string parametersStr)
		{
			var licHash = GetLicenseHash();
			if (licHash != null)
			{
				parametersStr = $"hash={licHash}&{parametersStr}";
			}
			return parametersStr;
		}

		protected static string GetUrlParameters(object urlParameters)
		{
			// Reads the public properties of the object, as with the anonymous objects SyncService
			// passes, in the order reflection returns them.
			var properties = urlParameters.GetType().GetProperties();
			// Values are URL-encoded; a null property yields "Name=".
			var pairs = properties.Select(x => $"{x.Name}={WebUtility.UrlEncode($"{x.GetValue(urlParameters, null)}")}").ToArray();
			return string.Join("&", pairs);
		}

		protected void AsyncGetRequest(string url, string id, BeginGetRequestAction onBeginGet = null, CompleteGetRequestAction onCompleteGet = null, FailureGetRequestAction onFailureGet = null)
		{
			ThreadPool.QueueUserWorkItem(s => GetRequest(url, id, onBeginGet, onCompleteGet, onFailureGet));
		}

		protected void GetRequest(string url, string id, BeginGetRequestAction onBeginGet, CompleteGetRequestAction onCompleteGet, FailureGetRequestAction onFailureGet)
		{
			try
			{
				if (onBeginGet != null) onBeginGet(id);
				var response = GetResponse(url);
				if (onCompleteGet != null) onCompleteGet(id, response);
			}
			catch (Exception exception)
			{
				// Only the part before ? is logged, which keeps the query and its hash out of the
				// log.
				Log.Error(exception, $"Failed to send GET request {url.Split('?')[0]}");
				if (onFailureGet != null) onFailureGet(id, exception);
			}
		}

		protected static string GetResponse(string url)
		{
			var request = WebRequest.Create(url);
			// Every request, GET or POST, carries this fixed caller header.
			request.Headers["caller"] = "icons8winapp";
			using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		protected void AsyncPostJsonRequest(string url, string jsonContent, BeginPostRequestAction onBeginPost = null, CompletePostRequestAction onCompletePost = null, FailurePostRequestAction onFailurePost = null)
		{
			ThreadPool.QueueUserWorkItem(s => PostJsonRequest(url, jsonContent, onBeginPost, onCompletePost, onFailurePost));
		}

		protected void PostJsonRequest(string url, string jsonContent, BeginPostRequestAction onBeginPost, CompletePostRequestAction onCompletePost, FailurePostRequestAction onFailurePost)
		{
			string result = "";
			try
			{
				// The begin callback receives the full URL, hash included.
				if (onBeginPost != null) onBeginPost(url);
				var request = (HttpWebRequest) WebRequest.Create(url);
				request.ContentType = "application/json";
				request.Method = "POST";
				request.Headers["caller"] = "icons8winapp";
				// The body must be fully written and the stream closed before GetResponse sends
				// the request.
				using (var writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(jsonContent);
					writer.Flush();
					writer.Close();
				}
				using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					result = reader.ReadToEnd();
					// A failure inside the completion callback also lands in the catch and
					// triggers onFailurePost after completion has started.
					if (onCompletePost != null) onCompletePost(result);
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, $"Failed to send POST request {url.Split('?')[0]}");
				if (onFailurePost != null) onFailurePost(exception);
			}
		}

		protected delegate void BeginGetRequestAction(string id);

		protected delegate void BeginPostRequestAction(string url);

		protected delegate void CompleteGetRequestAction(string id, string response);

		protected delegate void CompletePostRequestAction(string response);

		protected delegate void FailureGetRequestAction(string id, Exception exception);

		protected delegate void FailurePostRequestAction(Exception exception);
	}
}
