using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The statistics of one part of an item that is migrated in parallel parts, in the current run.
/// </summary>
public class ParallelStatisticEntry
{
    public string UserId { get; set; }

    public ParallelMigrationType ParallelMigrationType { get; set; }

    public MigrationState State { get; set; }

    public string? Status { get; set; }

    public string? TypesToMigrate { get; set; }

    public long SizeImported { get; set; }
}
