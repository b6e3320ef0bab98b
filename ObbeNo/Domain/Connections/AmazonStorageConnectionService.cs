/*
 * Adapts the shared connection base class to Amazon S3. It names AmazonStorage as both a source
 * and a destination platform, reads the domain from the details, and converts incoming
 * AmazonStorageSettingsParams into a ConnectionDetailsAmazonStorageModel. The constructor only
 * forwards its four dependencies to the base class.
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
/// Keeps the customer's connections to an Amazon S3 bucket.
/// </summary>
public class AmazonStorageConnectionService : PlatformConnectionServiceBase<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel>
{
    public AmazonStorageConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// A one-element collection, built once per instance by the property initializer.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.AmazonStorage];

    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.AmazonStorage];

    protected override string? GetDomain(ConnectionDetailsAmazonStorageModel details) => details.DomainName;

    /// <summary>
    /// Throws ArgumentNullException on null settings, then copies the five fields one to one; a new
    /// field on the parameters must be added here or it will not reach the details model.
    /// </summary>
    protected override ConnectionDetailsAmazonStorageModel ToDetails(AmazonStorageSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ConnectionDetailsAmazonStorageModel
        {
            DomainName = settings.DomainName,
            AccessKey = settings.AccessKey,
            SecretKey = settings.SecretKey,
            BucketName = settings.BucketName,
            BucketRegion = settings.BucketRegion
        };
    }
}
