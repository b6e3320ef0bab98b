/*
 * Checks two database helpers. PostgreSQL data sources are pooled per connection string and
 * dropped when their database is invalidated. The SQLite schema saver creates, detects and deletes
 * the app's database file inside a throwaway folder.
 */
using System;
using System.Data.SQLite;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using Xunit;

namespace MelveVia.Tests.Common
{
    // The connection and database-file rules under DbBase, DbSchemaSaver and the PostgreSQL pools.
    // The schema saver is given a data source in the form DbBase writes on Windows (with the
    // long-path prefix, which the saver strips).
    public class DatabaseHelperTests
    {
        [Fact]
        public void Postgres_pools_are_shared_by_equal_connection_strings_and_rebuilt_after_invalidation()
        {
            var first = NpgsqlDataSourceCache.GetDataSource("Host=localhost;Username=u;Database=Cache1");
            // This string differs from the first in key case and names the user key User ID.
            // Getting the same instance back shows the cache treats the two as equal connection
            // settings, not as different text.
            var same = NpgsqlDataSourceCache.GetDataSource("host=localhost;User ID=u;database=Cache1");
            Assert.Same(first, same);

            // The call goes through a connection to the postgres database and names Cache1. It
            // must drop the Cache1 pool, so the next request builds a new data source.
            NpgsqlDataSourceCache.InvalidateDatabase("Host=localhost;Username=u;Database=postgres", "Cache1");

            Assert.NotSame(first, NpgsqlDataSourceCache.GetDataSource("Host=localhost;Username=u;Database=Cache1"));
        }

        [Fact]
        public void Sqlite_schema_saver_creates_and_removes_the_cache_file_of_the_app()
        {
            // A GUID-named folder keeps runs apart. The file path below is made by plain
            // concatenation, so the data folder has to end with a separator.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            var folders = new FolderContext(StorageLocation.OtherFolder, root);
            string dataFolder = folders.GetDataFolder("app");
            Directory.CreateDirectory(dataFolder);
            string file = dataFolder + "app.db3";
            var saver = new DbSchemaSaver<SQLiteConnection, SQLiteCommand>("Data Source=" + @"\\?\" + file, "app", folders);

            Assert.False(saver.DatabaseExists());
            saver.CreateDatabase();
            Assert.True(File.Exists(file));
            Assert.True(saver.DatabaseExists());

            saver.RemoveDatabase(false);
            Assert.False(File.Exists(file));
            Directory.Delete(root, true);
        }
    }
}
