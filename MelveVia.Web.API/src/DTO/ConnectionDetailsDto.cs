/*
 * Adds a non-nullable connection type to ConnectionDto, so an unset value holds the enum's
 * default.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.DTO;

public class ConnectionDetailsDto : ConnectionDto
{
    public PlatformConnectionType ConnectionType { get; set; }
}
