/*
 * Fetches the remote catalogue's description and its revisions as JSON and deserializes them with
 * Json.NET. GetDescription reads the list from the SyncListUrl app setting, or from a built-in
 * address when that setting is absent. GetRevision first looks for a local copy of the revision
 * file and downloads and gunzips the URL only when there is none. Network and parse failures reach
 * the caller; only the description path logs them first.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Velvotro.Core;
using Newtonsoft.Json;

namespace Velvotro.Sync
{
    /// <summary>
    /// Download description and revisions of remote db.
    /// </summary>
    public class SyncRemoteStorage
    {
        public DatabaseInfo_v2 GetDescription()
        {
            try
            {
                return OnGetDescription();
            }
            catch (Exception error)
            {
                Icons8Core.Log.Error(error, "Failure to get db description");
                // Rethrows with the original stack trace, so the caller still gets the failure
                // after it has been logged.
                throw;
            }
        }

        DatabaseInfo_v2 OnGetDescription()
        {
            using (var webStream = WebRequest.Create(ConfigurationManager.AppSettings["SyncListUrl"] ?? "https://desktop.catalog-host.example/sync/4/list.json")
                .GetResponse()
                .GetResponseStream())
            using (var webStreamReader = new StreamReader(webStream))
            {
                return JsonConvert.DeserializeObject<DatabaseInfo_v2>(webStreamReader.ReadToEnd());
            }
        }

        public DatabaseRevision_v2 GetRevision(string url)
        {
            return JsonConvert.DeserializeObject<DatabaseRevision_v2>(GetRevisionJson(url));
        }

        string GetRevisionJson(string url)
        {
            string res;
            // The local file is named after the URL's last segment with ".gz" removed: a URL
            // ending in /rev12.json.gz gives rev12.json, looked up relative to the working
            // directory.
            var path = url.Split('/').Last().Replace(".gz", "");
            if (File.Exists(path))
            {
                using (var fileStreamReader = File.OpenText(path))
                {
                    res = fileStreamReader.ReadToEnd();
                }
            }
            else
            {
                res = GetRevisionJsonByUrl(url);
            }

            // Whether read locally or downloaded, the text is a bare value, so it is wrapped in an
            // object as its changes property before deserializing.
            res = "{\"changes\":" + res + "}";
            return res;
        }

        string GetRevisionJsonByUrl(string url)
        {
            // Downloads are always gunzipped, while a local copy is read as plain text.
            using (var webStream = WebRequest.Create(url).GetResponse().GetResponseStream())
            using (var gzipStream = new GZipStream(webStream, CompressionMode.Decompress))
            using (var webStreamReader = new StreamReader(gzipStream))
            {
                return webStreamReader.ReadToEnd();
            }
        }
    }
}
