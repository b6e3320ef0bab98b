using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an Oracle Communications server, as a request gives them.
/// </summary>
public class OracleCommunicationsSettingsParams : IPlatformConnectionSettingsParams
{
    public string ServerAddress { get; set; } = string.Empty;

    public int ServerPort { get; set; }

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public string TestPassword { get; set; } = string.Empty;

    public bool StartTls { get; set; }

    public ImapAuthentication AuthenticationType { get; set; }
}
