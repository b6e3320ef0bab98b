using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A migration item's statistics: what the engine counts for one item during a run.
/// <see cref="UserId"/> is the item's import name.
/// </summary>
public class UserStatisticEntry
{
    public string UserId { get; set; }

    public string? UserExportName { get; set; }

    public MigrationState State { get; set; }

    public string? Status { get; set; }

    public int? TotalExportSuccess { get; set; }

    public int? TotalExportFailure { get; set; }

    public int? TotalImportSuccess { get; set; }

    public int? TotalImportFailure { get; set; }

    public long? SizeImported { get; set; }
}
