/*
 * Brings the icon database file up to the schema SqLiteIconRepository reads: creates the folder,
 * starts a missing file from the catalogue shipped beside the programs (Db/icons.db), creates the
 * tables when missing, and records the schema version under "dbVersion".
 */
using System;
using System.IO;
using System.Linq;
using LinqToDB;
using Velvotro.IconDataModel;

namespace Velvotro
{
    public class SqLiteIconRepositoryVersions
    {
        public const string Version = "1";

        public void CheckDatabase(string dbFullPath, string dbConnectionString)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dbFullPath));
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Db", Path.GetFileName(dbFullPath));
            if (!File.Exists(dbFullPath) && File.Exists(shipped))
            {
                File.Copy(shipped, dbFullPath);
            }
            using (var db = new SqLiteIconRepository().GetDatabase(dbConnectionString))
            {
                db.CreateTable<IconRow>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<VariableRow>(tableOptions: TableOptions.CreateIfNotExists);
                if (db.Variables.Where(v => v.Key == "dbVersion").Select(v => v.Value).FirstOrDefault() != Version)
                {
                    db.InsertOrReplace(new VariableRow { Key = "dbVersion", Value = Version });
                }
            }
        }
    }
}
