/*
 * Drives the collections sync service against the shared server fixture, after registering the
 * licence services the way the licence tests do. Each test constructor signs out and makes a new
 * service. The helpers open an inbox before starting a request and return the payload of its
 * completion message. One test walks a collection from creation to removal, polling the server's
 * lists for the steps that send no message. Others check query encoding, nested body arrays, and
 * the failures reported when signed out.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Api;
using Velvotro.Api.Sync.Messages;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Tests.License;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Velvotro.Tests.Collections
{
  /// <summary>
  /// The collections sync service as AppModule creates it, reading the hash from the licence
  /// service that LicenseModule registers, against the stand-in collections API. Results are
  /// seen through the messages the service sends.
  /// </summary>
  [Collection("StandInServer")]
  public class SyncServiceTests
  {
    /// <summary>
    /// Shared with the licence tests through SimpleIoc.Default, so sign-in state set here is seen
    /// there too.
    /// </summary>
    private readonly ILicenseService _licenseService;
    private readonly SyncService _service;

    /// <summary>
    /// Taking the fixture makes xUnit start the server first. Tests in the same named collection
    /// never run in parallel, which keeps the shared licence state from changing mid-test.
    /// </summary>
    public SyncServiceTests(StandInServerFixture server)
    {
      LicenseServiceTests.RegisterServices();
      _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
      // Clears any licence an earlier test left behind, so each test starts signed out.
      _licenseService.Logout();
      _service = new SyncService();
    }

    private void SignUp()
    {
      // The inbox is opened before the request, so a reply on another thread cannot arrive before
      // anything is listening.
      using (var applied = new LicenseServiceTests.Inbox<LicenseAppliedMessage>())
      {
        // A fresh random address each run gives a new account, with no collections from earlier
        // runs.
        _licenseService.SendRegisterRequest("", Guid.NewGuid().ToString("N") + "@example.com", "secret");
        Assert.NotNull(applied.Next().LicenseInfo);
      }
    }

    private Collection[] LoadCollections()
    {
      using (var complete = new LicenseServiceTests.Inbox<LoadCollectionsCompleteMessage>())
      {
        // Always called inside an inbox, so the returned array belongs to this request's
        // completion message.
        _service.LoadCollections(false);
        return complete.Next().Collections;
      }
    }

    private Collection LoadIcons(string collectionId)
    {
      using (var complete = new LicenseServiceTests.Inbox<LoadIconsFromCollectionCompleteMessage>())
      {
        _service.LoadIconsFromCollection(collectionId);
        return complete.Next().Collection;
      }
    }

    [Fact]
    public void A_signed_in_user_creates_lists_renames_fills_empties_shares_and_removes_a_collection()
    {
      SignUp();
      var collection = new Collection { Id = Guid.NewGuid().ToString(), Name = "Collection 1", Created = DateTimeOffset.UtcNow, Revision = 1 };
      using (var updated = new LicenseServiceTests.Inbox<UpdatedCollectionIdentifierMessage>())
      {
        _service.CreateCollection(collection, false);
        // The message carries this same object, and the server's id is written onto it. The next
        // check compares that OriginID with the listed id.
        Assert.Same(collection, updated.Next().Collection);
      }
      // A new account has only the collection just created.
      var listed = Assert.Single(LoadCollections());
      Assert.Equal(collection.OriginID, listed.Id);
      Assert.Equal("Collection 1", listed.Name);

      collection.Name = "Logos \"2\"";
      _service.EditCollection(collection);
      // Edits and removals send no message: the server's lists show when they are done.
      Assert.True(SpinWait.SpinUntil(() => LoadCollections()[0].Name == "Logos \"2\"", 10000));

      // A catalogue icon goes by its id, an icon of the user's with its SVG.
      var icons = new[]
      {
        new Icon { Id = Guid.NewGuid().ToString(), OriginId = 4242, Name = "cat", Platform = PlatformType.IOS },
        new Icon { Id = Guid.NewGuid().ToString(), Name = "mine", Platform = PlatformType.My, Svg = "<svg a=\"1\">\n<path d='\\'/></svg>" }
      };
      using (var updated = new LicenseServiceTests.Inbox<UpdatedIconsIdentifierMessage>())
      {
        // Like creation, the message hands back the same array whose icons now carry server ids.
        _service.AddIconsToCollection(icons, collection, false);
        Assert.Same(icons, updated.Next().Icons);
      }
      var filled = LoadIcons(collection.Id);
      // The returned ids are the server's OriginIds as strings, including one for the user's own
      // icon, which had none before.
      Assert.Equal(icons.Select(i => i.OriginId.ToString()), filled.Icons.Select(i => i.Id));
      Assert.Equal(4242, filled.Icons[0].BaseId);
      Assert.Equal(PlatformType.IOS, filled.Icons[0].Platform);
      // The catalogue icon's base id, platform and category are filled in by the server from the
      // id alone.
      Assert.Equal("iPhone/iOS 7", filled.Icons[0].Category);
      // The newline in the SVG comes back as a space, while the quotes and backslash survive
      // unchanged.
      Assert.Equal("<svg a=\"1\"> <path d='\\'/></svg>", filled.Icons[1].Svg);

      // The icon added in this session is removed by the id the server gave it.
      _service.RemoveIconFromCollection(collection, icons[0]);
      // The removal is matched by the server id the icon got when it was added. The poll waits
      // until only "mine" is left.
      Assert.True(SpinWait.SpinUntil(() => LoadIcons(filled.Id).Icons.Select(i => i.Name).SequenceEqual(new[] { "mine" }), 10000));

      // Sharing returns a link under the same server the fixture runs.
      Assert.StartsWith("http://127.0.0.1:8700/", _service.ShareCollection(collection));

      _service.RemoveCollection(collection);
      // With the account's only collection removed, the list comes back as null rather than an
      // empty array.
      Assert.True(SpinWait.SpinUntil(() => LoadCollections() == null, 10000));
    }

    /// <summary>A request body with an array of arrays, as the request models write them.</summary>
    private sealed class RowsRequest : Velvotro.Api.Models.ApiRequest
    {
      /// <summary>
      /// The using blocks close in reverse order, inner array first. The body therefore reads as
      /// rows holding one unnamed array holding "a", which the test reads back as rows[0][0].
      /// </summary>
      protected override void FillBody(StringBuilder builder, Unit parent)
      {
        using (new Array("rows", builder))
        using (var row = new Array(builder))
          row.Add("a");
      }
    }

    [Fact]
    public void Query_values_go_url_encoded_and_a_body_may_nest_an_unnamed_array()
    {
      // The value contains &, #, = and +, each of which would split or cut the query if sent raw.
      // The test expects exactly one CollectionID pair that decodes back whole.
      var url = _service.GetUrl("/api/sync/collections/icons", new { CollectionID = "Logos & more #2 = 1+1" });
      var sent = new Uri(url).Query.TrimStart('?').Split('&').Select(p => p.Split('=')).Single(p => p[0] == "CollectionID");
      Assert.Equal("Logos & more #2 = 1+1", WebUtility.UrlDecode(sent[1]));

      Assert.Equal("a", (string)JObject.Parse(new RowsRequest().GetContent())["rows"][0][0]);
    }

    [Fact]
    public void Signed_out_every_request_fails_and_the_service_reports_it()
    {
      // Without a licence hash the load fails and only the failure message comes.
      using (var failed = new LicenseServiceTests.Inbox<LoadCollectionsFailureMessage>())
      {
        _service.LoadCollections(false);
        failed.Next();
      }
      using (var failed = new LicenseServiceTests.Inbox<LoadIconsFromCollectionFailureMessage>())
      {
        _service.LoadIconsFromCollection("1");
        // The failure names the collection that was asked for.
        Assert.Equal("1", failed.Next().CollectionId);
      }
      var collection = new Collection { Id = Guid.NewGuid().ToString(), Name = "Collection 1" };
      // A failed create sends nothing the test waits for and leaves OriginID unset. Sharing with
      // no server id then throws.
      _service.CreateCollection(collection, false);
      Assert.Null(collection.OriginID);
      Assert.Throws<WebException>(() => _service.ShareCollection(collection));
    }
  }
}
