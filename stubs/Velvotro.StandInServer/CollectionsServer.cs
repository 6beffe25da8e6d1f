/*
 * Stand-in for the collections API (ApiHost with the ApiSync*Path settings) that the sync service
 * calls for a signed-in user. The user is the account whose hash the query names; without a known
 * hash every request gets 401, which the service reports as a failure. Each account's collections
 * and icons are kept in memory from what the service sends: a created collection gets a server id
 * and keeps the client's id, by which edits and removals may name it; an added icon gets a server
 * id and keeps the SVG it was sent with (an icon sent by its catalogue id alone has no SVG here).
 * Every change raises the collection's revision. Lists are JSON objects keyed "0", "1", ... as the
 * service parses them; only the ids of added icons come as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Velvotro.StandInServer
{
  public sealed partial class StandInServer
  {
    private sealed class SyncedCollection
    {
      public string Id;
      public string ClientId;
      public string Name;
      public int Revision = 1;
      public DateTime Created = DateTime.UtcNow;
      public DateTime Modified = DateTime.UtcNow;
      public bool IsDefault;
      public bool IsRecentlyDownloaded;
      public string ShareUrl;
      public readonly List<JObject> Icons = new List<JObject>();
    }

    private readonly Dictionary<int, List<SyncedCollection>> _collections = new Dictionary<int, List<SyncedCollection>>();
    private long _lastSyncedId;

    private bool HandleCollections(HttpListenerContext context)
    {
      var path = context.Request.Url.AbsolutePath;
      if (!path.StartsWith("/api/sync/"))
        return false;
      Account account;
      lock (_accounts)
        account = _accounts.FirstOrDefault(a => a.Hash == context.Request.QueryString["hash"]);
      if (account == null)
      {
        Respond(context, 401, "application/json", SyncError(401, "Unknown hash"));
        return true;
      }
      var body = context.Request.HttpMethod == "POST" ? JObject.Parse(ReadBody(context)) : null;
      JObject answer;
      lock (_collections)
      {
        if (!_collections.TryGetValue(account.Id, out var collections))
          _collections[account.Id] = collections = new List<SyncedCollection>();
        answer = AnswerCollections(path, context, account, collections, body);
      }
      if (answer == null)
        Respond(context, 404, "application/json", SyncError(404, "Unknown collection or icon"));
      else
        Respond(context, 200, "application/json", answer.ToString());
      return true;
    }

    /// <summary>The answer to one request of the account, or null when it names what isn't there.</summary>
    private JObject AnswerCollections(string path, HttpListenerContext context, Account account, List<SyncedCollection> collections, JObject body)
    {
      var query = context.Request.QueryString;
      SyncedCollection Find(string id) => collections.FirstOrDefault(c => c.Id == id || c.ClientId == id);
      switch (path)
      {
        case "/api/sync/collections/load":
          return new JObject { ["version"] = "1.0.0", ["auth"] = new JObject { ["user_id"] = account.Id.ToString() }, ["collection"] = Keyed(collections.Select(CollectionJson)) };
        case "/api/sync/collections/icons":
          var shown = Find(query["CollectionID"]);
          return shown == null ? null : new JObject { ["version"] = "1.0.0", ["collection"] = Keyed(new[] { CollectionJson(shown) }), ["icon"] = Keyed(shown.Icons) };
        case "/api/sync/collections/create":
          var created = body["collection"]["create"].Select(id => (string)id).Select(id => new SyncedCollection
          {
            Id = (++_lastSyncedId).ToString(),
            ClientId = id,
            Name = (string)body["collection"]["attributes"][id]["name"],
            IsDefault = (string)body["collection"]["attributes"][id]["default"] == "true",
            IsRecentlyDownloaded = (string)body["collection"]["attributes"][id]["recently_downloaded"] == "true"
          }).ToList();
          collections.AddRange(created);
          return new JObject { ["collection"] = new JObject { ["attributes"] = Keyed(created.Select(c => new JObject { ["client_id"] = c.ClientId, ["id"] = c.Id })) } };
        case "/api/sync/collections/edit":
          var changed = body["collection"]["change"].Select(id => (string)id).ToList();
          if (changed.Any(id => Find(id) == null))
            return null;
          foreach (var id in changed)
          {
            Find(id).Name = (string)body["collection"]["attributes"][id]["name"];
            Touch(Find(id));
          }
          return new JObject { ["version"] = "1.0.0" };
        case "/api/sync/collections/remove":
          var removed = body["collection"]["remove"].Select(id => Find((string)id)).ToList();
          if (removed.Contains(null))
            return null;
          collections.RemoveAll(removed.Contains);
          return new JObject { ["version"] = "1.0.0" };
        case "/api/sync/icons/add":
          var sent = body["icon"]["create"].Select(id => body["icon"]["attributes"][(string)id]).ToList();
          var targets = sent.Select(icon => Find((string)icon["collection"])).ToList();
          if (targets.Contains(null))
            return null;
          var ids = new JArray();
          for (int i = 0; i < sent.Count; i++)
          {
            var iconId = ++_lastSyncedId;
            targets[i].Icons.Add(new JObject
            {
              ["id"] = iconId.ToString(),
              ["name"] = sent[i]["name"],
              ["svg"] = (string)sent[i]["svg"] ?? "",
              ["base_icon_id"] = (string)sent[i]["base_icon_id"] ?? "",
              ["created"] = SyncDate((DateTime?)sent[i]["created_datetime"] ?? DateTime.UtcNow),
              ["platform"] = sent[i]["platform"],
              ["platform_code"] = sent[i]["platform_code"],
              // Every signed-in user is a free user: bitmaps only, with a link.
              ["features"] = new JObject { ["bitmap"] = "1", ["vector"] = "0", ["nolink"] = "0" }
            });
            Touch(targets[i]);
            ids.Add(iconId);
          }
          return new JObject { ["icon"] = new JObject { ["create"] = ids } };
        case "/api/sync/icons/remove":
          foreach (var id in body["icon"]["remove"].Select(id => (string)id))
          {
            var holder = collections.FirstOrDefault(c => c.Icons.Any(i => (string)i["id"] == id));
            if (holder == null)
              return null;
            holder.Icons.RemoveAll(i => (string)i["id"] == id);
            Touch(holder);
          }
          return new JObject { ["version"] = "1.0.0" };
        case "/api/sync/collections/share":
          var sharedId = query["OriginCollectionID"];
          var shared = Find(sharedId);
          if (shared == null)
            return null;
          shared.ShareUrl = shared.ShareUrl ?? context.Request.Url.GetLeftPart(UriPartial.Authority) + "/collections/shared/" + Guid.NewGuid().ToString("N");
          return new JObject { ["collection"] = new JObject { [sharedId] = new JObject { ["share"] = new JObject { ["url"] = shared.ShareUrl } } } };
        default:
          return null;
      }
    }

    private static void Touch(SyncedCollection collection)
    {
      collection.Revision++;
      collection.Modified = DateTime.UtcNow;
    }

    private static JObject CollectionJson(SyncedCollection collection)
    {
      return new JObject
      {
        ["id"] = collection.Id,
        ["revision"] = collection.Revision.ToString(),
        ["created_datetime"] = SyncDate(collection.Created),
        ["modified_datetime"] = SyncDate(collection.Modified),
        ["icons_count"] = collection.Icons.Count.ToString(),
        ["name"] = collection.Name,
        ["default"] = collection.IsDefault ? "true" : "false",
        ["recently_downloaded"] = collection.IsRecentlyDownloaded ? "true" : "false"
      };
    }

    private static JObject Keyed(IEnumerable<JObject> items)
    {
      var keyed = new JObject();
      foreach (var item in items)
        keyed[keyed.Count.ToString()] = item;
      return keyed;
    }

    private static string SyncDate(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss");

    private static string SyncError(int code, string text)
    {
      return new JObject { ["version"] = "1.0.0", ["error"] = new JObject { ["code"] = code.ToString(), ["message"] = text } }.ToString();
    }
  }
}
