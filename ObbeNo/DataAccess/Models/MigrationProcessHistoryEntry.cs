using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A sample of a batch's running migration: its state and its rates at that moment (items per
/// second exported and imported, bytes per second), averaged over the run and current.
/// </summary>
public class MigrationProcessHistoryEntry
{
    public long Id { get; set; }

    /// <summary>
    /// The batch id, as the migration process names it.
    /// </summary>
    public string ConfigurationId { get; set; }

    public DateTime Timestamp { get; set; }

    public MigrationProcessState State { get; set; }

    public double AverageExport { get; set; }

    public double AverageImport { get; set; }

    public double AverageThroughput { get; set; }

    public double CurrentExport { get; set; }

    public double CurrentImport { get; set; }

    public double CurrentThroughput { get; set; }

    public long CurrentUsers { get; set; }
}
