/*
 * Reports progress for one parallel migration item: success and failure counts for export and
 * import, the bytes imported, a status text and two enum fields. Both enums are written to JSON as
 * member names rather than numbers. Every value is stored as given, and no count, state or status
 * is derived from another.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class ParallelMigrationItemStatisticsDto
    {
        /// <summary>
        /// This is a long for the same reason as in the other statistics DTOs: an int would
        /// overflow past 2,147,483,647 bytes.
        /// </summary>
        private long sizeImportedInBytes;
        private ParallelMigrationType parallelMigrationType;
        private MigrationState state;
        private int totalExportSuccess;
        private int totalExportFailure;
        private int totalImportSuccess;
        private int totalImportFailure;
        private string status = string.Empty;

        /// <summary>
        /// The item types are held as one string, not a list. Any splitting or joining follows
        /// whatever format the assigning code uses.
        /// </summary>
        private string parallelItemTypes = string.Empty;

        public ParallelMigrationItemStatisticsDto()
        {
        }

        public long SizeImportedInBytes
        {
            get => sizeImportedInBytes;
            set => sizeImportedInBytes = value;
        }

        public string Status
        {
            get => status;
            set => status = value;
        }

        public string ParallelItemTypes
        {
            get => parallelItemTypes;
            set => parallelItemTypes = value;
        }

        /// <summary>
        /// The converter writes this as the enum name, so the JSON shows the type's name and
        /// changes if the member is renamed.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ParallelMigrationType ParallelMigrationType
        {
            get => parallelMigrationType;
            set => parallelMigrationType = value;
        }

        /// <summary>
        /// State is serialized as a name in the same way, from the MigrationState enum rather than
        /// the one used for ParallelMigrationType.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationState State
        {
            get => state;
            set => state = value;
        }

        public int TotalExportSuccess
        {
            get => totalExportSuccess;
            set => totalExportSuccess = value;
        }

        public int TotalExportFailure
        {
            get => totalExportFailure;
            set => totalExportFailure = value;
        }

        public int TotalImportSuccess
        {
            get => totalImportSuccess;
            set => totalImportSuccess = value;
        }

        public int TotalImportFailure
        {
            get => totalImportFailure;
            set => totalImportFailure = value;
        }
    }
}
