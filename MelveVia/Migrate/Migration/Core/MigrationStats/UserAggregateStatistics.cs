/*
 * One per-user aggregate row of item type, count and size, mapped to PostgreSQL fields through the
 * PgName attributes.
 */
using NpgsqlTypes;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserAggregateStatistics
{
    [PgName("UserId")] public string UserId { get; set; }

    [PgName("ItemType")] public int ItemType { get; set; }

    [PgName("Count")] public long Count { get; set; }

    [PgName("Size")] public long Size { get; set; }
}
