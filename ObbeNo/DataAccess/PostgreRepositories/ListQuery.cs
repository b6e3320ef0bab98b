using Dapper;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Builds the ORDER BY and paging parts of a list query from a list request: the sort column is
/// looked up among the columns the list allows (ignoring case), so no text of the request reaches
/// the SQL.
/// </summary>
internal static class ListQuery
{
    /// <summary>
    /// The ORDER BY clause: the allowed column named by <paramref name="sortColumn"/>, else the
    /// default one, then <paramref name="tieBreaker"/> so that pages do not overlap.
    /// </summary>
    public static string OrderBy(IReadOnlyDictionary<string, string> allowedColumns, string? sortColumn, string defaultColumn, bool descending, string tieBreaker)
    {
        var column = !string.IsNullOrEmpty(sortColumn) && allowedColumns.TryGetValue(sortColumn, out var allowed) ? allowed : defaultColumn;
        var direction = descending ? "DESC" : "ASC";
        return $"ORDER BY {column} {direction}, {tieBreaker} {direction}";
    }

    public static string OrderBy(IReadOnlyDictionary<string, string> allowedColumns, string? sortColumn, string defaultColumn, SortDirection sortDirection, string tieBreaker)
    {
        return OrderBy(allowedColumns, sortColumn, defaultColumn, sortDirection == SortDirection.Desc, tieBreaker);
    }

    /// <summary>
    /// The LIMIT/OFFSET clause of a 1-based page, its values added to <paramref name="parameters"/>;
    /// no clause when the page size is not given.
    /// </summary>
    public static string Page(DynamicParameters parameters, int? pageSize, int? pageNumber)
    {
        if (pageSize is not > 0)
        {
            return string.Empty;
        }

        var page = Math.Max(pageNumber ?? 1, 1);
        parameters.Add("limit", pageSize.Value);
        parameters.Add("offset", (long)(page - 1) * pageSize.Value);
        return "LIMIT @limit OFFSET @offset";
    }

    /// <summary>
    /// The pattern of an ILIKE filter that finds <paramref name="text"/> anywhere in a value;
    /// null when there is no text.
    /// </summary>
    public static string? ContainsPattern(string? text)
    {
        return string.IsNullOrEmpty(text) ? null : "%" + text.Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_") + "%";
    }
}
