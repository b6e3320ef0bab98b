/*
 * Describes a connection in responses: its id, domain, display name, platform id and platform
 * name, and its connection test status.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Response;

public class ConnectionDto
{
    public int Id { get; set; }
    public string Domain { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int PlatformId { get; set; }
    public string PlatformName { get; set; } = string.Empty;
    public PlatformConnectionStatus TestStatus { get; set; }
}
