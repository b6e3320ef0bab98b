/*
 * Fills in the shared connection service base for Google Takeout exports kept in a Cloud Storage
 * bucket. ToDetails builds the same bucket and service-account details as a Cloud Storage
 * connection, plus the Takeout prefix. Only GoogleTakeout is listed, and only on the source side.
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
/// Keeps the customer's connections to Google Takeout exports in a Google Cloud Storage bucket.
/// </summary>
public class GoogleTakeoutConnectionService : PlatformConnectionServiceBase<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel>
{
    public GoogleTakeoutConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// No destination list is set here; GoogleTakeout appears only as an export platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.GoogleTakeout];

    /// <summary>
    /// The domain comes straight from the details model and may be null.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsGoogleTakeoutModel details) => details.DomainName;

    protected override ConnectionDetailsGoogleTakeoutModel ToDetails(GoogleTakeoutSettingsParams settings)
    {
        // Null settings throw ArgumentNullException here.
        ArgumentNullException.ThrowIfNull(settings);

        // Missing key paths become empty strings. TakeoutPrefix and BucketName are copied as
        // given, with no trimming or checks.
        return new ConnectionDetailsGoogleTakeoutModel
        {
            DomainName = settings.DomainName,
            PrivateKeyPath = settings.PrivateKeyPath ?? string.Empty,
            JsonKeyPath = settings.JsonKeyPath ?? string.Empty,
            GoogleAuthenticationMethod = settings.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = settings.ServiceAccountEmail,
            BucketName = settings.BucketName,
            TakeoutPrefix = settings.TakeoutPrefix
        };
    }
}
