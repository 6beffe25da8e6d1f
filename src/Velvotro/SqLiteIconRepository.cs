/*
 * Stores icons in a SQLite database, one row per ID, with platform, category and popularity
 * columns beside a protobuf copy of the whole icon in Data. Every public method opens its own
 * connection through the inherited GetDatabase, which checks the database first, and disposes it
 * before returning. Queries filter on the columns and rebuild Icon objects through Unpack, while
 * Save writes through Pack. A variables table holds the schema version and a revision counter.
 */
using System.IO;
using System.Linq;
using Velvotro.Interfaces;
using Velvotro.IconDataModel;
using LinqToDB;
using LinqToDB.DataProvider.SQLite;
using NLog;

namespace Velvotro
{
    public class SqLiteIconRepository : SqLiteRepository<IconDatabase>, IIconRepository
    {
        public override string GetDatabaseFileName() => "icons.db";

        /// <summary>
        /// Returns each distinct category for the platform once, by grouping the category values
        /// and taking one per group. Platform is matched by its enum name, as Save stores it.
        /// </summary>
        public string[] GetCategories(PlatformType platform)
        {
            using (var db = GetDatabase())
            {
                return (
                    from i in db.Icons
                    where i.Platform == platform.ToString()
                    select i.Category into c
                    group c by c into g
                    select g.First()
                ).ToArray();
            }
        }

        /// <summary>
        /// The base GetDatabase calls this before every connection it opens.
        /// </summary>
        public override void CheckDatabase(string dbFullPath, string dbConnectionString)
        {
            RepositoryVersions.CheckDatabase(dbFullPath, dbConnectionString);
        }

        public Icon GetIcon(int iconID)
        {
            using (var db = GetDatabase())
            {
                // Null when no row has this ID, while a row whose Data fails to deserialize yields
                // an empty Icon.
                return db.Icons.Where(i => i.ID == iconID).Select(i => Unpack(i.Data)).SingleOrDefault();
            }
        }

        public void DeleteIcon(int iconID)
        {
            using (var db = GetDatabase())
            {
                db.Icons.Delete(i => i.ID == iconID);
            }
        }

        public override string GetVersion()
        {
            using (var db = GetDatabase())
            {
                return db.Variables.Where(v => v.Key == "dbVersion").FirstOrDefault()?.Value;
            }
        }

        public SqLiteIconRepositoryVersions RepositoryVersions { get; private set; } = new SqLiteIconRepositoryVersions();

        /// <summary>
        /// Zero or negative skip or take, including the -1 defaults, leave that step out: (p, 20)
        /// returns all but the 20 most popular, and (p, 0, 10) returns the top 10.
        /// </summary>
        public Icon[] GetIconsByPopularity(PlatformType platformType, int skip = -1, int take = -1)
        {
            string platform = platformType.ToString();

            using (var db = GetDatabase())
            {
                var query = (
                    from i in db.Icons.OrderByDescending(i => i.Popularity)
                    where i.Platform == platform
                    select Unpack(i.Data)
                );
                if (skip>0)
                {
                    query = query.Skip(skip);
                }

                if (take>0)
                {
                    query = query.Take(take);
                }
                return query.ToArray();
            }
        }
        public Icon[] GetIcons()
        {
            using (var db = GetDatabase())
            {
                return (
                    from i in db.Icons select Unpack(i.Data)
                ).ToArray();
            }
        }

        public override IconDatabase GetDatabase(string dbConnectionString)
        {
            var dataProvider = SQLiteTools.GetDataProvider(SQLiteProvider.Microsoft);
            return new IconDatabase(dataProvider, dbConnectionString);
        }

        public void Save(Icon icon)
        {
            using (var db = GetDatabase())
            {
                // Inserts a row keyed by OriginId cast to int, or updates the other columns when
                // that key exists. The update setter leaves ID unchanged.
                db.Icons.InsertOrUpdate(
                    () => new IconRow
                    {
                        ID = (int) icon.OriginId,
                        Category = icon.Category,
                        Platform = icon.Platform.ToString(),
                        Popularity = icon.Popularity,
                        Data = Pack(icon)
                    },
                    r => new IconRow
                    {
                        Category = icon.Category,
                        Platform = icon.Platform.ToString(),
                        Popularity = icon.Popularity,
                        Data = Pack(icon)
                    });
            }
        }

        internal static byte[] Pack(Icon icon)
        {
            using (var ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, icon);
                return ms.ToArray();
            }
        }

        internal static Icon Unpack(byte[] data)
        {
            try
            {
                // Any failure, such as corrupt or truncated bytes, gives a default Icon, so
                // listings hold a placeholder instead of throwing.
                using (var ms = new MemoryStream(data))
                {
                    return ProtoBuf.Serializer.Deserialize<Icon>(ms);
                }
            }
            catch (System.Exception)
            {
                return new Icon();
            }
        }

        public int GetRevision()
        {
            using (var db = GetDatabase())
            {
                // A missing revision counts as 0, and a non-integer stored value makes int.Parse
                // throw.
                return int.Parse(db.Variables.Where(v => v.Key == "revision").FirstOrDefault()?.Value ?? "0");
            }
        }

        public void SetRevision(int revision)
        {
            using (var db = GetDatabase())
            {
                // Upserts the row keyed "revision", overwriting only its Value.
                db.Variables.InsertOrUpdate(
                    () => new VariableRow
                    {
                        Key = "revision",
                        Value = revision.ToString()
                    },
                    v => new VariableRow
                    {
                        Value = revision.ToString()
                    });
            }
        }
    }
}
