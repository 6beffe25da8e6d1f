/*
 * The icon database (icons.db) of SqLiteIconRepository: a linq2db connection with its two tables.
 * Icons keeps each icon as protobuf bytes (Data) beside the columns it is queried by; Variables
 * keeps named values such as "dbVersion" and "revision".
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.Mapping;

namespace Velvotro.IconDataModel
{
    public class IconDatabase : DataConnection
    {
        public IconDatabase(IDataProvider dataProvider, string connectionString)
            : base(new DataOptions().UseConnectionString(dataProvider, connectionString))
        {
        }

        public ITable<IconRow> Icons => this.GetTable<IconRow>();

        public ITable<VariableRow> Variables => this.GetTable<VariableRow>();
    }

    [Table("Icons")]
    public class IconRow
    {
        [PrimaryKey] public int ID { get; set; }
        [Column] public string Category { get; set; }
        [Column] public string Platform { get; set; }
        [Column] public long Popularity { get; set; }
        [Column] public byte[] Data { get; set; }
    }

    [Table("Variables")]
    public class VariableRow
    {
        [PrimaryKey] public string Key { get; set; }
        [Column] public string Value { get; set; }
    }
}
