using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// The statistics of a batch's current run, as the engine keeps them in the batch's own database
/// (named after the batch id).
/// </summary>
public interface IStatisticMigrationRepository
{
    /// <summary>
    /// The number of the batch's items that failed.
    /// </summary>
    int GetFailedUsersCount(string configurationId);

    UserStatisticEntry? GetUserStatisticEntry(string configurationId, string userId);

    /// <summary>
    /// A page of the batch's item statistics (all of them without a page size); the filter and
    /// the states narrow them as in the archived runs' list.
    /// </summary>
    MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string configurationId, int? pageSize, int? pageNumber, string? sortColumn, SortDirection sortDirection, string? filter, List<MigrationState>? states);

    IEnumerable<ParallelStatisticEntry> GetParallelStatistics(string configurationId, List<string> userIds);

    IEnumerable<ParallelStatisticEntry> GetParallelStatisticsByStates(string configurationId, List<MigrationState> states);
}
