using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The archived statistics of one part of an item that was migrated in parallel parts.
/// </summary>
public class ParallelStatsArchiveEntry
{
    public int ArchiveId { get; set; }

    public string UserId { get; set; }

    public ParallelMigrationType ParallelMigrationType { get; set; }

    public MigrationState State { get; set; }

    public string? Status { get; set; }

    public string? TypesToMigrate { get; set; }

    public long SizeImported { get; set; }

    public int TotalExportSuccess { get; set; }

    public int TotalExportFailure { get; set; }

    public int TotalImportSuccess { get; set; }

    public int TotalImportFailure { get; set; }
}
