/*
 * Fills in the shared connection service base for Google Vault, which is listed as both an export
 * and an import platform. ToDetails maps the request's admin e-mail, service account, key paths
 * and mail-scope flag onto the stored details model. GetDomain reads the domain name back from
 * those details.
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
/// Keeps the customer's connections to Google Vault.
/// </summary>
public class GoogleVaultConnectionService : PlatformConnectionServiceBase<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel>
{
    public GoogleVaultConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// GoogleVault is the single source platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.GoogleVault];

    /// <summary>
    /// GoogleVault is also the single destination platform, so both sides resolve to one value
    /// each.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.GoogleVault];

    protected override string? GetDomain(ConnectionDetailsGoogleVaultModel details) => details.DomainName;

    protected override ConnectionDetailsGoogleVaultModel ToDetails(GoogleVaultSettingsParams settings)
    {
        // Null settings throw ArgumentNullException before mapping.
        ArgumentNullException.ThrowIfNull(settings);

        // The request's AdminEmail is stored under AdminUsername. Null key paths become empty
        // strings; every other value is copied unchanged.
        return new ConnectionDetailsGoogleVaultModel
        {
            DomainName = settings.DomainName,
            AdminUsername = settings.AdminEmail,
            GoogleAuthenticationMethod = settings.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = settings.ServiceAccountEmail,
            PrivateKeyPath = settings.PrivateKeyPath ?? string.Empty,
            JsonKeyPath = settings.JsonKeyPath ?? string.Empty,
            GoogleMailLimitedScopes = settings.GoogleMailLimitedScopes
        };
    }
}
