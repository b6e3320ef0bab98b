using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Box enterprise; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsBoxModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "BoxAdminEmailExport")]
    public string AdminEmail { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "BoxTestUserNameExport")]
    public string TestUserName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "JWTConfigurationFile")]
    public string JWTConfigurationFile { get; set; } = string.Empty;
}
