/*
 * Turns the DomainStatistics rows of one domain into summaries: totals per item type, per-second
 * rates, daily series, a paged per-user list and a per-archive project report. The sums are cast
 * to bigint so they map to long, and COALESCE keeps empty domains at 0 instead of null. Each
 * method opens its own connection. The paged list builds its ORDER BY and paging text through
 * ListQuery and reuses one parameter set for both the page and the count.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models.DomainStatistics;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;

/// <summary>
/// Reads the DomainStatistics table: one row a sample of what was migrated for a user of a domain
/// and an item type, with the migration time it took (milliseconds).
/// </summary>
public class DomainStatisticsRepositoryPostgre : RepositoryPostgreBase, IDomainStatisticsRepository
{
    /// <summary>
    /// Maps the sort names callers may send to column names for ListQuery.OrderBy; the comparer
    /// makes "size" and "Size" match.
    /// </summary>
    private static readonly Dictionary<string, string> SortColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["UserId"] = "UserId",
        ["Count"] = "Count",
        ["Size"] = "Size",
        ["Duration"] = "Duration",
    };

    public DomainStatisticsRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public ProjectDomainStatistics GetProjectDetails(string domain)
    {
        using var connection = OpenConnection();
        // The two queries run in turn on one connection. A domain with no rows gives an empty list
        // and a Duration of 0.
        return new ProjectDomainStatistics
        {
            Statistics = connection.Query<ItemTypeStatisticsEntry>(@"
SELECT ItemType, SUM(Count)::bigint AS Count, SUM(Size)::bigint AS Size FROM DomainStatistics
WHERE Domain = @domain GROUP BY ItemType ORDER BY ItemType", new { domain }).ToList(),
            Duration = connection.ExecuteScalar<long>("SELECT COALESCE(SUM(Duration), 0)::bigint FROM DomainStatistics WHERE Domain = @domain", new { domain }),
        };
    }

    public DomainPerformanceStatistics GetPerformanceStatsForDateRange(string domain, int days)
    {
        using var connection = OpenConnection();
        // Duration is in milliseconds, so it is divided by 1000.0 to get seconds. Example: Count
        // 600 over Duration 120000 ms is 600 / 120 = 5 items per second. NULLIF turns a zero
        // duration into null, and COALESCE then returns 0 instead of failing on division by zero.
        return connection.QuerySingle<DomainPerformanceStatistics>(@"
SELECT COALESCE(SUM(Count) / NULLIF(SUM(Duration) / 1000.0, 0), 0)::float8 AS AverageItemsSec,
       COALESCE(SUM(Size) / NULLIF(SUM(Duration) / 1000.0, 0), 0)::float8 AS AverageBytesSec
FROM DomainStatistics WHERE Domain = @domain AND StatDate >= @from", new { domain, from = DateTime.UtcNow.AddDays(-days) });
    }

    public IEnumerable<AggregatedPerformanceStatistics> GetAggregatedPerformanceStats(string domain)
    {
        using var connection = OpenConnection();
        // Uses the same per-second rates as above, computed per calendar day through date_trunc,
        // oldest day first.
        return connection.Query<AggregatedPerformanceStatistics>(@"
SELECT date_trunc('day', StatDate) AS StatDate,
       COALESCE(SUM(Count) / NULLIF(SUM(Duration) / 1000.0, 0), 0) AS Count,
       COALESCE(SUM(Size) / NULLIF(SUM(Duration) / 1000.0, 0), 0) AS Size
FROM DomainStatistics WHERE Domain = @domain
GROUP BY date_trunc('day', StatDate) ORDER BY 1", new { domain }).ToList();
    }

    public IEnumerable<ProjectDomainStatisticsOverTime> GetStatsOverTime(string domain)
    {
        using var connection = OpenConnection();
        // Sums are grouped by the exact StatDate value, not by day.
        return connection.Query<ProjectDomainStatisticsOverTime>(@"
SELECT StatDate AS Date, SUM(Count)::bigint AS Count, SUM(Size)::bigint AS Size FROM DomainStatistics
WHERE Domain = @domain GROUP BY StatDate ORDER BY StatDate", new { domain }).ToList();
    }

    public IEnumerable<ItemTypeStatisticsEntry> GetDetails(string domain, string userId)
    {
        using var connection = OpenConnection();
        // Gives one row per item type for a single user of the domain.
        return connection.Query<ItemTypeStatisticsEntry>(@"
SELECT UserId, ItemType, SUM(Count)::bigint AS Count, SUM(Size)::bigint AS Size FROM DomainStatistics
WHERE Domain = @domain AND UserId = @userId GROUP BY UserId, ItemType ORDER BY ItemType", new { domain, userId }).ToList();
    }

    /// <summary>
    /// The inner query sums per user, so both the page and TotalCount count users, not raw rows.
    /// With a null filter, search is null and every user of the domain is included.
    /// </summary>
    public UsersDomainStatisticsModel Get(string domain, int pageSize, int pageNumber, string? filter, string? sortColumn, string? sortDirection)
    {
        var parameters = new DynamicParameters(new { domain, search = ListQuery.ContainsPattern(filter) });
        const string users = @"
SELECT UserId, SUM(Count)::bigint AS Count, SUM(Size)::bigint AS Size, SUM(Duration)::bigint AS Duration FROM DomainStatistics
WHERE Domain = @domain AND (@search::text IS NULL OR UserId ILIKE @search)
GROUP BY UserId";

        // Only "DESC", in any case, gives descending order; any other value, including null, gives
        // ascending.
        var descending = string.Equals(sortDirection, "DESC", StringComparison.OrdinalIgnoreCase);
        var orderBy = ListQuery.OrderBy(SortColumns, sortColumn, "Size", descending, "UserId");
        // The web API numbers these pages from 0.
        var page = ListQuery.Page(parameters, pageSize, pageNumber + 1);

        using var connection = OpenConnection();
        return new UsersDomainStatisticsModel
        {
            Items = connection.Query<UserDomainStatisticsEntry>($"SELECT * FROM ({users}) u {orderBy} {page}", parameters).ToList(),
            TotalCount = connection.ExecuteScalar<int>($"SELECT COUNT(*)::int FROM ({users}) u", parameters),
        };
    }

    public IEnumerable<ProjectLevelReportEntry> GetProjectLevelReport(Guid projectId)
    {
        using var connection = OpenConnection();
        // Gives one row per user statistic of each archive in the project. The start and end dates
        // are formatted as text, and rows are ordered by archive start, then archive, then user.
        return connection.Query<ProjectLevelReportEntry>(@"
SELECT s.*, a.Id AS Batch, p.Domain AS ProjectName, c.Name AS ConfigurationName,
       to_char(a.StartDate, 'YYYY-MM-DD HH24:MI:SS') AS MigrationStartDate, to_char(a.CompletedDate, 'YYYY-MM-DD HH24:MI:SS') AS MigrationEndDate,
       a.SourcePlatform, a.DestinationPlatform
FROM ArchiveUserStatistics s
JOIN Archives a ON a.Id = s.ArchiveId
JOIN Configurations c ON c.Id = a.ConfigurationId
JOIN Projects p ON p.Id = c.ProjectId
WHERE p.Id = @projectId
ORDER BY a.StartDate, a.Id, s.UserId", new { projectId }).ToList();
    }
}
