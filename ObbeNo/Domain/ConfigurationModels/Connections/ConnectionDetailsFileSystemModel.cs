using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a file system (shares and folders); each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsFileSystemModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "DocumentsTopLevelFolder")]
    public bool DocumentsTopLevelFolder { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "DocumentsSetMigratingUserAsOwner")]
    public bool DocumentsSetMigratingUserAsOwner { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "DocumentFileSystemSharingType")]
    public DocumentEmailSharingType DocumentSharingType { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "DocumentsExcludedActiveDirectoryAccounts")]
    public List<string> DocumentsExcludedADAccounts { get; set; } = [];

    [ConnectionConfigMap(PlatformConnectionType.Source, "DocumentsResolveAdEmailAddresses")]
    public bool DocumentsResolveAdEmailAddresses { get; set; }
}
