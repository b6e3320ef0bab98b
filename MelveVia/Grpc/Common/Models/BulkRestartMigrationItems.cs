using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Defines a structure for bulk restarting migration items.
    /// </summary>
    public class BulkRestartMigrationItems
    {
        /// <summary>
        /// Items starts empty rather than null, so a restart with no items is an empty list.
        /// </summary>
        public BulkRestartMigrationItems()
        {
            this.Items = new List<BulkRestartMigrationItem>();
        }

        /// <summary>
        /// The unique identifier for the migration process.
        /// </summary>
        public string MigrationProcessId { get; set; }

        /// <summary>
        /// Whether the migration process should be run with excessive logging.
        /// </summary>
        public bool EnableTrace { get; set; }

        /// <summary>
        /// The collection of migration items to be restarted.
        /// </summary>
        public List<BulkRestartMigrationItem> Items { get; set; }

        /// <summary>
        /// Off by default, so a restart covers every listed item unless this is set.
        /// </summary>
        public bool RetryFailedItemsMode { get; set; } = false;
    }
}
