using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an IMAP server; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsImapModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapServerAddress")]
    public string ServerAddress { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapServerPort")]
    public int Port { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapSSL")]
    public bool StartTls { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapTestName")]
    public string TestName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ImapTestPassword")]
    [WriteOnlySecret]
    public string TestPassword { get; set; } = string.Empty;
}
