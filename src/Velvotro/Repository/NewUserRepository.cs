/*
 * Keeps the user's icon collections in memory and stores their icon records in a LiteDB database
 * held by the base repository, wrapping every database change in the shared write lock.
 * LoadIconsIndex must run before the collection methods, because it fills the in-memory data they
 * read and change; SaveIconsIndex writes that data back. Removing a collection or an icon first
 * updates the in-memory lists and then deletes the matching icon records by Id. SaveIcons inserts
 * or updates records, and after a LiteDB error it deletes the database file, reloads and tries
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using LiteDB;
using ProtoBuf;

namespace Velvotro.Repository {
    public class NewUserRepository : NewRepositoryBase, IUserRepository {
        /// <summary>
        /// Null until LoadIconsIndex runs and null again after Dispose, so the collection methods
        /// only work between those two calls.
        /// </summary>
        private NewCollectionsData _data;

        private const string UserIconsIndexDbFileName = "NewUserIconsIndex.ldb";
        private const string UserIconsSearchIndexDbFileName = "NewUserIconsSearchIndex.ldb";
        private const string UserIconsDbFileName = "NewUserIcons.ldb";
        public NewUserRepository()
            : base(UserIconsIndexDbFileName, UserIconsSearchIndexDbFileName, UserIconsDbFileName) {

        }

        public Collection GetCollection(string collectionId) {
            return _data.Collections.FirstOrDefault(x => x.Id == collectionId);
        }

        public IEnumerable<Collection> GetCollections() {
            return _data.Collections;
        }

        /// <summary>
        /// The in-memory list is changed without taking the lock; only the database deletes, one
        /// per icon Id, run under the write lock.
        /// </summary>
        public void RemoveCollection(Collection collection) {
            _data.Collections.Remove(collection);

            LockSlim.EnterWriteLock();

            try {
                var iconCollection = DB.GetCollection<NewIconData>();

                foreach (var icon in collection.Icons) {
                    iconCollection.Delete(icon.Id);
                }
            } finally {
                LockSlim.ExitWriteLock();
            }
        }

        public void RemoveIcon(Collection collection, Icon icon) {
            if (collection == null || icon == null) {
                return;
            }

            collection.Icons.Remove(icon);

            LockSlim.EnterWriteLock();

            try {
                var iconCollection = DB.GetCollection<NewIconData>();

                iconCollection.Delete(icon.Id);
            } finally {
                LockSlim.ExitWriteLock();
            }
        }

        public void SaveCollection(Collection collection) {
            // Contains decides what counts as a duplicate, so a collection that is already present
            // is not added a second time.
            if (collection == null || _data.Collections.Contains(collection)) {
                return;
            }

            _data.Collections.Add(collection);
        }


        public void SaveIcons(List<Icon> icons) {
            var dbMustBeRebuilt = false;

            LockSlim.EnterWriteLock();

            try {
                var dbIcons = DB.GetCollection<NewIconData>();

                foreach (var i in icons) {

                    // An icon is written only when it has no record yet or its record differs by
                    // NewIconData.Equals, so icons that have not changed cause no database write.
                    var existingIcon = dbIcons.FindById(i.Id);
                    var newIcon = new NewIconData(i);

                    if (existingIcon == null) {
                        dbIcons.Insert(newIcon);
                    } else if (!existingIcon.Equals(newIcon)) {
                        dbIcons.Update(newIcon);
                    }
                }
            } catch (LiteException) {

                // After a LiteDB error the database is closed and its file deleted; if this
                // cleanup fails, the error is logged and rethrown, and the finally block still
                // releases the lock.
                try {
                    DB.Dispose();

                    DB = null;

                    File.Delete(IconsDbFilePath);

                    dbMustBeRebuilt = true;
                } catch (Exception ex) {
                    Console.WriteLine(ex);
                    throw;
                }
            } finally {

                LockSlim.ExitWriteLock();
            }

            // The retry runs after the lock has been released, because SaveIcons takes the write
            // lock again; LoadIconsIndex reloads the collections data, and the second call saves
            // every icon again.
            if (dbMustBeRebuilt) {

                LoadIconsIndex();

                SaveIcons(icons);
            }
        }

        public override void SaveIconsSearchIndex() {
            // do nothing here, as we don't store the icon search index on the disk any more
        }

        public override Task LoadIconsIndex() {
            MoveOldDbIfExists();

            _data = LoadIconsIndex<NewCollectionsData>() ?? new NewCollectionsData();

            return Task.CompletedTask;
        }

        public override void LoadIconsSearchIndex() {
            // do nothing here, as we don't store the icon search index on the disk any more
        }

        public override void SaveIconsIndex() {
            SaveIconsIndex(_data);
        }

        /// <summary>
        /// Copies the icons database and the index file from an older application-data folder when
        /// the current file is missing or was written earlier, then deletes the old file; any copy
        /// or delete error is ignored.
        /// </summary>
        private void MoveOldDbIfExists() {
            var oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "Pichon", "Db");
            var oldIconsFile = new FileInfo(Path.Combine(oldPath, _iconsDbName));

            if (oldIconsFile.Exists) {
                var newFile = new FileInfo(IconsDbFilePath);

                if (!newFile.Exists || newFile.LastWriteTimeUtc < oldIconsFile.LastWriteTimeUtc) {
                    try {
                        File.Copy(oldIconsFile.FullName, newFile.FullName, true);

                        File.Delete(oldIconsFile.FullName);
                    } catch {
                        // ignored
                    }
                }
            }

            var oldIndexFile = new FileInfo(Path.Combine(oldPath, _indexFileName));

            if (oldIndexFile.Exists) {

                var newFile = new FileInfo(IconsIndexDbFilePath);

                if (!newFile.Exists || newFile.LastWriteTimeUtc < oldIndexFile.LastWriteTimeUtc) {
                    try {
                        File.Copy(oldIndexFile.FullName, newFile.FullName, true);

                        File.Delete(oldIndexFile.FullName);
                    } catch {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Drops the in-memory collections before the base class disposes its own resources.
        /// </summary>
        public override void Dispose() {
            _data = null;

            base.Dispose();
        }
    }
}
