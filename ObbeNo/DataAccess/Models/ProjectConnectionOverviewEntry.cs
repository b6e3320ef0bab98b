using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// One row of a project's batch overview: a connection pair with one of its batches. A pair
/// without batches gives one row whose <see cref="ConfigurationId"/> is empty.
/// </summary>
public class ProjectConnectionOverviewEntry
{
    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; }

    public string? LicenseKey { get; set; }

    public int SourceConnectionId { get; set; }

    public string? SourceName { get; set; }

    public string? SourceDomain { get; set; }

    public MigrationPlatformExport SourcePlatformId { get; set; }

    public int DestinationConnectionId { get; set; }

    public string? DestinationName { get; set; }

    public string? DestinationDomain { get; set; }

    public MigrationPlatformImport DestinationPlatformId { get; set; }

    public Guid ConfigurationId { get; set; }

    public string? BatchName { get; set; }

    public DateTime? CreatedOn { get; set; }

    public MigrationPhase MigrationPhase { get; set; }

    public MigrationItemsBatchType MainBatchType { get; set; }

    public string? Tags { get; set; }

    /// <summary>
    /// The state of the batch's latest migration run; null when it never ran.
    /// </summary>
    public MigrationProcessState? ConnectionBatchLatestMigrationProcessState { get; set; }
}
