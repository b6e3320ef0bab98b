/*
 * Event payload with the state of the migration history export from Redis to SQLite.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events;

public class ExportRedisMigrationHistoryCompletedInfo
{
    public ExportMigrationHistoryFromRedisToSqliteState State { get; set; }
}
