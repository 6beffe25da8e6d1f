using System;
using System.Linq;
using Velvotro.Interfaces;
using Xunit;

namespace Velvotro.Tests.Catalogue
{
  public class SqLiteUserRepositoryTests
  {
    private static Icon NewIcon(string name) =>
      new Icon { Id = name, Name = name, Platform = PlatformType.IOS, Category = "Arrows", Svg = "<svg id=\"" + name + "\"/>" };

    [Fact]
    public void Collections_and_their_icons_are_kept_across_repository_instances()
    {
      // A collection of its own, so leftovers of earlier runs in the user's file do not matter.
      var collection = new Collection { Id = Guid.NewGuid().ToString(), Name = "Collection 1", Created = DateTimeOffset.UtcNow, Revision = 1 };
      new SqLiteUserRepository().SaveCollection(collection);

      // Icons come whole with the collection (as the server's do), then one is added as the
      // collection view adds it, ahead of the others.
      Icon a = NewIcon("a"), b = NewIcon("b"), c = NewIcon("c");
      var repository = new SqLiteUserRepository();
      collection.Icons = new[] { a, b };
      repository.SaveCollection(collection);
      collection.Icons = new[] { c, a, b };
      repository.SaveIcon(c, collection);
      // A server id given later reaches the stored icon.
      a.OriginId = 77;
      repository.SaveIcon(a);
      // Renamed as the server's list sends it, without icons: the stored icons stay.
      repository.SaveCollection(new Collection { Id = collection.Id, Name = "Logos", Created = collection.Created, Revision = 2 });

      var kept = new SqLiteUserRepository().GetCollection(collection.Id);
      Assert.Equal("Logos", kept.Name);
      Assert.Equal(2, kept.Revision);
      Assert.Equal(new[] { c.Id, a.Id, b.Id }, kept.Icons.Select(i => i.Id));
      Assert.Equal(77, kept.Icons[1].OriginId);
      Assert.Equal("<svg id=\"c\"/>", kept.Icons[0].Svg);
      Assert.Contains(new SqLiteUserRepository().GetCollections(), k => k.Id == collection.Id && k.Name == "Logos");

      new SqLiteUserRepository().RemoveIcon(collection, a);
      Assert.Equal(new[] { c.Id, b.Id }, new SqLiteUserRepository().GetCollection(collection.Id).Icons.Select(i => i.Id));
      // One added after the removal still goes ahead of every stored icon.
      Icon d = NewIcon("d");
      collection.Icons = new[] { d, c, b };
      repository.SaveIcon(d, collection);
      Assert.Equal(new[] { d.Id, c.Id, b.Id }, new SqLiteUserRepository().GetCollection(collection.Id).Icons.Select(i => i.Id));

      new SqLiteUserRepository().RemoveCollection(collection.Id);
      Assert.Null(new SqLiteUserRepository().GetCollection(collection.Id));
      Assert.DoesNotContain(new SqLiteUserRepository().GetCollections(), k => k.Id == collection.Id);
    }
  }
}
