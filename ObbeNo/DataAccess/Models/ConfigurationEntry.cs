using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Common.Models;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A migration batch of a project: its serialized engine configuration and what the portal
/// shows of it.
/// </summary>
public class ConfigurationEntry
{
    public Guid Id { get; set; }

    public Guid ProjectId { get; set; }

    /// <summary>
    /// The parent batch of a child batch; null for the others.
    /// </summary>
    public Guid? ParentId { get; set; }

    public string Name { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// The engine's configuration, serialized.
    /// </summary>
    public string? Configuration { get; set; }

    public int? SourceConnectionId { get; set; }

    public int? DestinationConnectionId { get; set; }

    public string? Status { get; set; }

    public MigrationPhase? MigrationPhase { get; set; }

    public MigrationItemsBatchType? MigrationItemsBatchType { get; set; }

    public ConfigurationType ConfigurationType { get; set; }

    /// <summary>
    /// The batch's tags, joined with ", ".
    /// </summary>
    public string? Tags { get; set; }

    /// <summary>
    /// Set on the batch that a project keeps for scanning a source connection's whole domain.
    /// </summary>
    public bool DomainScanEnvironment { get; set; }

    public DateTime CreatedOn { get; set; }

    public Guid CreatedBy { get; set; }

    public DateTime? ModifiedOn { get; set; }

    public Guid? ModifiedBy { get; set; }
}
