using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Dropbox team; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsDropboxModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "DropboxAdminEmailExport")]
    public string AdminEmail { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "DropboxTestUserNameExport")]
    public string TestUserName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "DropboxAuthorisationCodeExport")]
    [WriteOnlySecret]
    public string AuthorisationCode { get; set; } = string.Empty;
}
