using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IArchiveStatisticMigrationRepository
{
    /// <summary>
    /// A batch's archived runs, newest first.
    /// </summary>
    IList<ArchiveEntry> GetAll(Guid configurationId);

    ArchiveEntry? GetArchiveById(int archiveId);

    /// <summary>
    /// The archived run, when it belongs to the batch.
    /// </summary>
    ArchiveEntry? GetArchive(Guid configurationId, int archiveId);

    ArchiveEntry? GetLatestArchive(Guid configurationId);

    /// <summary>
    /// A page of an archived run's items. The filter is text that the item's import or export
    /// name contains (ignoring case); the states, when given, keep only items in one of them;
    /// the sort column is one of the item's fields. Pages are numbered from 1.
    /// </summary>
    ArchiveMigrationEntry GetArchiveMigration(int archiveId, int pageSize, int pageNumber, string? sortColumn, SortDirection sortDirection, string? filter, List<MigrationState>? states);

    /// <summary>
    /// The archived statistics of the run's items, with their source accounts.
    /// </summary>
    IEnumerable<UserStatisticArchiveEntry> GetUserStatistics(Guid configurationId, int archiveId);

    /// <summary>
    /// The archived parallel parts of the given items of the run.
    /// </summary>
    IEnumerable<ParallelStatsArchiveEntry> GetParallelStatistics(int archiveId, List<string> userIds);

    void UpdateLabel(int archiveId, string label);

    void DeleteArchive(int archiveId);

    /// <summary>
    /// Archives a run of the batch: the archive's row, and what the engine keeps of the run in the
    /// batch's database, under the new archive's id. Returns that id.
    /// </summary>
    int AddArchive(ArchiveEntry archive);
}
