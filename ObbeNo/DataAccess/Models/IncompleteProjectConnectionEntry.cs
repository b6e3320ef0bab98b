/*
 * Holds one project with its source and destination connection details flattened into separate
 * columns, so a project with only one connection, or none, still has a row.
 */
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A project with its (possibly half-filled) connection pair and both connections' details.
/// </summary>
public class IncompleteProjectConnectionEntry
{
    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; }

    public string? LicenseKey { get; set; }

    public int? SourceConnectionId { get; set; }

    public string? SourceConnectionName { get; set; }

    public string? SourceConnectionDomain { get; set; }

    public int? SourceConnectionPlatformId { get; set; }

    /// <summary>
    /// This field is not nullable, unlike the other source fields, so read it only when
    /// SourceConnectionId has a value.
    /// </summary>
    public PlatformConnectionStatus SourceConnectionTestStatus { get; set; }

    public DateTime? SourceConnectionCreatedOn { get; set; }

    public int? DestinationConnectionId { get; set; }

    public string? DestinationConnectionName { get; set; }

    public string? DestinationConnectionDomain { get; set; }

    public int? DestinationConnectionPlatformId { get; set; }

    public PlatformConnectionStatus DestinationConnectionTestStatus { get; set; }

    public DateTime? DestinationConnectionCreatedOn { get; set; }
}
