/*
 * Request to create a batch within a project that moves items from a source connection to a
 * destination connection, with a batch type, an optional migration phase and tags.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class CreateConnectionBatchRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; } = Guid.Empty;
    public string BatchName { get; set; } = string.Empty;
    public int DestinationConnectionId { get; set; } = 0;
    public MigrationItemsBatchType MigrationItemsBatchType { get; set; }
    /// <summary>
    /// Null means no phase was given. The other fields default to Guid.Empty, 0 or empty strings
    /// when they are not sent.
    /// </summary>
    public MigrationPhase? MigrationPhase { get; set; } = null;
    public int SourceConnectionId { get; set; } = 0;
    public string Tags { get; set; } = string.Empty;
}
