/*
 * Carries a project ID with nullable source and destination connection IDs; each connection ID may
 * be left null.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class UpdateIncompleteProjectConnectionsRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; } = Guid.Empty;
    public int? SourceConnectionId { get; set; }
    public int? DestinationConnectionId { get; set; }
}
