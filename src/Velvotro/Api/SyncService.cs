/*
 * Client for the icon-collection sync API. Each operation resolves its endpoint path from app
 * settings and builds a URL with GetUrl. Where a body is needed, it serializes a request model to
 * JSON, then hands the request to the base class GET or POST helpers. Load results leave through
 * MvvmLight's default Messenger as begin, complete or failure messages, while edit and remove
 * outcomes only go to the log. Add and create replies are parsed for server-assigned ids, which
 * are written onto the passed Icon and Collection objects before an update message is sent. Async
 * calls run their callbacks on a thread-pool thread; the blocking variants run them on the
 * caller's thread.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Api.Models;
using Velvotro.Api.Sync;
using Velvotro.Api.Sync.Messages;
using Velvotro.Api.Sync.v_1_0_0;
using Velvotro.Api.Sync.v_1_0_0.Models;
using Velvotro.Interfaces;
using Newtonsoft.Json;

namespace Velvotro.Api
{
	public class SyncService : LicenseWebService, ISyncService
	{
		public SyncService()
		{
			// Each path is read once here. A missing setting leaves null, which the URL
			// interpolation in GetUrl turns into an empty string.
			LoadCollectionsPath = ConfigurationManager.AppSettings["ApiSyncLoadCollectionsPath"];
			LoadIconsFromCollectionPath = ConfigurationManager.AppSettings["ApiSyncLoadIconsFromCollectionPath"];
			EditCollectionPath = ConfigurationManager.AppSettings["ApiSyncEditCollectionPath"];
			RemoveCollectionPath = ConfigurationManager.AppSettings["ApiSyncRemoveCollectionPath"];
			AddIconsToCollectionPath = ConfigurationManager.AppSettings["ApiSyncAddIconsToCollectionPath"];
			CreateCollectionPath = ConfigurationManager.AppSettings["ApiSyncCreateCollectionPath"];
			RemoveIconFromCollectionPath = ConfigurationManager.AppSettings["ApiSyncRemoveIconFromCollectionPath"];
			ShareCollectionPath = ConfigurationManager.AppSettings["ApiSyncShareCollectionPath"];
		}

		#region Load collections

		public string LoadCollectionsPath { get; private set; }

		public void LoadCollections(bool async = true)
		{
			var url = GetUrl(LoadCollectionsPath);
			if (async)
			{
				// The null id means the begin, complete and failure callbacks all receive null.
				AsyncGetRequest(url, null, OnBeginLoadCollections, OnCompleteLoadCollections, OnFailureLoadCollections);
			}
			else
			{
				GetRequest(url, null, OnBeginLoadCollections, OnCompleteLoadCollections, OnFailureLoadCollections);
			}
		}

		private void OnBeginLoadCollections(string id)
		{
			Log.Debug("Loading collections of icons");
			Messenger.Default.Send(new LoadCollectionsBeginMessage());
		}

		private void OnCompleteLoadCollections(string id, string response)
		{
			// This handler is not wrapped in try. An exception from it propagates into
			// GetRequest's catch, so OnFailureLoadCollections also runs and a failure message
			// follows the begin message. A null response model yields a null collection array in
			// the complete message.
			var responseModel = JsonConvert.DeserializeObject<LoadCollectionsModel>(response);
			Log.Debug($"Collections of icons is loaded, count={responseModel?.Collections?.Length}");
			var collections = responseModel?.Collections?.Select(c => c.GetDomain()).ToArray();
			Messenger.Default.Send(new LoadCollectionsCompleteMessage(collections));
		}

		private void OnFailureLoadCollections(string id, Exception exception)
		{
			Log.Error("Failure to load collections of icons");
			Messenger.Default.Send(new LoadCollectionsFailureMessage());
		}


		#endregion

		#region Get icons from collection

		public string LoadIconsFromCollectionPath { get; private set; }

		public void LoadIconsFromCollection(string collectionId)
		{
			var url = GetUrl(LoadIconsFromCollectionPath, new {CollectionID = collectionId});
			// The collection id doubles as the callback id, so each message names the collection
			// it concerns.
			AsyncGetRequest(url, collectionId, OnBeginLoadIconsFromCollection, OnCompleteLoadIconsFromCollection, OnFailureLoadIconsFromCollection);
		}

		private void OnBeginLoadIconsFromCollection(string collectionID)
		{
			Log.Debug($"Loading icons for collection {collectionID}");
			Messenger.Default.Send(new LoadIconsFromCollectionBeginMessage(collectionID));
		}

		private void OnCompleteLoadIconsFromCollection(string collectionID, string response)
		{
			// Deserialization errors are caught here, logged and reported with the failure message.
			try
			{
				var responseModel = JsonConvert.DeserializeObject<LoadIconsFromCollectionModel>(response);
				Log.Debug($"Icons for collection {collectionID} loaded");
				// A missing Collection node throws here, and the catch turns that into a failure
				// message. A missing Icons list only leaves Icons null.
				var collection = responseModel.Collection.GetDomain();
				collection.Icons = responseModel.Icons?.Select(i => i.GetDomain()).ToArray();
				Messenger.Default.Send(new LoadIconsFromCollectionCompleteMessage(collection));
			}
			catch (Exception exception)
			{
				Log.Error(exception, $"Failed to materialize a collection {collectionID}");
				Messenger.Default.Send(new LoadIconsFromCollectionFailureMessage(collectionID));
			}
		}

		private void OnFailureLoadIconsFromCollection(string collectionID, Exception exception)
		{
			Log.Error($"Failure to load icons for collection {collectionID}");
			Messenger.Default.Send(new LoadIconsFromCollectionFailureMessage(collectionID));
		}

		#endregion

		#region Edit collection

		public string EditCollectionPath { get; private set; }

		public void EditCollection(Collection collection)
		{
			var url = GetUrl(EditCollectionPath);
			// The outcome is only logged and no message is sent, so callers learn nothing of a
			// failure.
			var content = new EditCollectionModel(collection).GetContent();
			AsyncPostJsonRequest(url, content, r => Log.Debug($"Editing of a collection {collection.Id}"), r => Log.Debug($"Completed editing of a collection {collection.Id}"), e => Log.Error(e, $"Failure to edit of a collection {collection.Id}"));
		}

		#endregion

		#region Remove collection

		public string RemoveCollectionPath { get; private set; }

		public void RemoveCollection(Collection collection)
		{
			var url = GetUrl(RemoveCollectionPath);
			// Same pattern as editing: the outcome goes only to the log.
			var content = new RemoveCollectionModel(collection).GetContent();
			AsyncPostJsonRequest(url, content, r => Log.Debug($"Removing of a collection {collection.Id}"), r => Log.Debug($"Completed removing of a collection {collection.Id}"), e => Log.Error(e, $"Failure to remove of a collection {collection.Id}"));
		}

		#endregion

		#region Add icons to collection

		public string AddIconsToCollectionPath { get; private set; }

		/// <summary>
		/// Add icons to collection
		/// </summary>
		/// <param name="icons">Icons to add</param>
		/// <param name="collection">Collection where icons will be added</param>
		/// <param name="async">Async or blocking operation (default = true)</param>
		public void AddIconsToCollection(Icon[] icons, Collection collection, bool async = true)
		{
			var url = GetUrl(AddIconsToCollectionPath);
			// The request body carries temporary ids in the order of icons, and
			// OnCompleteAddIconsToCollection relies on that order to map the returned ids.
			var content = new AddIconsToCollectionModel(icons, collection).GetContent();
			if (async)
			{
				AsyncPostJsonRequest(
					url, content, 
					r => Log.Debug($"Adding {icons.Length} icons to collection {collection.Id}"), 
					r => OnCompleteAddIconsToCollection(icons, collection, r), 
					e => Log.Error(e, $"Failure to add {icons.Length} icons to collection {collection.Id}"));
			}
			else
			{
				// Blocking path: the callbacks, including the id write-back, finish before this
				// method returns.
				PostJsonRequest(url, content, 
					r => Log.Debug($"Adding {icons.Length} icons to collection {collection.Id}"),
					r => OnCompleteAddIconsToCollection(icons, collection, r),
					e => Log.Error(e, $"Failure to add {icons.Length} icons to collection {collection.Id}"));
			}
		}

		private void OnCompleteAddIconsToCollection(Icon[] icons, Collection collection, string response)
		{
			Log.Debug($"Completed adding {icons.Length} icons to collection {collection.Id}");
			// Any missing level (null response, no icon node, no create value) leads to the error
			// log, and the icons keep their current OriginId.
			var iconUnit = JsonConvert.DeserializeObject<ApiResponseTree>(response)?.GetNode("icon");
			var ids = iconUnit?.GetValue("create");
			if (ids == null)
			{
				Log.Error($"Failed to get ID for icons added to collection {collection.Id}");
				return;
			}
			// Every run of digits counts as one id, whatever brackets, quotes or separators
			// surround it: a value of [5501,5502] gives 5501 and 5502.
			var iconIDs = Regex.Matches(ids, @"\d+").Cast<Match>().Select(m => m.Value).ToArray();
			// Ids are paired with icons by position only, so on a count mismatch no icon is
			// updated and no message is sent.
			if (iconIDs.Length == icons.Length)
			{
				int index = 0;
				foreach (var idValue in iconIDs)
				{
					int id = 0;
					// A digit run too large for int fails to parse, and that icon keeps its old
					// OriginId. The index still advances, which keeps later pairs aligned.
					if (int.TryParse(idValue, out id))
					{
						icons[index].OriginId = id;
					}
					index++;
				}
				Messenger.Default.Send(new UpdatedIconsIdentifierMessage(icons));
			}
			else
			{
				Log.Error($"OnCompleteAddIconsToCollection parse failure: {icons.Length} {iconIDs.Length}");				
			}
		}
		#endregion

		#region Create collection

		public string CreateCollectionPath { get; private set; }

		/// <summary>
		/// Create collection
		/// </summary>
		/// <param name="collection">Collection to create</param>
		/// <param name="async">Async or blocking operation (default = true)</param>
		public void CreateCollection(Collection collection, bool async = true)
		{
			var url = GetUrl(CreateCollectionPath);
			var content = new CreateCollectionModel(collection).GetContent();
			if (async)
			{
				AsyncPostJsonRequest(url, content,
					r => Log.Debug($"Creating a collection {collection.Name} / {collection.Id}"),
					r => OnCompleteCreateCollection(collection, r),
					e => Log.Error(e, $"Failure to create a collection  {collection.Name} / {collection.Id}"));
			}
			else
			{
				PostJsonRequest(url, content,
					r => Log.Debug($"Creating a collection {collection.Name} / {collection.Id}"),
					r => OnCompleteCreateCollection(collection, r),
					e => Log.Error(e, $"Failure to create a collection  {collection.Name} / {collection.Id}")
					);
			}
		}

		private void OnCompleteCreateCollection(Collection collection, string response)
		{
			Log.Debug($"Collection {collection.Name} / {collection.Id} was created");
			var result = JsonConvert.DeserializeObject<ApiResponseTree>(response);
			// Only the first element of the attributes array is read, matching the single
			// collection the create body sends.
			var createdAttributes = result?.GetNode("collection")?.GetArray("attributes")?.FirstOrDefault();
			var returnedId = createdAttributes?.GetValue("client_id");
			string newOriginId = createdAttributes?.GetValue("id");
			// Without a server id nothing is written back and no update message goes out.
			if (newOriginId == null)
			{
				Log.Error($"Failed to get a new identifier of created collection {collection.Id}. Check API version");
				return;
			}
			// A differing client_id only produces a warning; the new id is still written to the
			// collection passed in.
			if (collection.Id != returnedId)
			{
				Log.Warn($"Undefined situation: a returned identifier [{returnedId}] of a collection is not equal a sent identifier [{collection.Id}]. Check API version");
				returnedId = collection.Id;
			}
			collection.OriginID = newOriginId;
			Messenger.Default.Send(new UpdatedCollectionIdentifierMessage(collection));
		}
		#endregion

		public string RemoveIconFromCollectionPath { get; private set; }

		public void RemoveIconFromCollection(Collection collection, Icon icon)
		{
			var url = GetUrl(RemoveIconFromCollectionPath);
			var content = new RemoveIconFromCollectionModel(icon).GetContent();
			// The request body uses the icon's OriginId, while the log lines show its local Id.
			AsyncPostJsonRequest(url, content, r => Log.Debug($"Deleting {icon.Id} from collection {collection.Id}"), r => Log.Debug($"Deleted icon {icon.Id} from collection {collection.Id}"), e => Log.Error(e, $"Failure to delete icon {icon.Id} from collection {collection.Id}"));
		}

		#region Sharing

		public string ShareCollectionPath { get; private set; }

		public string ShareCollection(Collection collection)
		{
			// The query carries the server-side OriginID, the value OnCompleteCreateCollection
			// writes back after creation.
			var url = GetUrl(ShareCollectionPath, new { OriginCollectionID = collection.OriginID });
			// Synchronous and unguarded: network or HTTP errors from GetResponse and JSON errors
			// propagate to the caller. A missing node at any level returns null instead.
			var response = GetResponse(url);
			var result = JsonConvert.DeserializeObject<ApiResponseTree>(response);
			return result?.GetNode("collection")?.GetNode(collection.OriginID)?.GetNode("share")?.GetValue("url");
		}

		#endregion
	}
}
