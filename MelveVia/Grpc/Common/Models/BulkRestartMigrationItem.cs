using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Defines the properties of an item to be restarted in a bulk restart migration operation.
    /// </summary>
    public readonly record struct BulkRestartMigrationItem(string UserId, 
        ParallelMigrationType ParallelMigrationType = ParallelMigrationType.All)
    {
    }
}
