using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    public class ParallelStatistics
    {
        /// <summary>
        /// Dates are stored as text in this sortable 24-hour format, always written from the UTC
        /// values passed in.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        [PrimaryKey(true)]
        public string Id { get; set; }

        /// <summary>
        /// The index is unique on UserId alone, yet the controller expects a row per user and
        /// migration type; the database must permit that combination.
        /// </summary>
        [CreateIndex(true)]
        public string UserId { get; set; }

        public long SizeImported { get; set; }

        /// <summary>
        /// UTC Start Time of parallel process
        /// </summary>
        public string StartedOnUtc { get; set; }

        /// <summary>
        /// UTC End Time of parallel process
        /// </summary>
        public string CompletedOnUtc { get; set; }

        /// <summary>
        /// Status of the Parallel Process
        /// </summary>
        public ResultStatus ResultStatus { get; set; }
        public MigrationState State { get; set; }
        public string Status { get; set; }
        public ParallelMigrationType ParallelMigrationType { get; set; }

        /// <summary>
        /// Field used to preserve the original types to migrate. Used for rerun process
        /// </summary>
        public string TypesToMigrate { get; set; }
    }
}
