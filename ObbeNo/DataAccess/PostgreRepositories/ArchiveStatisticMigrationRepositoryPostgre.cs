/*
 * Reads and writes archived migration runs: an Archives row per run, with per-item statistics,
 * parallel parts, the sources of multi-source items and one total row in their own tables keyed by
 * ArchiveId. The list method filters, sorts and pages items in SQL and attaches each page's source
 * accounts afterwards. AddArchive copies the engine's tables from the batch's own database into
 * those tables inside one transaction. Each method opens and disposes its own connection.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System.Data;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ArchiveStatisticMigrationRepositoryPostgre : RepositoryPostgreBase, IArchiveStatisticMigrationRepository
{
    /// <summary>
    /// The item fields an archived run's items can be sorted by.
    /// </summary>
    private static readonly Dictionary<string, string> SortColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ImportName"] = "UserId",
        ["UserId"] = "UserId",
        ["ExportName"] = "UserExportName",
        ["UserExportName"] = "UserExportName",
        ["State"] = "State",
        ["Status"] = "Status",
        ["TotalExportSuccess"] = "TotalExportSuccess",
        ["TotalExportFailure"] = "TotalExportFailure",
        ["TotalImportSuccess"] = "TotalImportSuccess",
        ["TotalImportFailure"] = "TotalImportFailure",
        ["SizeImported"] = "SizeImported",
        ["SizeImportedInBytes"] = "SizeImported",
    };

    public ArchiveStatisticMigrationRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    /// <summary>
    /// Newest run first; Id DESC orders runs that share a StartDate, the same order
    /// GetLatestArchive takes its first row from.
    /// </summary>
    public IList<ArchiveEntry> GetAll(Guid configurationId)
    {
        using var connection = OpenConnection();
        return connection.Query<ArchiveEntry>("SELECT * FROM Archives WHERE ConfigurationId = @configurationId ORDER BY StartDate DESC, Id DESC", new { configurationId }).ToList();
    }

    public ArchiveEntry? GetArchiveById(int archiveId)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ArchiveEntry>("SELECT * FROM Archives WHERE Id = @archiveId", new { archiveId });
    }

    /// <summary>
    /// Null, not another batch's run, when the id belongs to a different configuration.
    /// </summary>
    public ArchiveEntry? GetArchive(Guid configurationId, int archiveId)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ArchiveEntry>(
            "SELECT * FROM Archives WHERE Id = @archiveId AND ConfigurationId = @configurationId", new { configurationId, archiveId });
    }

    public ArchiveEntry? GetLatestArchive(Guid configurationId)
    {
        using var connection = OpenConnection();
        return connection.QueryFirstOrDefault<ArchiveEntry>(
            "SELECT * FROM Archives WHERE ConfigurationId = @configurationId ORDER BY StartDate DESC, Id DESC", new { configurationId });
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown archive; the counts, the page and the total row
    /// come from separate queries on one connection.
    /// </summary>
    public ArchiveMigrationEntry GetArchiveMigration(int archiveId, int pageSize, int pageNumber, string? sortColumn, SortDirection sortDirection, string? filter, List<MigrationState>? states)
    {
        using var connection = OpenConnection();
        var archive = connection.QuerySingleOrDefault<ArchiveEntry>("SELECT * FROM Archives WHERE Id = @archiveId", new { archiveId })
            ?? throw new KeyNotFoundException($"Archive {archiveId} does not exist.");

        // A null search or states switches its condition off in the WHERE below; an empty states
        // list is sent as null, so it means every state rather than none.
        var parameters = new DynamicParameters(new
        {
            archiveId,
            search = ListQuery.ContainsPattern(filter),
            states = states?.Count > 0 ? states.Select(s => (int)s).ToArray() : null,
            success = (int)MigrationState.Success,
            failed = (int)MigrationState.Failed,
        });
        const string where = @"
WHERE ArchiveId = @archiveId
  AND (@search::text IS NULL OR UserId ILIKE @search OR UserExportName ILIKE @search)
  AND (@states::int[] IS NULL OR State = ANY(@states))";

        // Total, Completed and Failed count the whole archive, ignoring search and states;
        // Completed counts only Success rows.
        var counts = connection.QuerySingle<(int Total, int Completed, int Failed)>(@"
SELECT COUNT(*)::int, COUNT(*) FILTER (WHERE State = @success)::int, COUNT(*) FILTER (WHERE State = @failed)::int
FROM ArchiveUserStatistics WHERE ArchiveId = @archiveId", parameters);
        // TotalFiltered applies the same WHERE, so it is the row count the pages are cut from.
        var totalFiltered = connection.ExecuteScalar<int>("SELECT COUNT(*)::int FROM ArchiveUserStatistics" + where, parameters);

        var orderBy = ListQuery.OrderBy(SortColumns, sortColumn, "UserId", sortDirection, "UserId");
        var page = ListQuery.Page(parameters, pageSize, pageNumber);
        // Only this page's items get their source accounts attached next.
        var items = connection.Query<UserStatisticArchiveEntry>($"SELECT * FROM ArchiveUserStatistics {where} {orderBy} {page}", parameters).ToList();
        AddSourceAccounts(connection, archiveId, items);

        return new ArchiveMigrationEntry
        {
            Archive = archive,
            TotalStatistic = connection.QuerySingleOrDefault<TotalStatisticArchiveEntry>("SELECT * FROM ArchiveTotalStatistics WHERE ArchiveId = @archiveId", new { archiveId }),
            Items = items,
            Total = counts.Total,
            TotalFiltered = totalFiltered,
            Completed = counts.Completed,
            Failed = counts.Failed,
        };
    }

    /// <summary>
    /// Joining Archives returns nothing when the archive belongs to another configuration; items
    /// come sorted by UserId, each with its source accounts.
    /// </summary>
    public IEnumerable<UserStatisticArchiveEntry> GetUserStatistics(Guid configurationId, int archiveId)
    {
        using var connection = OpenConnection();
        var items = connection.Query<UserStatisticArchiveEntry>(@"
SELECT s.* FROM ArchiveUserStatistics s JOIN Archives a ON a.Id = s.ArchiveId
WHERE s.ArchiveId = @archiveId AND a.ConfigurationId = @configurationId
ORDER BY s.UserId", new { configurationId, archiveId }).ToList();
        AddSourceAccounts(connection, archiveId, items);
        return items;
    }

    /// <summary>
    /// A null list throws; an empty one matches no rows, as ANY over an empty array is never true.
    /// Rows come grouped by item, then by part type.
    /// </summary>
    public IEnumerable<ParallelStatsArchiveEntry> GetParallelStatistics(int archiveId, List<string> userIds)
    {
        ArgumentNullException.ThrowIfNull(userIds);

        using var connection = OpenConnection();
        return connection.Query<ParallelStatsArchiveEntry>(@"
SELECT * FROM ArchiveParallelStatistics WHERE ArchiveId = @archiveId AND UserId = ANY(@userIds)
ORDER BY UserId, ParallelMigrationType", new { archiveId, userIds = userIds.ToArray() }).ToList();
    }

    /// <summary>
    /// An unknown id updates no row and raises no error.
    /// </summary>
    public void UpdateLabel(int archiveId, string label)
    {
        using var connection = OpenConnection();
        connection.Execute("UPDATE Archives SET EditableLabel = @label WHERE Id = @archiveId", new { archiveId, label });
    }

    public void DeleteArchive(int archiveId)
    {
        // The run's statistics and results go with it (ON DELETE CASCADE).
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM Archives WHERE Id = @archiveId", new { archiveId });
    }

    /// <summary>
    /// The items' statistics, their parallel parts and the sources of multi-source items, as the
    /// engine keeps them in the batch's database, go into the archive's tables with the items'
    /// totals, in one transaction: the columns both sides have a value for, a state or a parallel
    /// part's type (which the engine keeps as its name) as its number.
    /// </summary>
    public int AddArchive(ArchiveEntry archive)
    {
        ArgumentNullException.ThrowIfNull(archive);

        List<IDictionary<string, object>> users, parallel, sources;
        // The batch's database is named after its configuration id, and it is closed before the
        // archive transaction opens.
        using (var batch = ConnectionFactory.CreateConnection(archive.ConfigurationId.ToString()))
        {
            users = ReadEngineTable(batch, "UserStatistics");
            parallel = ReadEngineTable(batch, "ParallelStatistics");
            sources = ReadEngineTable(batch, "MultipleSourceAccountUserStatistics");
        }

        // Adds up each int or long column over all item rows, case-insensitively by name; for
        // example EmailExportSuccess 3 and 4 give 7, stored as long. Strings and nulls are
        // skipped, so states kept as names stay out of the totals.
        var totals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (column, value) in users.SelectMany(u => u).Where(c => c.Value is int or long))
        {
            totals[column] = (totals.TryGetValue(column, out var sum) ? (long)sum : 0L) + Convert.ToInt64(value);
        }

        using var connection = OpenConnection();
        // Nothing is written unless every insert succeeds: a throw before Commit disposes the
        // transaction uncommitted, which rolls it back.
        using var transaction = connection.BeginTransaction();
        var archiveId = connection.ExecuteScalar<int>(@"
INSERT INTO Archives (ConfigurationId, StartDate, CompletedDate, SourcePlatform, DestinationPlatform, EditableLabel, SerializedArchiveSummaryData)
VALUES (@ConfigurationId, @StartDate, @CompletedDate, @SourcePlatform, @DestinationPlatform, @EditableLabel, @SerializedArchiveSummaryData) RETURNING Id", archive, transaction);
        // Table names are lowercase because information_schema lists unquoted PostgreSQL
        // identifiers that way, and InsertArchiveRows looks the columns up by that name.
        InsertArchiveRows(connection, transaction, "archiveuserstatistics", archiveId, users);
        InsertArchiveRows(connection, transaction, "archiveparallelstatistics", archiveId, parallel);
        InsertArchiveRows(connection, transaction, "archivemultiplesourcestatistics", archiveId, sources);
        // The totals go in as one row even when the run had no items, then holding only its
        // archiveid.
        InsertArchiveRows(connection, transaction, "archivetotalstatistics", archiveId, [totals]);
        transaction.Commit();
        return archiveId;
    }

    /// <summary>
    /// The rows of one of the engine's tables; none when the run never made it.
    /// </summary>
    private static List<IDictionary<string, object>> ReadEngineTable(IDbConnection batch, string table) =>
        batch.ExecuteScalar<string>("SELECT to_regclass(@name)::text", new { name = $"\"{table}\"" }) == null
            ? []
            : batch.Query($"SELECT * FROM \"{table}\"").Cast<IDictionary<string, object>>().ToList();

    /// <summary>
    /// Writes each row with the columns the archive table has and the row holds a non-null value
    /// for, matched case-insensitively; engine columns the table lacks are dropped and absent ones
    /// are left to the table's defaults or null. Column names in the SQL come from
    /// information_schema, not from the row.
    /// </summary>
    private static void InsertArchiveRows(IDbConnection connection, IDbTransaction transaction, string table, int archiveId, List<IDictionary<string, object>> rows)
    {
        var columns = connection.Query<string>("SELECT column_name FROM information_schema.columns WHERE table_schema = 'public' AND table_name = @table",
            new { table }, transaction).ToList();
        foreach (var row in rows)
        {
            var values = new DynamicParameters(new { archiveId });
            // archiveid is skipped here because it is always bound from the archiveId argument.
            var names = columns.Where(column => column != "archiveid" && row.Any(c => c.Value != null && string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase))).ToList();
            foreach (var column in names)
            {
                var value = row.First(c => c.Value != null && string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase)).Value;
                // State and parallel part type may arrive as names and are stored as numbers.
                values.Add(column, column switch
                {
                    "state" => ToNumber<MigrationState>(value),
                    "parallelmigrationtype" => ToNumber<ParallelMigrationType>(value),
                    _ => value,
                });
            }

            // For names userid and state this gives INSERT INTO t (archiveid, userid, state)
            // VALUES (@archiveId, @userid, @state).
            connection.Execute($"INSERT INTO {table} (archiveid{string.Concat(names.Select(n => ", " + n))}) VALUES (@archiveId{string.Concat(names.Select(n => ", @" + n))})",
                values, transaction);
        }
    }

    /// <summary>
    /// A string is parsed to the enum by name, ignoring case, and becomes its number; a string that
    /// names no member becomes 0, and any other value is converted as a number.
    /// </summary>
    private static int ToNumber<TEnum>(object value) where TEnum : struct, Enum =>
        value is string name && Enum.TryParse<TEnum>(name, true, out var parsed) ? Convert.ToInt32(parsed) : value is string ? 0 : Convert.ToInt32(value);

    private static void AddSourceAccounts(IDbConnection connection, int archiveId, List<UserStatisticArchiveEntry> items)
    {
        // Skips the query when the page is empty.
        if (items.Count == 0)
        {
            return;
        }

        // Source rows are grouped by UserId; an item with none gets an empty list, since a lookup
        // returns an empty sequence for a missing key. Each item's sources are ordered by export
        // name.
        var sources = connection.Query<UserStatisticEntry>(@"
SELECT UserId, UserExportName, State, Status, TotalExportSuccess, TotalExportFailure, TotalImportSuccess, TotalImportFailure, SizeImported
FROM ArchiveMultipleSourceStatistics WHERE ArchiveId = @archiveId AND UserId = ANY(@userIds)
ORDER BY UserExportName", new { archiveId, userIds = items.Select(i => i.UserId).ToArray() }).ToLookup(s => s.UserId);
        foreach (var item in items)
        {
            item.MultipleSourceAccountDetails = sources[item.UserId].ToList();
        }
    }
}
