/*
 * Summarizes the progress of one migration item. It holds export and import names, four running
 * totals, the bytes imported, a MigrationState with a free-text Status, a SlaveId, two flags,
 * per-direction throttle states with a tooltip, and two lists of nested statistics. Every property
 * is a plain pass-through, so totals and list contents are set by whoever builds the object. The
 * three enum properties carry JsonStringEnumConverter, so System.Text.Json writes and reads them
 * as member names instead of numbers.
 */
using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO
{
    public class MigrationItemStatisticsDto
    {
        private string exportName = string.Empty;
        private string importName = string.Empty;
        /// <summary>
        /// The four totals are independent ints. Nothing here recomputes them from the nested lists
        /// or from an ItemTypeStatisticsDto, so the caller must keep them consistent.
        /// </summary>
        private int totalExportSuccess = 0;
        private int totalExportFailure = 0;
        private int totalImportSuccess = 0;
        private int totalImportFailure = 0;
        /// <summary>
        /// A long is used because byte counts pass int's 2147483647 quickly: 3 GiB is 3221225472
        /// bytes, which fits in a long but not in an int.
        /// </summary>
        private long sizeImportedInBytes = 0;
        private MigrationState state = default(MigrationState);
        /// <summary>
        /// Status is a separate string, not derived from state, so the two can disagree unless they
        /// are set together.
        /// </summary>
        private string status = string.Empty;
        private string slaveId = string.Empty;
        /// <summary>
        /// The flags do not control the lists. isMultipleSource can be false while
        /// multipleSourceItemStatistics holds entries, and migratingItemsInParallel likewise has no
        /// effect on parallelMigrationItemStatistics.
        /// </summary>
        private bool isMultipleSource = false;
        private bool migratingItemsInParallel = false;
        private APIThroughputState exportThrottleState = default(APIThroughputState);
        private APIThroughputState importThrottleState = default(APIThroughputState);
        private string throttleTooltip = string.Empty;
        /// <summary>
        /// Both lists start empty rather than null. The setters store whatever reference they are
        /// given, including null.
        /// </summary>
        private List<ParallelMigrationItemStatisticsDto> parallelMigrationItemStatistics = new List<ParallelMigrationItemStatisticsDto>();
        private List<MultipleSourceItemStatistics> multipleSourceItemStatistics = new List<MultipleSourceItemStatistics>();

        public MigrationItemStatisticsDto()
        {

        }

        public string ExportName
        {
            get
            {
                return exportName;
            }
            set
            {
                exportName = value;
            }
        }

        public string ImportName
        {
            get
            {
                return importName;
            }
            set
            {
                importName = value;
            }
        }

        public int TotalExportSuccess
        {
            get
            {
                return totalExportSuccess;
            }
            set
            {
                totalExportSuccess = value;
            }
        }

        public int TotalExportFailure
        {
            get
            {
                return totalExportFailure;
            }
            set
            {
                totalExportFailure = value;
            }
        }

        public int TotalImportSuccess
        {
            get
            {
                return totalImportSuccess;
            }
            set
            {
                totalImportSuccess = value;
            }
        }

        public int TotalImportFailure
        {
            get
            {
                return totalImportFailure;
            }
            set
            {
                totalImportFailure = value;
            }
        }

        public long SizeImportedInBytes
        {
            get
            {
                return sizeImportedInBytes;
            }
            set
            {
                sizeImportedInBytes = value;
            }
        }

        /// <summary>
        /// Without this attribute System.Text.Json would write State as its underlying integer.
        /// With it, the JSON holds the member's name, and deserialization accepts that name back.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public string SlaveId
        {
            get
            {
                return slaveId;
            }
            set
            {
                slaveId = value;
            }
        }

        public bool IsMultipleSource
        {
            get
            {
                return isMultipleSource;
            }
            set
            {
                isMultipleSource = value;
            }
        }

        public bool MigratingItemsInParallel
        {
            get
            {
                return migratingItemsInParallel;
            }
            set
            {
                migratingItemsInParallel = value;
            }
        }

        /// <summary>
        /// Each direction has its own field, so import and export throttling are reported
        /// separately.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public APIThroughputState ImportThrottleState
        {
            get
            {
                return importThrottleState;
            }
            set
            {
                importThrottleState = value;
            }
        }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public APIThroughputState ExportThrottleState
        {
            get
            {
                return exportThrottleState;
            }
            set
            {
                exportThrottleState = value;
            }
        }

        /// <summary>
        /// ThrottleTooltip is a plain string, not computed from the two throttle states.
        /// </summary>
        public string ThrottleTooltip
        {
            get
            {
                return throttleTooltip;
            }
            set
            {
                throttleTooltip = value;
            }
        }

        /// <summary>
        /// The getter hands out the stored list itself, so callers adding to it change this
        /// object's contents directly.
        /// </summary>
        public List<ParallelMigrationItemStatisticsDto> ParallelMigrationItemStatistics
        {
            get
            {
                return parallelMigrationItemStatistics;
            }
            set
            {
                parallelMigrationItemStatistics = value;
            }
        }

        public List<MultipleSourceItemStatistics> MultipleSourceItemStatistics
        {
            get
            {
                return multipleSourceItemStatistics;
            }
            set
            {
                multipleSourceItemStatistics = value;
            }
        }
    }

}
