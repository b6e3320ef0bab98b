/*
 * Flattens one project and its source and destination connections into a single record. Each side
 * carries an id, name, domain, platform, test status and creation time, and the record also holds
 * an optional license key.
 */
using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO;

public class IncompleteProjectConnectionDto
{
    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; } = string.Empty;

    /// <summary>
    /// Ids and creation times are nullable, so either connection can be missing, while its name and
    /// domain strings still default to empty.
    /// </summary>
    public int? SourceConnectionId { get; set; }

    public string SourceConnectionName { get; set; } = string.Empty;

    public string SourceConnectionDomain { get; set; } = string.Empty;

    public int? SourceConnectionPlatformId { get; set; }

    public string SourceConnectionPlatformName { get; set; } = string.Empty;

    /// <summary>
    /// This status is not nullable, so it holds the enum's default value even when no source
    /// connection is set.
    /// </summary>
    public PlatformConnectionStatus SourceConnectionTestStatus { get; set; }

    public DateTime? SourceConnectionCreatedOn { get; set; }

    public int? DestinationConnectionId { get; set; }

    public string DestinationConnectionName { get; set; } = string.Empty;

    public string DestinationConnectionDomain { get; set; } = string.Empty;

    public int? DestinationConnectionPlatformId { get; set; }

    public string DestinationConnectionPlatformName { get; set; } = string.Empty;

    public PlatformConnectionStatus DestinationConnectionTestStatus { get; set; }

    public DateTime? DestinationConnectionCreatedOn { get; set; }

    public string? LicenseKey { get; set; }
}
