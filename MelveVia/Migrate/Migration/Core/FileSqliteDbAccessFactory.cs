/*
 * Builds SQLite store access for an entity type. The store points at a file path wrapped as a
 * quoted Data Source connection string, or at a caller-supplied connection string that replaces
 * it.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public static class FileSqliteDbAccessFactory
{
    public static string BuildConnectionString(string filePath)
    {
        ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));

        // Example: the path C:\data\items.db yields Data Source='C:\data\items.db'.
        return $"Data Source='{filePath}'";
    }

    public static IDbAccess Build(string filePath, Type entityType, bool inheritedMembers, bool caseInsensitive = false,
        string connectionStringOverride = null)
    {
        ThrowIf.Argument.IsNull(entityType, nameof(entityType));

        // With an override, filePath is neither used nor validated, so an empty path does not
        // throw.
        var connectionString = string.IsNullOrEmpty(connectionStringOverride)
            ? BuildConnectionString(filePath)
            : connectionStringOverride;
        return DbAccessFactory.BuildDbAccess(CmtDbType.SQLiteStandard, connectionString, null, entityType,
            inheritedMembers, caseInsensitive);
    }
}
