/*
 * Keeps an in-memory list of icons whose SVG text lives in a LiteDB collection as
 * character-shifted NewIconData records, while the icon metadata is saved to two protobuf index
 * files. On first load, the shipped database files, or else another profile's, are copied into
 * place. The index file then rebuilds the Icons list with categories, and the search index fills
 * in subcategories, names and tags by table position. PerformPreSaveOperations rebuilds those
 * string tables and rewrites every icon's positions, so it has to run before the index files are
 * written. SVG text is read per icon on demand through GetIconData, while Add, Save and DeleteIcon
 * change records under the base class write lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Velvotro.Core.Model;
using LiteDB;
using ProtoBuf;

namespace Velvotro.Repository
{
    /// <summary>
    /// Raised by GetIconData when LiteDB fails with an InvalidCastException while reading an icon
    /// record; the protected constructor serves [Serializable] deserialization.
    /// </summary>
    [Serializable]
    public class DatabaseCorruptedException : Exception
    {
        public DatabaseCorruptedException()
        {
        }

        public DatabaseCorruptedException(string message) : base(message)
        {
        }

        public DatabaseCorruptedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DatabaseCorruptedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Protobuf identifies members by field number, so IdIndex keeps number 1 even though obsolete
    /// and Collections has to keep number 2.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class NewCollectionsData
    {
        [ProtoMember(1)] [Obsolete] public int IdIndex = int.MaxValue;

        [ProtoMember(2)] public List<Collection> Collections { get; set; } = new List<Collection>();
    }

    /// <summary>
    /// Stored form of one icon in LiteDB: Id is the record key, and both SVG strings are held with
    /// the opening svg tag text stripped and every character shifted up by Item.
    /// </summary>
    public class NewIconData
    {
        private const string SvgStarter = @"<svg xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink""";
        public string Id { get; set; }
        public string Svg { get; set; }
        public string SvgS { get; set; }

        public NewIconData()
        {
        }

        /// <summary>
        /// A null Svg or SvgS stays null in the stored form.
        /// </summary>
        public NewIconData(Icon icon)
        {
            Id = icon.Id;
            Svg = Encrypt(icon.Svg);
            SvgS = Encrypt(icon.SvgS);
        }

        /// <summary>
        /// Compares the stored forms field by field so Save can skip an update when nothing
        /// changed; data must not be null.
        /// </summary>
        public bool Equals(NewIconData data)
        {
            return data.Id == Id && data.Svg == Svg && data.SvgS == SvgS;
        }

        /// <summary>
        /// Removes '&lt;svg' and the two namespace attributes, then shifts each character up by
        /// Item. For example, an opening tag with both namespaces and a viewBox is reduced to the
        /// text from ' viewBox' on, and then 'a' becomes 'f'. Replace removes every match in the
        /// string, not only the first.
        /// </summary>
        public static string Encrypt(string str)
        {
            str = str?.Replace("<svg", "")
                .Replace(@" xmlns=""http://www.w3.org/2000/svg""", "")
                .Replace(@" xmlns:xlink=""http://www.w3.org/1999/xlink""", "");
            return Crypt(str, Item);
        }

        /// <summary>
        /// Shifts each character down by Item and puts SvgStarter in front, which restores the
        /// '&lt;svg' and both namespace attributes that Encrypt stripped.
        /// </summary>
        public static string Decrypt(string str)
        {
            if (str == null)
                return null;
            return str.Aggregate(new System.Text.StringBuilder(SvgStarter),
                (x, y) => x.Append((char) (y - Item))).ToString();
        }

        /// <summary>
        /// Adds change to every character code, so a negative change undoes a positive one; null
        /// passes through as null.
        /// </summary>
        public static string Crypt(string str, int change)
        {
            if (str == null)
                return null;
            return str.Aggregate(new System.Text.StringBuilder(), (x, y) => x.Append((char) (y + change))).ToString();
        }

        /// <summary>
        /// Shift used by both Encrypt and Decrypt; records written with one value decode wrongly
        /// under another.
        /// </summary>
        public static int Item = 5;
    }

    public static class NewIconDataExtensions
    {
        /// <summary>
        /// A record counts as empty when either SVG string is missing.
        /// </summary>
        public static bool IsEmpty(NewIconData data)
        {
            return data.Svg == null || data.SvgS == null;
        }
    }

    public class NewIconsRepository : NewRepositoryBase
    {
        private const string DefaultIconsIndexDbFileName = "FullIconsIndex.ldb";
        private const string DefaultIconsSearchIndexDbFileName = "FullIconsSearchIndex.ldb";
        private const string DefaultIconsDbFileName = "FullIcons.ldb";

        /// <summary>
        /// Rebuilt from the index file by LoadIconsIndex; the order of this list sets the order of
        /// _data.IconIndex on save.
        /// </summary>
        public List<Icon> Icons { get; set; } = new List<Icon>(125000);

        /// <summary>
        /// Holds the revision, the category table and per-icon index entries; it is null until
        /// LoadIconsIndex runs, and SaveIconsIndex does nothing while it is null.
        /// </summary>
        public NewRepositoryData _data;
        /// <summary>
        /// Subcategory and tag/name tables plus each icon's search entry, keyed by icon Id.
        /// </summary>
        public IconsSearchIndex _searchIndex;

        public NewIconsRepository(string indexDbName = DefaultIconsIndexDbFileName,
            string searchIndexDbName = DefaultIconsSearchIndexDbFileName, string iconsDbName = DefaultIconsDbFileName)
            : base(indexDbName, searchIndexDbName, iconsDbName)
        {
        }

        /// <summary>
        /// The lock is released before GetIconData because that method takes the same read lock,
        /// and ReaderWriterLockSlim by default throws on recursive entry. Returns null when no icon
        /// matches.
        /// </summary>
        public Icon GetIcon(string iconID)
        {
            Icon i;
            LockSlim.EnterReadLock();
            try
            {
                i = Icons.FirstOrDefault(x => x.Id == iconID);
            }
            finally
            {
                LockSlim.ExitReadLock();
            }

            GetIconData(i);

            return i;
        }

        public void Add(Icon icon)
        {
            LockSlim.EnterWriteLock();
            try
            {
                var collection = DB.GetCollection<NewIconData>();
                // Deleting first lets Insert succeed when a record with this Id already exists;
                // the list is cleaned the same way so it keeps one icon per Id.
                collection.Delete(icon.Id);
                collection.Insert(new NewIconData(icon));

                Icons.RemoveAll(x => x.Id == icon.Id);
                Icons.Add(icon);
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Writes only the database record, inserting it when new and updating it when any stored
        /// field differs; the Icons list is left unchanged.
        /// </summary>
        public void Save(Icon icon)
        {
            LockSlim.EnterWriteLock();
            try
            {
                var collection = DB.GetCollection<NewIconData>();
                var existing = collection.FindById(icon.Id);
                var newIconData = new NewIconData(icon);

                if (existing == null)
                {
                    collection.Insert(newIconData);
                    return;
                }

                if (!existing.Equals(newIconData))
                    collection.Update(newIconData);
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the record and the first list entry with that Id; an unknown Id changes nothing
        /// in the list.
        /// </summary>
        public void DeleteIcon(string iconID)
        {
            LockSlim.EnterWriteLock();
            try
            {
                DB.GetCollection<NewIconData>().Delete(iconID);
                var icon = Icons.FirstOrDefault(x => x.Id == iconID);
                if (icon != null)
                    Icons.Remove(icon);
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Both revision accessors need _data, which exists only after LoadIconsIndex or
        /// PerformPreSaveOperations.
        /// </summary>
        public void SetRevision(int revision)
        {
            _data.Revision = revision;
        }

        public int GetRevision()
        {
            return _data.Revision;
        }

        /// <summary>
        /// Rebuilds the string tables and positions from the current Icons list, then writes _data;
        /// before any load it returns without writing.
        /// </summary>
        public override void SaveIconsIndex()
        {
            if (_data == null)
                return;

            PerformPreSaveOperations();

            SaveIconsIndex(_data);
        }

        /// <summary>
        /// Collects distinct categories, distinct subcategories, and tags and names combined, on
        /// three pool tasks, then stores in each icon the positions of its values in those arrays.
        /// Example: with categories ['A','B'], an icon in 'B' gets CategoryNumber 1, and an icon
        /// with no category gets -1, which loading maps back to null.
        /// </summary>
        public void PerformPreSaveOperations()
        {
            var categoriesTask =
                Task.Run(() => Icons.Select(x => x.Category).Where(x => x != null).Distinct().ToArray());
            var subCategoriesTask =
                Task.Run(() => Icons.Select(x => x.SubCategory).Where(x => x != null).Distinct().ToArray());
            // Tags and names share one table, so a word used both as a tag and as a name is stored
            // once.
            var tagsAndNamesTask = Task.Run(() => Icons.Where(x => x.Tags != null).SelectMany(x => x.Tags)
                .Concat(Icons.Select(i => i.Name)).Where(x => x != null).Distinct().ToArray());

            // All three tables have to be complete before any icon is numbered against them.
            Task.WhenAll(categoriesTask, subCategoriesTask, tagsAndNamesTask).Wait();
            var categories = categoriesTask.Result;
            var subcategories = subCategoriesTask.Result;
            var tagsAndNames = tagsAndNamesTask.Result;

            Parallel.ForEach(Icons, icon =>
            {
                icon.IconIndex.CategoryNumber = Array.IndexOf(categories, icon.Category);
                // Stored as a short, so a subcategory position holds values up to 32767.
                icon.SearchIndex.SubCategory = (short) Array.IndexOf(subcategories, icon.SubCategory);
                icon.SearchIndex.Name = Array.IndexOf(tagsAndNames, icon.Name);
                // Null tags are not in the table, so they get -1 and are dropped from the stored
                // list.
                icon.SearchIndex.Tags =
                    icon.Tags?.Select(x => Array.IndexOf(tagsAndNames, x)).Where(x => x != -1).ToArray();
            });

            if (_data == null)
                _data = new NewRepositoryData();
            if (_searchIndex == null)
                _searchIndex = new IconsSearchIndex();

            _data.Categories = categories;
            // Index entries follow the current order of Icons.
            _data.IconIndex = Icons.Select(x => x.IconIndex).ToArray();

            _searchIndex.SubCategories = subcategories;
            _searchIndex.TagsAndNames = tagsAndNames;
            // Icon Ids must be unique here, since ToDictionary throws on a repeated key.
            _searchIndex.Index = Icons.ToDictionary(x => x.Id, x => x.SearchIndex);
        }

        /// <summary>
        /// Writes _searchIndex as last built by PerformPreSaveOperations, so SaveIconsIndex has to
        /// run first to refresh it.
        /// </summary>
        public override void SaveIconsSearchIndex()
        {
            if (_data == null)
                return;
            SaveIconsSearchIndex(_searchIndex);
        }

        /// <summary>
        /// Runs only while _data is null. Shipped files are copied first, then another profile's
        /// files if any are still missing, and only then is the database opened, because these
        /// copies target the same paths that the database and index reads open. The search index is
        /// then loaded on a pool thread.
        /// </summary>
        public override async Task LoadIconsIndex()
        {
            if (_data == null)
            {
                MovePredefinedDBIfExists();
                MoveDbFromOtherUserIfNeeded();
                _data = LoadIconsIndex<NewRepositoryData>() ?? new NewRepositoryData();

                // With Categories ['A','B'], CategoryNumber 1 gives 'B', while -1 or 2 gives null.
                Icons = new List<Icon>(_data.IconIndex.Select(x => new Icon(x) {Category = x.CategoryNumber > -1 && x.CategoryNumber < _data.Categories.Length ? _data.Categories[x.CategoryNumber] : null}));

                await Task.Delay(500);

                await Task.Run(() => LoadIconsSearchIndex());
            }
        }

        /// <summary>
        /// Matches search entries to icons by Id and resolves subcategory, name and tags by table
        /// position, skipping positions outside the tables. Icons without an entry get a new
        /// IconSearchData, because PerformPreSaveOperations writes into each icon's SearchIndex.
        /// </summary>
        public override void LoadIconsSearchIndex()
        {
            _searchIndex = LoadIconsSearchIndex<IconsSearchIndex>() ?? new IconsSearchIndex();

            for (var i = 0; i < Icons.Count; i++)
            {
                var icon = Icons[i];
                IconSearchData indexData;
                if (_searchIndex.Index.TryGetValue(icon.Id, out indexData))
                {
                    icon.SearchIndex = indexData;
                    if (indexData.SubCategory > -1 && indexData.SubCategory < _searchIndex.SubCategories.Length)
                        icon.SubCategory = _searchIndex.SubCategories[indexData.SubCategory];
                    if (indexData.Name > -1 && indexData.Name < _searchIndex.TagsAndNames.Length)
                        icon.Name = _searchIndex.TagsAndNames[indexData.Name];
                    // Tags is replaced even when the entry has none, which leaves it null.
                    icon.Tags = indexData.Tags?.Where(x => x > -1 && x < _searchIndex.TagsAndNames.Length).Select(x => _searchIndex.TagsAndNames[x])
                        .ToArray();
                }
                else
                {
                    icon.SearchIndex = new IconSearchData();
                }
            }
        }

        /// <summary>
        /// Copies each of the three files shipped beside the assembly into the database directory
        /// when the local copy is missing, older than the shipped one, or smaller than a byte size
        /// (209715200 for the icons database, 5242880 for each index); copy failures are ignored.
        /// </summary>
        private void MovePredefinedDBIfExists()
        {
            // CodeBase is a URI, so it goes through Uri.LocalPath to become a folder path.
            var assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            var shippedIconsFile = new FileInfo(Path.Combine(assemblyFolder, _iconsDbName));
            if (shippedIconsFile.Exists)
            {
                var preInstalledIconDataFile = new FileInfo(IconsDbFilePath);

                if (!preInstalledIconDataFile.Exists || preInstalledIconDataFile.LastWriteTimeUtc < shippedIconsFile.LastWriteTimeUtc ||
                    preInstalledIconDataFile.Length < 209715200)
                    try
                    {
                        File.Copy(shippedIconsFile.FullName, preInstalledIconDataFile.FullName, true);
                    }
                    catch
                    {
                        // ignored
                    }
            }

            var shippedIndexFile = new FileInfo(Path.Combine(assemblyFolder, _indexFileName));
            if (shippedIndexFile.Exists)
            {
                var preInstalledIndexFile = new FileInfo(IconsIndexDbFilePath);
                if (!preInstalledIndexFile.Exists || preInstalledIndexFile.LastWriteTimeUtc <  shippedIndexFile.LastWriteTimeUtc ||
                    preInstalledIndexFile.Length < 5242880)
                    try
                    {
                        File.Copy(shippedIndexFile.FullName, preInstalledIndexFile.FullName, true);
                    }
                    catch
                    {
                        // ignored
                    }
            }

            var shippedSearchIndexFile = new FileInfo(Path.Combine(assemblyFolder, _searchIndexFileName));
            if (shippedSearchIndexFile.Exists)
            {
                var preInstalledSearchIndex = new FileInfo(IconsSearchIndexDbFilePath);
                if (!preInstalledSearchIndex.Exists || preInstalledSearchIndex.LastWriteTimeUtc <  shippedSearchIndexFile.LastWriteTimeUtc ||
                    preInstalledSearchIndex.Length < 5242880)
                    try
                    {
                        File.Copy(shippedSearchIndexFile.FullName, preInstalledSearchIndex.FullName, true);
                    }
                    catch
                    {
                        // ignored
                    }
            }
        }

        /// <summary>
        /// When any of the three local files is missing, scans the folders beside the user profile
        /// folder for one that holds all three under the relative data path. It copies those files
        /// and stops at the first such folder; folders with only some of the files are passed over.
        /// </summary>
        private void MoveDbFromOtherUserIfNeeded()
        {
            // Parent of the user profile folder; its subfolders are the ones scanned.
            var driveRootDir = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            var iconsDbFile = new FileInfo(IconsDbFilePath);
            var indexDbFile = new FileInfo(IconsIndexDbFilePath);
            var searchIndexDbFile = new FileInfo(IconsSearchIndexDbFilePath);
            if (!iconsDbFile.Exists || !indexDbFile.Exists || !searchIndexDbFile.Exists)
                try
                {
                    var dirs = Directory.GetDirectories(driveRootDir);
                    foreach (var dir in dirs)
                        try
                        {
                            var dirPath = Path.Combine(dir, @"AppData\Local\Velvotro\Pichon\Db");
                            var dbFile = Path.Combine(dirPath, _iconsDbName);
                            var indexFile = Path.Combine(dirPath, _indexFileName);
                            var searchIndexFile = Path.Combine(dirPath, _searchIndexFileName);
                            if (File.Exists(indexFile) && File.Exists(dbFile) && File.Exists(searchIndexFile))
                            {
                                File.Copy(dbFile, iconsDbFile.FullName, true);
                                File.Copy(indexFile, indexDbFile.FullName, true);
                                File.Copy(searchIndexFile, searchIndexDbFile.FullName, true);
                                break;
                            }
                        }
                        catch
                        {
                            // a partial copy leaves no index, so the next profile or the sync rebuilds the database
                            File.Delete(indexDbFile.FullName);
                        }
                }
                catch
                {
                    // ignored
                }
        }

        /// <summary>
        /// Clearing _data lets a later LoadIconsIndex run its load again, which RecoverDatabase
        /// relies on.
        /// </summary>
        public override void Dispose()
        {
            _data = null;
            base.Dispose();
        }
    }
}
