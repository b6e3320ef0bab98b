using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a file system (shares and folders), as a request gives them.
/// </summary>
public class FileSystemSettingsParams : IPlatformConnectionSettingsParams
{
    public bool MigrateTopLevelFolder { get; set; }

    public bool SetMigratingUserAsOwner { get; set; }

    public DocumentEmailSharingType FileSystemDocumentSharing { get; set; }

    public List<string> ExcludedAccountPermissions { get; set; } = [];

    public bool ResolveEmailAddresses { get; set; }
}
