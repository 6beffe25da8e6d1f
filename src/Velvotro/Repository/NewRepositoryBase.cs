/*
 * Defines the protobuf shapes of the index and search index files and a base class that owns their
 * paths, the LiteDB database and one ReaderWriterLockSlim. Derived repositories call the protected
 * generic load and save helpers. The index load also opens the database, so it has to run before
 * GetIconData reads SVG records. Failures to read or write files are swallowed and appear only as
 * default results, while a cast failure in the database becomes DatabaseCorruptedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velvotro.Core.Model;
using LiteDB;
using ProtoBuf;

namespace Velvotro.Repository
{
    /// <summary>
    /// Contents of the index file; each IconIndex entry refers to Categories by position.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class NewRepositoryData
    {
        [ProtoMember(1)] public int Revision { get; set; }

        [ProtoMember(2)] public IconIndexData[] IconIndex { get; set; } = new IconIndexData[0];

        [ProtoMember(3)] public string[] Categories { get; set; } = new string[0];
    }

    [Serializable()]
    [ProtoContract]
    public class OldRepositoryData
    {
        [ProtoMember(1)] public int Revision { get; set; }

        [ProtoMember(2)] public System.Collections.Generic.List<Icon> Icons { get; set; } = new System.Collections.Generic.List<Icon>();
    }

    /// <summary>
    /// Contents of the search index file; Index maps an icon Id to an entry whose subcategory, name
    /// and tag numbers point into SubCategories and TagsAndNames.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class IconsSearchIndex
    {
        [ProtoMember(1)] public int Revision { get; set; }

        [ProtoMember(2)] public System.Collections.Generic.Dictionary<string, IconSearchData> Index { get; set; } = new System.Collections.Generic.Dictionary<string, IconSearchData>();

        [ProtoMember(3)] public string[] SubCategories { get; set; } = new string[0];

        [ProtoMember(4)] public string[] TagsAndNames { get; set; } = new string[0];
    }

    public abstract class NewRepositoryBase : IDisposable
    {
        protected readonly string _searchIndexFileName;
        protected readonly string _indexFileName;
        protected readonly string _iconsDbName;

        protected NewRepositoryBase(string indexFileName, string searchIndexFileName, string iconsDbName)
        {
            _indexFileName = indexFileName;
            _searchIndexFileName = searchIndexFileName;
            _iconsDbName = iconsDbName;
        }

        protected static string GetDbDir()
        {
            return Velvotro.Core.Icons8Core.FileSystem.GetDataBaseDirectory().FullName;
        }

        /// <summary>
        /// Each path is recomputed from GetDbDir on every access.
        /// </summary>
        protected string IconsIndexDbFilePath => Path.Combine(GetDbDir(), _indexFileName);

        protected string IconsSearchIndexDbFilePath => Path.Combine(GetDbDir(), _searchIndexFileName);

        protected string IconsDbFilePath => Path.Combine(GetDbDir(), _iconsDbName);

        public LiteDatabase DB { get; set; }

        protected ILiteCollection<NewIconData> IconDatas { get; set; }

        /// <summary>
        /// Guards database access and index file writes; it allows no recursive entry, so a method
        /// holding it must not call another that takes it.
        /// </summary>
        protected readonly ReaderWriterLockSlim LockSlim = new ReaderWriterLockSlim();


        /// <summary>
        /// FileMode.Create truncates an existing file before writing, and errors are swallowed, so
        /// callers get no sign that the write failed.
        /// </summary>
        protected void SaveIconsIndex<T>(T data)
        {
            LockSlim.EnterWriteLock();
            try
            {
                using (var fs = new FileStream(IconsIndexDbFilePath, FileMode.Create, FileAccess.Write,
                    FileShare.Read))
                {
                    Serializer.Serialize(fs, data);
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same steps as SaveIconsIndex&lt;T&gt;, but for the search index path.
        /// </summary>
        protected void SaveIconsSearchIndex<T>(T data)
        {
            LockSlim.EnterWriteLock();
            try
            {
                using (var fs = new FileStream(IconsSearchIndexDbFilePath, FileMode.Create, FileAccess.Write,
                    FileShare.Read))
                {
                    Serializer.Serialize(fs, data);
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }

        public abstract void SaveIconsIndex();
        public abstract void SaveIconsSearchIndex();
        public abstract Task LoadIconsIndex();
        public abstract void LoadIconsSearchIndex();

        /// <summary>
        /// Opens the database and its icon collection, then reads the index file. It returns
        /// default both when a database is already open and when the file is missing or unreadable;
        /// NewIconsRepository replaces that result with an empty NewRepositoryData.
        /// </summary>
        protected T LoadIconsIndex<T>()
        {
            if (DB != null)
                return default(T);

            DB = new LiteDatabase(new ConnectionString
            {
                Filename = IconsDbFilePath,
                Connection = ConnectionType.Direct
            });
            IconDatas = DB.GetCollection<NewIconData>();
            IconDatas.Count();

            try
            {
                if (!File.Exists(IconsIndexDbFilePath))
                    return default (T);
                using (var fs = new FileStream(IconsIndexDbFilePath, FileMode.Open, FileAccess.Read,
                    FileShare.Read, 4096, FileOptions.Asynchronous))
                {
                    return Serializer.Deserialize<T>(fs);
                }
            }
            catch
            {
                // ignored
            }

            return default (T);
        }

        /// <summary>
        /// Returns default when the file is missing or cannot be deserialized.
        /// </summary>
        protected T LoadIconsSearchIndex<T>()
        {
            try
            {
                if (!File.Exists(IconsSearchIndexDbFilePath))
                    return default (T);
                using (var fs = new FileStream(IconsSearchIndexDbFilePath, FileMode.Open, FileAccess.Read,
                    FileShare.Read, 4096, FileOptions.Asynchronous))
                {
                    return Serializer.Deserialize<T>(fs);
                }
            }
            catch
            {
                // ignored
            }

            return default (T);
        }

        /// <summary>
        /// Closes the database, deletes all three files, then runs the derived LoadIconsIndex; a
        /// failed delete propagates and skips the reload. File.Delete does not throw for a file
        /// that is already absent.
        /// </summary>
        public void RecoverDatabase()
        {
            Dispose();
            // Clearing DB lets LoadIconsIndex<T> open a new database instead of returning early.
            DB = null;
            try
            {
                File.Delete(IconsSearchIndexDbFilePath);
                File.Delete(IconsIndexDbFilePath);
                File.Delete(IconsDbFilePath);
            }
            catch
            {
                // a database that can't be deleted is not reloaded as if recovered
                throw;
            }
            
            LoadIconsIndex();
        }

        /// <summary>
        /// Fills Svg and SvgS from the database record for an icon not yet loaded, restoring the
        /// svg opening through Decrypt. A missing record only prints a warning. Access, I/O, memory
        /// and other failures leave the icon unchanged, and only a cast failure surfaces, as
        /// DatabaseCorruptedException.
        /// </summary>
        public void GetIconData(Icon icon)
        {
            if (icon == null || icon.IsSvgDataLoaded)
                return;

            LockSlim.EnterReadLock();
            try
            {
                var iconData = IconDatas.FindById(icon.Id);
                if (iconData == null)
                {
                    Console.WriteLine("Warning: Icon not found");
                    return;
                }

                icon.Svg = NewIconData.Decrypt(iconData.Svg);
                icon.SvgS = NewIconData.Decrypt(iconData.SvgS);
            }
            catch (InvalidCastException e)
            {
                throw new DatabaseCorruptedException("LiteDB fail", e);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            catch (OutOfMemoryException)
            {
            }
            catch
            {
                // ignored
            }
            finally
            {
                LockSlim.ExitReadLock();
            }
        }

        public virtual void Dispose()
        {
            // The write lock waits for readers to leave, so no reader is inside a database call
            // while it closes.
            LockSlim.EnterWriteLock();
            try
            {
                DB?.Dispose();
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }
    }
}
