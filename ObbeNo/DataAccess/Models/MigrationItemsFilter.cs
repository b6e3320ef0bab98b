using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The migration item list's filter and page. A filter left null or empty does not filter.
/// </summary>
public class MigrationItemsFilter
{
    public int PageStart { get; set; }

    public int PageLength { get; set; }

    /// <summary>
    /// Text that the item's name, export name or import name contains, ignoring case.
    /// </summary>
    public string? SearchText { get; set; }

    public List<UserType>? ExportUserTypes { get; set; }

    public List<UserType>? ImportUserTypes { get; set; }

    public bool? Migrate { get; set; }

    public bool? Priority { get; set; }
}
