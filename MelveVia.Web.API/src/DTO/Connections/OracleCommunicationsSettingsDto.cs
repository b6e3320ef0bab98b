/*
 * Holds the connection settings that a client submits for an Oracle Communications server, which
 * OracleCommunicationsSettingsValidator checks.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

public class OracleCommunicationsSettingsDto() : IConnectionSettingsDto
{
    public required string ServerAddress { get; set; }

    public required int ServerPort { get; set; }

    public required string AdminUsername { get; set; }
    public required string AdminPassword { get; set; }
    public required string TestUsername { get; set; }
    public required string TestPassword { get; set; }
    public required bool StartTls { get; set; }
    /// <summary>
    /// This property is not required, so an omitted value takes the enum's default of zero instead
    /// of failing construction.
    /// </summary>
    public ImapAuthentication AuthenticationType { get; set; }
}
