/*
 * Fills in the shared connection service base for Google Cloud Storage connections, which can be
 * either side of a migration. ToDetails copies the bucket, the service-account identity and the
 * key file paths into the stored details model. GetDomain returns the domain name from those
 * details.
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
/// Keeps the customer's connections to a Google Cloud Storage bucket.
/// </summary>
public class GoogleCloudConnectionService : PlatformConnectionServiceBase<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel>
{
    public GoogleCloudConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// GoogleCloudStorage is the only platform on either side, so a Cloud Storage connection maps
    /// to one platform per side.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.GoogleCloudStorage];

    /// <summary>
    /// Import counterpart of the source list; a destination connection resolves to this single
    /// entry.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.GoogleCloudStorage];

    protected override string? GetDomain(ConnectionDetailsGoogleCloudStorageModel details) => details.DomainName;

    protected override ConnectionDetailsGoogleCloudStorageModel ToDetails(GoogleCloudSettingsParams settings)
    {
        // Null settings throw ArgumentNullException before any field is read.
        ArgumentNullException.ThrowIfNull(settings);

        // Null key paths are stored as empty strings, so the details never hold null for either
        // path; the other values are copied as given.
        return new ConnectionDetailsGoogleCloudStorageModel
        {
            DomainName = settings.DomainName,
            PrivateKeyPath = settings.PrivateKeyPath ?? string.Empty,
            JsonKeyPath = settings.JsonKeyPath ?? string.Empty,
            GoogleAuthenticationMethod = settings.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = settings.ServiceAccountEmail,
            BucketName = settings.BucketName
        };
    }
}
