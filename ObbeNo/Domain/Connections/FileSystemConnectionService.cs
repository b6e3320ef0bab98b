/*
 * Fills in the shared connection service base for file-system connections. ToDetails copies the
 * request's document-migration options into the stored details model. Only a source platform list
 * is set, with FileSystem as its single entry, and GetDomain is not overridden.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.Helpers;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps the customer's connections to a file system (shares and folders).
/// </summary>
public class FileSystemConnectionService : PlatformConnectionServiceBase<FileSystemSettingsParams, ConnectionDetailsFileSystemModel>
{
    public FileSystemConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Export side only; no destination list is given for file systems.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.FileSystem];

    protected override ConnectionDetailsFileSystemModel ToDetails(FileSystemSettingsParams settings)
    {
        // Null settings fail here with ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // A null excluded-accounts list becomes an empty collection, so the stored details never
        // hold null for it. The remaining options are copied unchanged.
        return new ConnectionDetailsFileSystemModel
        {
            DocumentsTopLevelFolder = settings.MigrateTopLevelFolder,
            DocumentsSetMigratingUserAsOwner = settings.SetMigratingUserAsOwner,
            DocumentSharingType = settings.FileSystemDocumentSharing,
            DocumentsExcludedADAccounts = settings.ExcludedAccountPermissions ?? [],
            DocumentsResolveAdEmailAddresses = settings.ResolveEmailAddresses
        };
    }
}
