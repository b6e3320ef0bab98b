/*
 * Summarizes one batch: its configuration id, an optional creation time, a scan-running flag, the
 * main batch type, the migration phase and the state. The name and tags strings start empty.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.DTO.Enums;

namespace MelveVia.Web.API.DTO
{
    public class BatchItemBatchesOverview
    {
        public Guid ConfigurationId { get; set; }

        public DateTime? CreatedOn { get; set; }

        public bool IsBatchScanRunning { get; set; }

        public MigrationItemsBatchType MainBatchType { get; set; }

        public MigrationPhase MigrationPhase { get; set; }

        public string Name { get; set; } = string.Empty;

        public BatchState State { get; set; }

        public string Tags { get; set; } = string.Empty;
    }
}
