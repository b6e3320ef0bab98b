/*
 * Holds the Scalix connection settings sent by a client; unlike the Oracle Communications DTO, it
 * has no port, test password or TLS option.
 */
namespace MelveVia.Web.API.DTO.Connections;

public class ScalixConnectionSettingsDto : IConnectionSettingsDto
{
    public required string ServerAddress { get; set; }
    public required string ServerNames { get; set; }
    public required string AdminUsername { get; set; }
    public required string AdminPassword { get; set; }
    public required string TestUsername { get; set; }
}
