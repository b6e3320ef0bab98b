/*
 * Describes PST archive connections to the shared connection base class by naming Pst as its
 * source platform and turning request settings into the stored PST details model. The constructor
 * passes the repository, encryption, name validator and user info to the base class unchanged.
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
/// Keeps the customer's connections to PST files.
/// </summary>
public class PstArchiveConnectionService : PlatformConnectionServiceBase<PstArchiveSettingsParams, ConnectionDetailsPstArchiveModel>
{
    public PstArchiveConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Pst is the one source platform this service declares.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Pst];

    protected override ConnectionDetailsPstArchiveModel ToDetails(PstArchiveSettingsParams settings)
    {
        // A null settings object fails with ArgumentNullException before any model is built.
        ArgumentNullException.ThrowIfNull(settings);

        // Fields are copied one to one, except that null special folder names and null excluded
        // item classes become empty collections, so the model never holds null for those two
        // lists.
        return new ConnectionDetailsPstArchiveModel
        {
            PstArchiveLabel = settings.ArchiveLabel,
            PstSpecialFolderNames = settings.PstSpecialFolderNames ?? [],
            PstArchiveNaming = settings.ArchiveLabelMethod,
            PstExcludedItemTypes = settings.ExcludedItemClasses ?? [],
            PstEncoding = settings.PstEncoding,
            PstAutoGenMissingMessageIds = settings.AutoGenerateMissingMessageIds,
            PstAllowDuplicateMessages = settings.AllowDuplicateMessages,
            PstIncludeFolderWithMissingContainerClass = settings.IncludeFoldersWithMissingContainerIds,
            PstAllowDrafts = settings.MigrateDrafts
        };
    }
}
