/*
 * Notice that report generation for one migration item of a configuration has reached the given
 * State.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class GenerateReportCompletedEvent
    {
        /// <summary>
        /// Configuration Id
        /// </summary>
        public Guid ConfigurationId { get; set; }

        public string MigrationItemId { get; set; }

        public GenerateReportState State { get; set; }

        /// <summary>
        /// Nullable, so it can stay unset.
        /// </summary>
        public DateTime? GeneratedOn { get; set; }

        /// <summary>
        /// Marks the failed-items report apart from the regular report of that item.
        /// </summary>
        public bool IsFailureItemsReport { get; set; }
    }
}
