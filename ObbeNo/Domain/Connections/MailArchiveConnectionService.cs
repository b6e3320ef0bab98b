/*
 * Fills in the shared connection service base for mail archive files, on the source side only.
 * ToDetails copies the archive format, label handling, special folder names and message-id option
 * into the stored details model. GetDomain is not overridden.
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
/// Keeps the customer's connections to mail archive files (mbox or eml).
/// </summary>
public class MailArchiveConnectionService : PlatformConnectionServiceBase<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel>
{
    public MailArchiveConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// MailArchive is the only export platform listed, and no destination list is set.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.MailArchive];

    protected override ConnectionDetailsMailArchiveModel ToDetails(MailArchiveSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // A null list of special folder names becomes an empty collection. ArchiveLabelMethod is
        // stored as DestinationFolderType, and AutoGenerateMissingMessageIds as AutoMessageIds.
        return new ConnectionDetailsMailArchiveModel
        {
            DestinationFolderType = settings.ArchiveLabelMethod,
            ArchiveLabel = settings.ArchiveLabel,
            FormatType = settings.MailArchiveFormatType,
            SpecialFolderNames = settings.SpecialFolderNames ?? [],
            AutoMessageIds = settings.AutoGenerateMissingMessageIds
        };
    }
}
