/*
 * Dictionary kept in a SQLite store holding InternalBinaryValue rows. Static helpers build the
 * base arguments before the constructor body runs. The store is opened from the file path, or from
 * an override connection string when given. The base's key is the SHA1 of whichever of those is
 * used, joined with the name.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class FileSqliteBackedDictionary<TValue> : GenericSqliteBackedDictionary<InternalBinaryValue, TValue>
{
    public FileSqliteBackedDictionary(
        string filePath,
        string name,
        bool caseInsensitive = false,
        int cacheSize = 1000,
        string connectionStringOverride = null
    )
        : base(
            GetDbAccess(filePath, name, connectionStringOverride, caseInsensitive),
            GetFilePath(filePath, name, connectionStringOverride),
            caseInsensitive
        )
    {
        // The cache size is applied after base construction. It defaults to 1000 entries.
        CacheSize = cacheSize;
    }

    private static IDbAccess GetDbAccess(string filePath, string name, string connectionStringOverride,
        bool caseInsensitive)
    {
        // GetDbAccess is evaluated as the first base argument, so an empty name throws here before
        // GetFilePath hashes it.
        ThrowIf.Argument.IsEmpty(name, "name");
        return FileSqliteDbAccessFactory.Build(filePath, typeof(InternalBinaryValue), true, caseInsensitive,
            connectionStringOverride);
    }

    private static string GetFilePath(string filePath, string name, string connectionStringOverride)
    {
        return StringUtil.SHA1((string.IsNullOrEmpty(connectionStringOverride) ? filePath : connectionStringOverride) +
                               name);
    }
}
