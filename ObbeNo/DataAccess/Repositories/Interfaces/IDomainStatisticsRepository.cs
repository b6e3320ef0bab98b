using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models.DomainStatistics;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// Statistics of what was migrated into a domain, recorded per user, item type and time.
/// </summary>
public interface IDomainStatisticsRepository
{
    ProjectDomainStatistics GetProjectDetails(string domain);

    /// <summary>
    /// The domain's average rates over the last <paramref name="days"/> days.
    /// </summary>
    DomainPerformanceStatistics GetPerformanceStatsForDateRange(string domain, int days);

    /// <summary>
    /// The domain's rates per day, oldest first.
    /// </summary>
    IEnumerable<AggregatedPerformanceStatistics> GetAggregatedPerformanceStats(string domain);

    /// <summary>
    /// What was migrated at each recorded time, oldest first.
    /// </summary>
    IEnumerable<ProjectDomainStatisticsOverTime> GetStatsOverTime(string domain);

    /// <summary>
    /// One user's totals per item type.
    /// </summary>
    IEnumerable<ItemTypeStatisticsEntry> GetDetails(string domain, string userId);

    /// <summary>
    /// A page of the domain's per-user totals. Pages are numbered from 0; the filter is text the
    /// user id contains (ignoring case); the sort column is UserId, Count, Size or Duration and the
    /// direction "ASC" or "DESC".
    /// </summary>
    UsersDomainStatisticsModel Get(string domain, int pageSize, int pageNumber, string? filter, string? sortColumn, string? sortDirection);

    /// <summary>
    /// One row per archived run of the project's batches, with the run's totals.
    /// </summary>
    IEnumerable<ProjectLevelReportEntry> GetProjectLevelReport(Guid projectId);
}
