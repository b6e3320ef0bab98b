using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace ObbeNo.DataAccess.Models.MigrationReadiness;

/// <summary>
/// The latest readiness scan of a batch: its state, its warnings and where its results are.
/// </summary>
public class MigrationReadinessEntry
{
    public Guid ConfigurationId { get; set; }

    public string? ImportDomain { get; set; }

    public MigrationReadinessStatus Status { get; set; }

    public bool IsCompleted { get; set; }

    public MigrationReadinessWarning Warnings { get; set; }

    public string? ResultsPath { get; set; }

    public DateTime? CompletedDate { get; set; }

    /// <summary>
    /// When the batch's configuration last changed; a scan completed before then is outdated.
    /// </summary>
    public DateTime? ConfigurationChangedOn { get; set; }
}
