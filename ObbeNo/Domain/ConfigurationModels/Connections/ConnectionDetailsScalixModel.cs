using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Scalix server; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsScalixModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ScalixServerAddress")]
    public string ServerAddress { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ScalixServerNames")]
    public string ServerNames { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ScalixUsername")]
    public string Username { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ScalixPassword")]
    public string Password { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ScalixTestUsername")]
    public string TestUserName { get; set; } = string.Empty;
}
