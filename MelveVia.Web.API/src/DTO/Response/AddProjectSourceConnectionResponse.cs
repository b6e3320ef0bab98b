/*
 * Returns the ids linking a project to its source and destination connections, plus the source
 * connection's display name.
 */
namespace MelveVia.Web.API.DTO.Response;

public class AddProjectSourceConnectionResponse
{
    public Guid ProjectId { get; set; }
    public int ProjectConnectionId { get; set; }
    public int SourceConnectionId { get; set; }
    public int DestinationConnectionId { get; set; }
    public string SourceConnectionName { get; set; } = string.Empty;
}
