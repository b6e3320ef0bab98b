using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an Oracle Communications server; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsOracleCommunicationsModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapServerAddress")]
    public string ServerAddress { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapServerPort")]
    public int Port { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapAdminName")]
    public string AdminName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapAdminPassword")]
    public string AdminPassword { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "OracleCommunicationsTestName")]
    public string TestName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapTestPassword")]
    public string TestPassword { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapSSL")]
    public bool StartTls { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapAuthentication")]
    public ImapAuthentication AuthenticationType { get; set; }
}
