/*
 * Builds a SQLite-backed dictionary for scan data. It rejects a null configuration and an empty
 * id, falls back to the element type's name when no name is given, and sets the cache size.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public static class EnvironmentScanUtils
    {
        public static IGenericSqliteBackedDictionary<T> BuildBackedDictionary<T>(Configuration configuration, string id, string name = null, int cacheSize = 1000)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(id, "id");

            // For example, with T as DropboxReportItem and a null or whitespace name, the store is
            // named DropboxReportItem.
            if (string.IsNullOrWhiteSpace(name))
                name = typeof(T).Name;

            var sqliteBackedDictionary = new SqliteBackedDictionary<T>(configuration, id, name, false, null)
            {
                CacheSize = cacheSize
            };
            // Cleared before it is returned, so any entries it already held are removed.
            sqliteBackedDictionary.Clear();
            return sqliteBackedDictionary;
        }
    }
}
