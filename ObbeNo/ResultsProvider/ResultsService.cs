/*
 * Export and import lookups share GetResults. It picks the file and table through GetLocation and
 * returns an empty page when either is missing. Otherwise it runs a count query and a page query
 * from BuildQueries over one read-only SQLite connection. Both queries take the same parameter
 * object, so the count is filtered exactly like the page.
 */
using System.Data.SQLite;
using Dapper;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace ObbeNo.ResultsProvider;

/// <summary>
/// Reads a migration item's results where its worker keeps them: the success or failure results
/// cache of the user (SQLite files in the migration's data folder, one table a kind of result),
/// filtered, sorted and paged. Successful items are those with code 200 or 201, warnings have code
/// 501, failures any other code. A user with no results yet has an empty page.
/// </summary>
public class ResultsService : IResultsService
{
    /// <summary>
    /// Warning and Failure rows share the failure table, and this code is what separates them in
    /// BuildQueries.
    /// </summary>
    private const int WarningCode = 501;

    /// <summary>
    /// The columns a page may be sorted by.
    /// </summary>
    private static readonly string[] Columns = { "Operation", "DetailedType", "Code", "Id", "Reason", "Details", "UserId" };

    public ItemResultWrapper GetExportResults(string applicationName, string userId, string search, Paging paging = null, string customerFolderPath = null,
        ParallelMigrationType parallelMigrationType = ParallelMigrationType.All, MigrationResultType migrationItemStatus = MigrationResultType.Success) =>
        GetResults(true, applicationName, userId, search, paging, customerFolderPath, migrationItemStatus);

    public ItemResultWrapper GetImportResults(string applicationName, string userId, string search, Paging paging = null, string customerFolderPath = null,
        ParallelMigrationType parallelMigrationType = ParallelMigrationType.All, MigrationResultType migrationItemStatus = MigrationResultType.Success) =>
        GetResults(false, applicationName, userId, search, paging, customerFolderPath, migrationItemStatus);

    /// <summary>
    /// The results file and table of one kind of result.
    /// </summary>
    public static (string File, string Table) GetLocation(FolderContext folderContext, bool export, string applicationName, string userId, MigrationResultType status)
    {
        // Every status other than Success, Warning included, maps to the failure file and a table
        // ending in Failure; for example, an import Warning reads ItemResultImportFailure.
        var kind = status == MigrationResultType.Success ? "Success" : "Failure";
        var file = status == MigrationResultType.Success
            ? folderContext.Database.GetItemResultSuccessCacheLocation(applicationName, userId)
            : folderContext.Database.GetItemResultFailureCacheLocation(applicationName, userId);
        return (file, $"ItemResult{(export ? "Export" : "Import")}{kind}");
    }

    /// <summary>
    /// The query of one page; its values go as parameters.
    /// </summary>
    public static (string Count, string Page) BuildQueries(string table, MigrationResultType status, bool search, Paging paging)
    {
        var where = new List<string>();
        // Success adds no condition on Code, so its rows are all the rows of the success table.
        if (status == MigrationResultType.Warning)
        {
            where.Add("\"Code\" = @warning");
        }
        else if (status == MigrationResultType.Failure)
        {
            where.Add("\"Code\" <> @warning");
        }

        // One search value is matched anywhere in four text columns, because GetResults wraps it
        // in % signs.
        if (search)
        {
            where.Add("(\"Id\" LIKE @search OR \"Reason\" LIKE @search OR \"DetailedType\" LIKE @search OR \"Details\" LIKE @search)");
        }

        var filter = where.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", where);
        // Requested sort columns are matched case-insensitively against Columns, and unknown names
        // are dropped; with none left, the order is rowid. For example, [reason Desc, bogus Asc]
        // gives ORDER BY "Reason" DESC.
        var order = (paging?.SortColumns ?? new List<SortColumn>())
            .Select(c => (Name: Columns.FirstOrDefault(n => string.Equals(n, c.ColumnName, StringComparison.OrdinalIgnoreCase)), c.SortDirection))
            .Where(c => c.Name != null)
            .Select(c => $"\"{c.Name}\" {(c.SortDirection == SortDirection.Desc ? "DESC" : "ASC")}")
            .DefaultIfEmpty("rowid")
            .ToList();
        var page = $"SELECT {string.Join(", ", Columns.Select(c => $"\"{c}\""))} FROM \"{table}\"{filter} ORDER BY {string.Join(", ", order)}";
        // With no paging, or a page size of zero or less, every matching row is returned.
        if (paging?.PageSize > 0)
        {
            page += " LIMIT @limit OFFSET @offset";
        }

        // The count has the filter but no ORDER BY or LIMIT, so it gives the total across all
        // pages.
        return ($"SELECT COUNT(*) FROM \"{table}\"{filter}", page);
    }

    private static ItemResultWrapper GetResults(bool export, string applicationName, string userId, string search, Paging paging, string customerFolderPath, MigrationResultType status)
    {
        ArgumentException.ThrowIfNullOrEmpty(applicationName);
        ArgumentException.ThrowIfNullOrEmpty(userId);

        // Without a customer folder the results are looked up under the common application data;
        // with one, they are looked up under that folder.
        var folderContext = string.IsNullOrEmpty(customerFolderPath)
            ? new FolderContext(StorageLocation.CommonApplicationData, null)
            : new FolderContext(StorageLocation.OtherFolder, customerFolderPath);
        var (file, table) = GetLocation(folderContext, export, applicationName, userId, status);
        var result = new ItemResultWrapper { Items = new List<ItemResultModel>() };
        if (!File.Exists(file))
        {
            return result;
        }

        using var connection = new SQLiteConnection($"Data Source={file};Read Only=True");
        connection.Open();
        // The file can exist before the table for this kind of result has been created, so
        // sqlite_master is checked first.
        if (connection.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @table", new { table }) == 0)
        {
            return result;
        }

        var (count, page) = BuildQueries(table, status, !string.IsNullOrEmpty(search), paging);
        var pageSize = paging?.PageSize ?? 0;
        // For example, PageNumber 3 with PageSize 50 gives offset 100, and PageNumber 0 or 1 gives
        // offset 0.
        var parameters = new
        {
            warning = WarningCode,
            search = $"%{search}%",
            limit = pageSize,
            offset = Math.Max(0, (paging?.PageNumber ?? 1) - 1) * pageSize
        };
        result.TotalCount = (int)connection.ExecuteScalar<long>(count, parameters);
        result.Items = connection.Query<ItemResultModel>(page, parameters).ToList();
        return result;
    }
}
