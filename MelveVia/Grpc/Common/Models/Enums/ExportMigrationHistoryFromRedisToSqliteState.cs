/*
 * Export progress and outcome states; an unassigned field reads as None (zero).
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ExportMigrationHistoryFromRedisToSqliteState
    {
        None,
        InProgress,        
        Failed,
        Success,
        AlreadyRunning,
        OverallMigrationInQueueOrProgress,
    }
}
