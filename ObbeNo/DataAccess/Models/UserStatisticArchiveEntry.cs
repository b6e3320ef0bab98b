using MelveVia.Migrate.Migration.Core;
using System.Reflection;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A migration item's statistics as archived at the end of a run. When several source accounts
/// were migrated into the item, <see cref="MultipleSourceAccountDetails"/> holds each one's.
/// </summary>
public class UserStatisticArchiveEntry : StatisticArchiveEntryBase
{
    public string UserId { get; set; }

    public string? UserExportName { get; set; }

    public MigrationState State { get; set; }

    public string? Status { get; set; }

    public string? SlaveId { get; set; }

    public bool MigrateItemsInParallel { get; set; }

    public int? TotalExportSuccess { get; set; }

    public int? TotalExportFailure { get; set; }

    public int? TotalImportSuccess { get; set; }

    public int? TotalImportFailure { get; set; }

    public List<UserStatisticEntry> MultipleSourceAccountDetails { get; set; } = new();

    /// <summary>
    /// The entry's values by property name, as the engine reads a statistics row.
    /// </summary>
    public Dictionary<string, object> AsDictionary()
    {
        return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.Name != nameof(MultipleSourceAccountDetails))
            .ToDictionary(p => p.Name, p => p.GetValue(this));
    }
}
