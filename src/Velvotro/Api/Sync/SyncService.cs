/*
 * Sends collection and icon changes to a sync web API and turns the replies into domain objects.
 * The constructor reads each endpoint path from application settings. Each method builds a URL
 * from its path, then either fetches with GetResponse or posts a request model's GetContent text
 * with GetPostResponse. Both calls come from LicenseWebService. Replies are read either as typed
 * models or as an ApiResponseTree walked by node name. The create calls write server IDs back into
 * the objects passed in. Every method but ShareCollection breaks into an attached debugger on
 * error and rethrows.
 */
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Velvotro.Api.Sync.v_1._0._0.Models;
using System.Text.RegularExpressions;
using Velvotro.Core.Enums;

namespace Velvotro.Api.Sync
{
    public class SyncService : LicenseWebService, ISyncService
    {
        public string LoadCollectionsPath { get; }
        public string LoadIconsFromCollectionPath { get; }
        public string EditCollectionPath { get; }
        public string RemoveCollectionPath { get; }
        public string AddIconsToCollectionPath { get; }
        public string CreateCollectionPath { get; }
        public string RemoveIconFromCollectionPath { get; }
        public string ShareCollectionPath { get; }

        /// <summary>
        /// A key missing from the settings leaves its path null.
        /// </summary>
        public SyncService()
        {
            LoadCollectionsPath = ConfigurationManager.AppSettings["ApiSyncLoadCollectionsPath"];
            LoadIconsFromCollectionPath = ConfigurationManager.AppSettings["ApiSyncLoadIconsFromCollectionPath"];
            EditCollectionPath = ConfigurationManager.AppSettings["ApiSyncEditCollectionPath"];
            RemoveCollectionPath = ConfigurationManager.AppSettings["ApiSyncRemoveCollectionPath"];
            AddIconsToCollectionPath = ConfigurationManager.AppSettings["ApiSyncAddIconsToCollectionPath"];
            CreateCollectionPath = ConfigurationManager.AppSettings["ApiSyncCreateCollectionPath"];
            RemoveIconFromCollectionPath = ConfigurationManager.AppSettings["ApiSyncRemoveIconFromCollectionPath"];
            ShareCollectionPath = ConfigurationManager.AppSettings["ApiSyncShareCollectionPath"];
        }

        public Collection[] LoadCollections()
        {
            try {
                var response = GetResponse(GetUrl(LoadCollectionsPath));
                var responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<v_1._0._0.LoadCollectionsModel>(response);

                // Returns null when the reply deserializes to null or has no collections list.
                return responseModel?.Collections?.Select(c => c.GetDomain()).ToArray();
            } catch {
                // The bare throw rethrows the original exception, with its stack trace, to the
                // caller; the break happens only under a debugger.
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        public void LoadIconsFromCollection(Collection collection)
        {
            try {
                var response = GetResponse(GetUrl(LoadIconsFromCollectionPath, new { id = collection.Id }));
                var responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<v_1._0._0.LoadIconsFromCollectionModel>(response);
                // A missing icon list gives an empty list rather than null, and replaces whatever
                // Icons held before.
                collection.Icons = responseModel.Icons?.Select(i => i.GetDomain()).ToList() ?? new List<Core.Model.Icon>();
            } catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        public void EditCollection(Collection collection)
        {
            try {
                var urlString = GetUrl(EditCollectionPath);

                var requestModel = new v_1._0._0.EditCollectionModel(collection);
                var content = requestModel.GetContent();
                // The reply is discarded, so only a thrown exception tells the caller the edit
                // failed.
                GetPostResponse(urlString, content);
            } catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        public void RemoveCollection(Collection collection)
        {
            try
            {
                var urlString = GetUrl(RemoveCollectionPath);

                var requestModel = new v_1._0._0.RemoveCollectionModel(collection);
                var content = requestModel.GetContent();
                GetPostResponse(urlString, content);
            }
            catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        public Core.Model.Icon[] AddIconsToCollection(Core.Model.Icon[] icons, Collection collection)
        {
            try
            {
                var urlString = GetUrl(AddIconsToCollectionPath);

                var requestModel = new v_1._0._0.AddIconsToCollectionModel(icons, collection);
                var content = requestModel.GetContent();
                var responseString = GetPostResponse(urlString, content);
                var responseTree = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseTree>(responseString);
                // Every digit run in the create value is taken in order, and the n-th goes to the
                // n-th icon as sent. For example, "[305, 306]" sets icons[0].Id to 305 and
                // icons[1].Id to 306.
                string[] ids = Regex.Matches(responseTree?.GetNode("icon")?.GetValue("create"), @"\d+")
                    .Cast<Match>()
                    .Select(m => m.Value)
                    .ToArray();
                int i = 0;
                foreach (string id in ids) {
                    // A run too large for int fails TryParse and leaves that icon's Id unchanged.
                    // The index still advances, so later IDs stay matched to their icons.
                    if (int.TryParse(id, out int iconId)) {
                        icons[i].Id = iconId;
                    }
                    i++;
                }
            } catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
            // Returns the same array that was passed in, now holding the server IDs.
            return icons;
        }

        public Collection CreateCollection(Collection collection)
        {
            try
            {
                var urlString = GetUrl(CreateCollectionPath);

                var requestModel = new v_1._0._0.CreateCollectionModel(collection);
                var content = requestModel.GetContent();
                var responseString = GetPostResponse(urlString, content);

                var responseTree = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseTree>(responseString);
                // Replaces the local Id with the id of the first attributes element. If any node
                // on that path is missing, Id becomes null. The same instance is returned.
                collection.Id = responseTree?.GetNode("collection")?.GetArray("attributes")?.FirstOrDefault()?.GetValue("id");
            } catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
            return collection;
        }

        public void RemoveIconFromCollection(Collection collection, Core.Model.Icon icon)
        {
            try {
                var urlString = GetUrl(RemoveIconFromCollectionPath);

                var requestModel = new v_1._0._0.RemoveIconFromCollectionModel(icon);
                var content = requestModel.GetContent();
                GetPostResponse(urlString, content);
            } catch (Exception) {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        public string ShareCollection(Collection collection)
        {
            try {
                var response = GetResponse(GetUrl(ShareCollectionPath, new { id = collection.Id }));
                var responseTree = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseTree>(response);

                // Walks collection, then the node named by the collection's Id, then share, then
                // url; any missing node gives null.
                return responseTree?.GetNode("collection")?.GetNode(collection.Id)?.GetNode("share")?.GetValue("url");
            } catch (Exception) {
                // The exception is not rethrown here, so callers get null both for a failed
                // request and for a reply with no URL.
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }
            return null;
        }
    }
}
