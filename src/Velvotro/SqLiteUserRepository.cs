/*
 * Version A's store of the user's collections and their icons (IUserRepository, registered by
 * AppModule), in user.db beside icons.db.
 */
using System;
using System.IO;
using System.Linq;
using Velvotro.Interfaces;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;

namespace Velvotro
{
    public class SqLiteUserRepository : SqLiteRepository<UserDatabase>, IUserRepository
    {
        public override string GetDatabaseFileName() => "user.db";

        public override void CheckDatabase(string dbFullPath, string dbConnectionString)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dbFullPath));
            using (var db = GetDatabase(dbConnectionString))
            {
                db.CreateTable<Collection>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<CollectionIconRow>(tableOptions: TableOptions.CreateIfNotExists);
            }
        }

        // The collections file records no schema version.
        public override string GetVersion() => null;

        public override UserDatabase GetDatabase(string dbConnectionString)
        {
            return new UserDatabase(SQLiteTools.GetDataProvider(SQLiteProvider.Microsoft), dbConnectionString);
        }

        /// <summary>
        /// The collections without their icons; GetCollection reads one whole.
        /// </summary>
        public Collection[] GetCollections()
        {
            using (var db = GetDatabase())
            {
                return db.Collections.OrderBy(c => c.Created).ToArray();
            }
        }

        public Collection GetCollection(string collectionId)
        {
            using (var db = GetDatabase())
            {
                var collection = db.Collections.FirstOrDefault(c => c.Id == collectionId);
                if (collection != null)
                {
                    collection.Icons = db.CollectionIcons.Where(i => i.CollectionId == collectionId)
                        .OrderBy(i => i.Position).Select(i => SqLiteIconRepository.Unpack(i.Data)).ToArray();
                }
                return collection;
            }
        }

        public void SaveCollection(Collection collection)
        {
            using (var db = GetDatabase())
            {
                db.InsertOrReplace(collection);
                // A collection without icons (as the server's list sends them) keeps the stored ones.
                if (collection.Icons == null)
                {
                    return;
                }
                db.CollectionIcons.Delete(i => i.CollectionId == collection.Id);
                db.BulkCopy(collection.Icons.Select((icon, index) => new CollectionIconRow
                {
                    CollectionId = collection.Id,
                    IconId = icon.Id,
                    Position = index,
                    Data = SqLiteIconRepository.Pack(icon)
                }));
            }
        }

        public void SaveIcon(Icon icon, Collection collection = null)
        {
            var data = SqLiteIconRepository.Pack(icon);
            using (var db = GetDatabase())
            {
                if (collection == null)
                {
                    // An icon saved on its own (given a server id, say) changes in every collection
                    // that holds it.
                    db.CollectionIcons.Where(i => i.IconId == icon.Id).Set(i => i.Data, data).Update();
                    return;
                }
                // A new icon goes ahead of those stored before, as the collection view puts it, in
                // its order among the collection's icons: the lowest stored place of the icons after
                // it, less their count and its own. Example: C and D added ahead of A and B
                // (positions 0 and 1) get 0 - 4 and 0 - 3.
                var icons = collection.Icons ?? new Icon[0];
                var index = Array.IndexOf(icons, icon);
                var after = icons.Skip(index + 1).Select(i => i.Id).ToArray();
                var next = db.CollectionIcons.Where(i => i.CollectionId == collection.Id && after.Contains(i.IconId)).Min(i => (long?)i.Position) ?? 0;
                var position = next + index - icons.Length;
                db.CollectionIcons.InsertOrUpdate(
                    () => new CollectionIconRow
                    {
                        CollectionId = collection.Id,
                        IconId = icon.Id,
                        Position = position,
                        Data = data
                    },
                    r => new CollectionIconRow
                    {
                        Data = data
                    });
            }
        }

        public void RemoveCollection(string collectionId)
        {
            using (var db = GetDatabase())
            {
                db.CollectionIcons.Delete(i => i.CollectionId == collectionId);
                db.Collections.Delete(c => c.Id == collectionId);
            }
        }

        public void RemoveIcon(Collection collection, Icon icon)
        {
            using (var db = GetDatabase())
            {
                db.CollectionIcons.Delete(i => i.CollectionId == collection.Id && i.IconId == icon.Id);
            }
        }
    }
}
