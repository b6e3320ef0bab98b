using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Migration.MigrationProcess
{
    /// <summary>
    /// Defines MigrationInfo.
    /// </summary>
    public class MigrationInfo
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public MigrationProcessState State { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the completed time.
        /// </summary>
        /// <value>The completed time.</value>
        public DateTime? CompletedTime { get; set; }

        /// <summary>
        /// Gets or sets the current users.
        /// </summary>
        /// <value>The current users.</value>
        public long CurrentUsers { get; set; }

        /// <summary>
        /// Gets or sets the average export.
        /// </summary>
        /// <value>The average export.</value>
        public double AverageExport { get; set; }

        /// <summary>
        /// Gets or sets the average import.
        /// </summary>
        /// <value>The average import.</value>
        public double AverageImport { get; set; }

        /// <summary>
        /// Gets or sets the average throughput.
        /// </summary>
        /// <value>The average throughput.</value>
        public double AverageThroughput { get; set; }

        /// <summary>
        /// Gets or sets the current export.
        /// </summary>
        /// <value>The current export.</value>
        public double CurrentExport { get; set; }

        /// <summary>
        /// Gets or sets the current import.
        /// </summary>
        /// <value>The current import.</value>
        public double CurrentImport { get; set; }

        /// <summary>
        /// Gets or sets the current throughput.
        /// </summary>
        /// <value>The current throughput.</value>
        public double CurrentThroughput { get; set; }

        /// <summary>
        /// Gets or sets the volume cap state.
        /// </summary>
        /// <value>The current volume cap state.</value>
        public VolumeCapState VolumeCapState { get; set; }
    }
}
