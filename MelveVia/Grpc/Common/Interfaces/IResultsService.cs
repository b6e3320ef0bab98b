/*
 * Declares queries for export and import migration results. Both return an ItemResultWrapper and
 * take the same parameters.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for retreiving different reports data
    /// </summary>
    public interface IResultsService
    {
        /// <summary>
        /// By default no paging object or folder path is passed, all parallel migration types are
        /// included, and only Success results are requested.
        /// </summary>
        ItemResultWrapper GetExportResults(
            string applicationName,
            string userId,
            string search,
            Paging paging = null,
            string customerFolderPath = null,
            ParallelMigrationType parallelMigrationType = ParallelMigrationType.All,
            MigrationResultType migrationItemStatus = MigrationResultType.Success);

        /// <summary>
        /// Takes the same parameters and defaults as GetExportResults, but applies them to import
        /// results.
        /// </summary>
        ItemResultWrapper GetImportResults(
            string applicationName,
            string userId,
            string search,
            Paging paging = null,
            string customerFolderPath = null,
            ParallelMigrationType parallelMigrationType = ParallelMigrationType.All,
            MigrationResultType migrationItemStatus = MigrationResultType.Success);
    }
}
