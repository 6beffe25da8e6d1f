/*
 * The collections store (user.db) of SqLiteUserRepository: a linq2db connection with the user's
 * collections (Velvotro.Interfaces.Collection, its icons aside) and the icons each collection holds, kept as the
 * same protobuf bytes as in the icon database, in the collection's order (Position).
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.Mapping;
using Velvotro.Interfaces;

namespace Velvotro
{
    public class UserDatabase : DataConnection
    {
        private static readonly MappingSchema Mapping = new FluentMappingBuilder()
            .Entity<Collection>().HasTableName("Collections").HasPrimaryKey(c => c.Id).Ignore(c => c.Icons)
            .Build().MappingSchema;

        public UserDatabase(IDataProvider dataProvider, string connectionString)
            : base(new DataOptions().UseConnectionString(dataProvider, connectionString).UseMappingSchema(Mapping))
        {
        }

        public ITable<Collection> Collections => this.GetTable<Collection>();

        public ITable<CollectionIconRow> CollectionIcons => this.GetTable<CollectionIconRow>();
    }

    [Table("CollectionIcons")]
    public class CollectionIconRow
    {
        [PrimaryKey(0)] public string CollectionId { get; set; }
        [PrimaryKey(1)] public string IconId { get; set; }
        [Column] public long Position { get; set; }
        [Column] public byte[] Data { get; set; }
    }
}
