using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Represents the current state and results of a migration readiness scan for a specific configuration and domain.
    /// </summary>
    public class MigrationReadinessScanState
    {
        /// <summary>
        /// Configuration Id
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Timestamp when the last scan was run or null 
        /// </summary>
        public DateTime? LastRunDate { get; set; }

        /// <summary>
        /// Gets or sets the list of detailed tests performed during the migration readiness scan.
        /// </summary>
        public List<DetailTestModel> Tests { get; set; } = new List<DetailTestModel>();

        /// <summary>
        /// Gets or sets a value indicating whether there is at least one scan result
        /// </summary>
        public bool HasResults { get; set; }

        /// <summary>
        /// Migration readiness status
        /// </summary>
        public MigrationReadinessStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the path to the scan results
        /// </summary>
        public string ResultsPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the scan is supported
        /// </summary>
        public bool IsScanSupported { get; set; }
    }
}
