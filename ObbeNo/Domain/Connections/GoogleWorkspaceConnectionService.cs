/*
 * Fills in the shared connection service base for Google Workspace domains on either side of a
 * migration. ToDetails copies the admin, service-account and key settings into the stored details
 * model. GetDomain returns the workspace domain name. The export and import lists name this
 * platform differently: GoogleAppsMigration on the source side and GoogleApps on the destination
 * side.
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
/// Keeps the customer's connections to a Google Workspace domain.
/// </summary>
public class GoogleWorkspaceConnectionService : PlatformConnectionServiceBase<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel>
{
    public GoogleWorkspaceConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// The export value is GoogleAppsMigration, which differs in name from the import value below.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.GoogleAppsMigration];

    /// <summary>
    /// The destination side uses GoogleApps.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.GoogleApps];

    protected override string? GetDomain(ConnectionDetailsGoogleAppsModel details) => details.DomainName;

    protected override ConnectionDetailsGoogleAppsModel ToDetails(GoogleWorkspaceSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // AdminUserName from the request becomes AdminUsername on the details. Null key paths are
        // stored as empty strings.
        return new ConnectionDetailsGoogleAppsModel
        {
            DomainName = settings.DomainName,
            AdminUsername = settings.AdminUserName,
            GoogleAuthenticationMethod = settings.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = settings.ServiceAccountEmail,
            PrivateKeyPath = settings.PrivateKeyPath ?? string.Empty,
            JsonKeyPath = settings.JsonKeyPath ?? string.Empty,
            GoogleMailLimitedScopes = settings.GoogleMailLimitedScopes
        };
    }
}
