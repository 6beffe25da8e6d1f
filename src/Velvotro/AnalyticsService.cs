/*
 * Collects usage events into form-encoded payloads and sends them over HTTP POST from one
 * background thread. Each public event method builds a dictionary with user and anonymous IDs plus
 * JSON-serialized properties, and enqueues it. The worker drains the queue, requeues failures up
 * to a limit, and then sleeps for one second. The current license arrives through an MVVM Light
 * message and is read by every payload builder, so events sent before a license is applied go out
 * as anonymous. Dispose signals the worker and waits briefly before aborting it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Common;
using Velvotro.Interfaces;
using Velvotro.License;
using Newtonsoft.Json;
using NLog;

namespace Velvotro
{
    internal sealed class AnalyticsService : IAnalyticsService, IDisposable
    {
        /// <summary>
        /// A failed request is requeued while its counter before increment is below this value.
        /// Counts 0, 1 and 2 requeue and 3 does not, so each request is tried at most four times.
        /// </summary>
        private const int MaxSendAttemptsCnt = 3;
        /// <summary>
        /// Once the queue holds this many requests, new ones are dropped and an error is logged.
        /// </summary>
        private const int MaxRequestQueueSize = 10240;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly ConcurrentQueue<AnalyticsRequest> _requestQueue = new ConcurrentQueue<AnalyticsRequest>();
        private readonly string _identityUrl;
        private readonly string _trackUrl;
        private readonly string _queryStringFormat;
        private readonly string _version;

        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Volatile so the worker thread sees the stop flag set by Dispose.
        /// </summary>
        private volatile bool _stopProcessing;
        private readonly Thread _processRequestsQueueThread;
        private const string Channel = "win";
        /// <summary>
        /// Replaced whenever a LicenseAppliedMessage arrives. Null means no license has been
        /// applied yet, which the payload builders report as anonymous or logged out.
        /// </summary>
        private volatile UserLicenseInfo _licenseInfo;

        /// <summary>
        /// ISettingsService must already be registered in SimpleIoc. The worker starts immediately
        /// as a background thread, so it does not keep the process alive.
        /// </summary>
        public AnalyticsService()
        {
            this._settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            this._identityUrl = ConfigurationManager.AppSettings["AnalyticsIdentityUrl"];
            this._trackUrl = ConfigurationManager.AppSettings["AnalyticsTrackUrl"];
            this._queryStringFormat = ConfigurationManager.AppSettings["AnalyticsQueryString"];
            this._version = GetType().Assembly.GetName().Version.ToString();

            // Registers this instance as the recipient, so the handler swaps in the new license
            // each time a license is applied.
            Messenger.Default.Register<LicenseAppliedMessage>(this, _ => _licenseInfo = _.LicenseInfo);

            this._processRequestsQueueThread = new Thread(ProcessRequestsQueue)
            {
                IsBackground = true
            };
            this._processRequestsQueueThread.Start();
        }

        public void SendIdentity()
        {
            var payload = new Dictionary<string, string>();
            // Unlike SendTrack, this sends UserId as text even when it is 0, and falls back to
            // "anonymous" only when there is no license.
            payload.Add("userId", _licenseInfo?.UserId.ToString() ?? "anonymous");
            payload.Add("anonymousId", _settingsService.AppId);
            // Without a license, the two date traits are null and serialize as JSON null. Name and
            // email fall back to "unknown".
            var traits = new Dictionary<string, string>
            {
                ["license_name"] = _licenseInfo?.ProductCodeName ?? "no_license",
                ["license_expire_date"] = _licenseInfo?.Expires.ToUnixTime().ToString(CultureInfo.InvariantCulture),
                ["license_purchase_date"] = _licenseInfo?.Purchased.ToUnixTime().ToString(CultureInfo.InvariantCulture),
                ["email"] = _licenseInfo?.UserEmail ?? "unknown",
                ["name"] = _licenseInfo?.UserName ?? "unknown"
            };
            payload.Add("traits", JsonConvert.SerializeObject(traits));

            EnqueueRequest(_identityUrl, payload);
        }

        public void SessionStarted()
        {
            SendTrack("session_start");
        }

        public void SessionEnded()
        {
            SendTrack("session_end");
        }

        public void UserLoggedIn()
        {
            SendTrack("User Logged In");
        }

        public void UserLoggedOut()
        {
            SendTrack("User Logged Out");
        }

        public void DownloadedIcon(string format, int size, PlatformType platform, string downloadType)
        {
            SendTrack("Downloaded an icon", new Dictionary<string, string>
            {
                ["format"] = format,
                ["size"] = size.ToString(),
                ["platform"] = platform.GetName<AnalyticsNameAttribute>(),
                ["download_type"] = downloadType
            });
        }

        public void DownloadedCollection(string format, int size, int iconsCount, string downloadType)
        {
            SendTrack("Downloaded a collection", new Dictionary<string, string>
            {
                ["format"] = format,
                ["size"] = size.ToString(),
                ["number_of_icons"] = iconsCount.ToString(),
                ["download_type"] = downloadType
            });
        }

        public void AttemptedToUsePaidFeature(string function, string message)
        {
            SendTrack("Attempted to use a paid feature", new Dictionary<string, string>
            {
                ["function"] = function,
                ["message"] = message
            });
        }

        public void ClickedCheckPricing()
        {
            SendTrack("Clicked Check Pricing", new Dictionary<string, string>
            {
                ["source"] = Channel,
            });
        }

        public void Recolored(string color)
        {
            SendTrack("Recolored", new Dictionary<string, string>
            {
                ["color"] = color?.ToLowerInvariant()
            });
        }

        public void Searched(string query, int resultsCount)
        {
            SendTrack("Searched", new Dictionary<string, string>
            {
                ["query"] = query,
                ["results_count"] = resultsCount.ToString()
            });
        }

        public void ViewedProductCategory(PlatformType platform, string category)
        {
            SendTrack("Viewed Product Category", new Dictionary<string, string>
            {
                ["category"] = category,
                ["platform"] = platform.GetName<AnalyticsNameAttribute>()
            });
        }

        public string GetAnalyticsParameters(AnalyticsEventType type)
        {
            return GetAnalyticsParameters(type.ToString());
        }

        /// <summary>
        /// _queryStringFormat is a format string from app settings that takes the operation as {0}. If
        /// the setting is absent, String.Format throws.
        /// </summary>
        public string GetAnalyticsParameters(string operation)
        {
            return String.Format(_queryStringFormat, operation);
        }

        /// <summary>
        /// A user ID of 0, or no license at all, is reported as "anonymous". Caller properties are
        /// merged over the common fields, so a caller key such as "channel" replaces the common
        /// value.
        /// </summary>
        private void SendTrack(string @event, Dictionary<string, string> properties = null)
        {
            var userId = _licenseInfo?.UserId ?? 0;
            var payload = new Dictionary<string, string>
            {
                ["userId"] = userId == 0 ? "anonymous" : userId.ToString(),
                ["anonymousId"] = _settingsService.AppId,
                ["event"] = @event
            };

            var eventProperties = GetCommonPayload();
            if (properties != null && properties.Count > 0)
            {
                foreach (var pair in properties)
                    eventProperties[pair.Key] = pair.Value;
            }
            payload.Add("properties", JsonConvert.SerializeObject(eventProperties));

            EnqueueRequest(_trackUrl, payload);
        }

        /// <summary>
        /// Rebuilt for every event, so is_logged_in and the other fields reflect the moment of the
        /// call.
        /// </summary>
        private Dictionary<string, string> GetCommonPayload()
        {
            return new Dictionary<string, string>
            {
                ["channel"] = Channel,
                ["device"] = "windows",
                ["os"] = Environment.OSVersion.ToString(),
                ["version"] = _version,
                ["is_logged_in"] = _licenseInfo != null && _licenseInfo.UserId != 0 ? "true" : "false"
            };
        }

        private void EnqueueRequest(string requestUrl, Dictionary<string, string> prms)
        {
            if (_requestQueue.Count >= MaxRequestQueueSize)
            {
                Log.Error("Failed to send analytics request: queue is full");
                return;
            }

            _requestQueue.Enqueue(new AnalyticsRequest(requestUrl, prms));
        }

        /// <summary>
        /// Drains every queued request and then sleeps one second before checking again. The stop
        /// flag is also checked before each send, so Dispose does not have to wait for a whole
        /// backlog.
        /// </summary>
        private void ProcessRequestsQueue()
        {
            while (!_stopProcessing)
            {
                while (_requestQueue.TryDequeue(out var request))
                {
                    try
                    {
                        if (_stopProcessing)
                            return;

                        var webRequest = (HttpWebRequest)WebRequest.Create(request.Url);
                        webRequest.ProtocolVersion = HttpVersion.Version11;
                        webRequest.Method = "POST";
                        webRequest.Accept = "*/*";
                        webRequest.Headers["AUTH-ID"] = "AUTH_ID_PLACEHOLDER";
                        webRequest.ContentType = "application/x-www-form-urlencoded";
                        using (var stream = webRequest.GetRequestStream())
                        {
                            using (var writer = new StreamWriter(stream))
                            {
                                // Values are percent-escaped but keys are not. For example,
                                // {"event":"Searched"} becomes "event=Searched&sentAt=...", and an
                                // empty payload still sends sentAt on its own.
                                var postData = string.Join("&", request.Prms.Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value)));
                                if (!string.IsNullOrEmpty(postData))
                                    postData += "&";
                                // sentAt is computed at each attempt, so a retried request carries
                                // the time of its latest attempt.
                                postData += "sentAt=" + DateTime.UtcNow.ToUnixTime().ToString(CultureInfo.InvariantCulture);
                                writer.Write(postData);
                            }

                            // The response is checked only for a stream and then disposed. Its
                            // body is never read.
                            using (var response = webRequest.GetResponse())
                            {
                                var responseStream = response.GetResponseStream();
                                if (responseStream == null)
                                {
                                    Log.Warn("Failed to send analytics request: server returned no data");
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Requeued requests go to the back of the queue, so the inner loop reaches
                        // them again in the same drain pass, with no delay between tries.
                        if (request.SendAttemptsCnt++ < MaxSendAttemptsCnt)
                            _requestQueue.Enqueue(request);
                        Log.Error(e, "Failed to send analytics request. Url: '{0}'", request.Url);
                    }
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Gives the worker two seconds to finish its current request before aborting the thread.
        /// Any exception during shutdown is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._stopProcessing = true;
                if (!this._processRequestsQueueThread.Join(2000))
                    this._processRequestsQueueThread.Abort();
            }
            catch { }
        }

        /// <summary>
        /// One queued POST: the target URL, its form fields, and an attempt counter that only the
        /// worker thread changes.
        /// </summary>
        private class AnalyticsRequest
        {
            public readonly string Url;
            public readonly Dictionary<string, string> Prms;

            public int SendAttemptsCnt;

            public AnalyticsRequest(string url, Dictionary<string, string> prms)
            {
                Url = url;
                Prms = prms;
                SendAttemptsCnt = 0;
            }
        }
    }
}
