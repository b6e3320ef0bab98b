/*
 * Describes one item to migrate within a migration process, with flags for trace output, retrying
 * failed items and a failed pre-migration step.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class ItemToMigrate
    {
        public string MigrationProcessId { get; set; }

        public string Id { get; set; }

        public bool PreMigrationStepFail { get; set; }

        public bool EnableTrace { get; set; }

        public ParallelMigrationType ParallelMigrationType { get; set; }

        public bool RetryFailedItemsMode { get; set; }
    }
}
