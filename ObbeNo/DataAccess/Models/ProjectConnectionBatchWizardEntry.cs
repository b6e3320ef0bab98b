/*
 * Flattens one batch into a single row: the project's id and name, the batch's name and type, then
 * the same five fields for each side's connection, so one row carries all the batch wizard shows.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A batch with its project and both of its connections, as the batch wizard shows it.
/// </summary>
public class ProjectConnectionBatchWizardEntry
{
    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; }

    public string BatchName { get; set; }

    public MigrationItemsBatchType MigrationItemsBatchType { get; set; }

    /// <summary>
    /// The source fields and the destination fields mirror each other; names and domains are
    /// nullable, ids, platforms and test statuses are not.
    /// </summary>
    public int SourceConnectionId { get; set; }

    public string? SourceConnectionName { get; set; }

    public string? SourceDomain { get; set; }

    public int SourcePlatform { get; set; }

    public PlatformConnectionStatus SourceTestStatus { get; set; }

    public int DestinationConnectionId { get; set; }

    public string? DestinationConnectionName { get; set; }

    public string? DestinationDomain { get; set; }

    public int DestinationPlatform { get; set; }

    public PlatformConnectionStatus DestinationTestStatus { get; set; }
}
