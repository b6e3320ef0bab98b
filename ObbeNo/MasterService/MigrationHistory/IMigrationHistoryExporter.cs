using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.MasterService.MigrationHistory;

/// <summary>
/// The export of the migration history from Redis into the batches' history stores.
/// </summary>
public interface IMigrationHistoryExporter
{
    /// <summary>
    /// The last export's state; None before any.
    /// </summary>
    ExportMigrationHistoryFromRedisToSqliteState State { get; }

    /// <summary>
    /// Starts the export and returns; refused (and the refusal published) while another runs or
    /// while <paramref name="migrationRunning"/>.
    /// </summary>
    void Export(ExportMigrationHistoryRequest request, bool migrationRunning);
}
