/*
 * Each method reaches one batch's own database by passing the configuration id to the connection
 * factory. Requested states are compared against the State column cast to text. The item list
 * builds its filter, ORDER BY and paging from ListQuery helpers, and resolves sort names only
 * through a fixed map.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Reads the engine's "UserStatistics" and "ParallelStatistics" tables in the batch's database.
/// The engine names tables and columns after its classes and their properties, quoted, and keeps a
/// state as its name (text); a copied older database may hold its number.
/// </summary>
public class StatisticMigrationRepositoryPostgre : RepositoryPostgreBase, IStatisticMigrationRepository
{
    /// <summary>
    /// Maps sort names, ignoring case, to quoted column names, so only these columns can appear in
    /// the ORDER BY. Some entries are aliases; for example, ImportName and UserId both sort by
    /// "UserId".
    /// </summary>
    private static readonly Dictionary<string, string> SortColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ImportName"] = @"""UserId""",
        ["UserId"] = @"""UserId""",
        ["ExportName"] = @"""UserExportName""",
        ["UserExportName"] = @"""UserExportName""",
        ["State"] = @"""State""",
        ["Status"] = @"""Status""",
        ["TotalExportSuccess"] = @"""TotalExportSuccess""",
        ["TotalExportFailure"] = @"""TotalExportFailure""",
        ["TotalImportSuccess"] = @"""TotalImportSuccess""",
        ["TotalImportFailure"] = @"""TotalImportFailure""",
        ["SizeImported"] = @"""SizeImported""",
        ["SizeImportedInBytes"] = @"""SizeImported""",
    };

    public StatisticMigrationRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public int GetFailedUsersCount(string configurationId)
    {
        using var connection = ConnectionFactory.CreateConnection(configurationId);
        // Counts items whose state is Failed, whether it is stored as a name or a number.
        return connection.ExecuteScalar<int>(@"SELECT COUNT(*)::int FROM ""UserStatistics"" WHERE ""State""::text = ANY(@failed)", new { failed = StateValues([MigrationState.Failed]) });
    }

    public UserStatisticEntry? GetUserStatisticEntry(string configurationId, string userId)
    {
        using var connection = ConnectionFactory.CreateConnection(configurationId);
        // Dapper's QuerySingleOrDefault throws if more than one row has this UserId.
        return connection.QuerySingleOrDefault<UserStatisticEntry>(@"SELECT * FROM ""UserStatistics"" WHERE ""UserId"" = @userId", new { userId });
    }

    public MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string configurationId, int? pageSize, int? pageNumber, string? sortColumn, SortDirection sortDirection, string? filter, List<MigrationState>? states)
    {
        // The states value is null when none are given or the list is empty, and the @states IS
        // NULL test then turns off the state filter.
        var parameters = new DynamicParameters(new
        {
            search = ListQuery.ContainsPattern(filter),
            states = states?.Count > 0 ? StateValues(states) : null,
        });
        const string where = @"
WHERE (@search::text IS NULL OR ""UserId"" ILIKE @search OR ""UserExportName"" ILIKE @search)
  AND (@states::text[] IS NULL OR ""State""::text = ANY(@states))";

        using var connection = ConnectionFactory.CreateConnection(configurationId);
        // Total counts every row and ignores the filter. TotalFiltered counts the rows that pass
        // the WHERE, and the page is drawn from that same filtered set.
        var total = connection.ExecuteScalar<int>(@"SELECT COUNT(*)::int FROM ""UserStatistics""");
        var totalFiltered = connection.ExecuteScalar<int>(@"SELECT COUNT(*)::int FROM ""UserStatistics""" + where, parameters);
        var orderBy = ListQuery.OrderBy(SortColumns, sortColumn, @"""UserId""", sortDirection, @"""UserId""");
        var page = ListQuery.Page(parameters, pageSize, pageNumber);
        // The filtered count and this query share the DynamicParameters object that Page also adds
        // its values to.
        var items = connection.Query<UserStatisticEntry>($@"SELECT * FROM ""UserStatistics"" {where} {orderBy} {page}", parameters).ToList();

        return new MigrationItemsStatisticsEntry { Items = items, Total = total, TotalFiltered = totalFiltered };
    }

    public IEnumerable<ParallelStatisticEntry> GetParallelStatistics(string configurationId, List<string> userIds)
    {
        ArgumentNullException.ThrowIfNull(userIds);

        using var connection = ConnectionFactory.CreateConnection(configurationId);
        // ANY(@userIds) takes the ids as a PostgreSQL array, so an empty list matches no rows.
        return connection.Query<ParallelStatisticEntry>(@"
SELECT * FROM ""ParallelStatistics"" WHERE ""UserId"" = ANY(@userIds) ORDER BY ""UserId"", ""ParallelMigrationType""",
            new { userIds = userIds.ToArray() }).ToList();
    }

    public IEnumerable<ParallelStatisticEntry> GetParallelStatisticsByStates(string configurationId, List<MigrationState> states)
    {
        ArgumentNullException.ThrowIfNull(states);

        using var connection = ConnectionFactory.CreateConnection(configurationId);
        // A row matches if its state, as text, equals the name or the number of any requested
        // state.
        return connection.Query<ParallelStatisticEntry>(@"
SELECT * FROM ""ParallelStatistics"" WHERE ""State""::text = ANY(@states) ORDER BY ""UserId"", ""ParallelMigrationType""",
            new { states = StateValues(states) }).ToList();
    }

    /// <summary>
    /// Each state yields two strings, its enum name and its integer value as text. For example,
    /// Failed contributes "Failed" and its number, so one ANY test matches either stored form.
    /// </summary>
    private static string[] StateValues(IEnumerable<MigrationState> states) =>
        states.SelectMany(s => new[] { s.ToString(), ((int)s).ToString() }).ToArray();
}
