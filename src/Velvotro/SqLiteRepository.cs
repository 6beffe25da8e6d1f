/*
 * Base for SQLite repositories: subclasses name the database file and build the typed connection,
 * and GetDatabase joins them by building the path under the user profile, running CheckDatabase on
 * it, then opening the connection.
 */
using System;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;

namespace Velvotro
{
    public abstract class SqLiteRepository<DatabaseType> where DatabaseType: DataConnection
    {
        public abstract string GetDatabaseFileName();
        public abstract void CheckDatabase(string dbFullPath, string dbConnectionString);
        public abstract string GetVersion();
        public abstract DatabaseType GetDatabase(string dbConnectionString);

        protected DatabaseType GetDatabase()
        {
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var iconDataPath = @"\AppData\Roaming\Velvotro\Db";
            var fileName = GetDatabaseFileName();
            //C:\Users\user\AppData\Roaming\Velvotro\DB\icons.db
            var sqlitePath = $"{userProfile}{iconDataPath}\\{fileName}";
            // SQLite opens the file natively, where Mono's MONO_IOMAP maps no backslashes.
            sqlitePath = sqlitePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);

            var connection = $"Data Source={sqlitePath}";

            // Runs on each call, so every repository operation checks the database before it gets
            // a connection.
            CheckDatabase(sqlitePath, connection);

            return GetDatabase(connection);
        }
    }
}
