/*
 * Adapts the shared connection base class to Azure storage. It names AzureStorage as both source
 * and destination, reads the domain from the details, and converts AzureStorageSettingsParams into
 * ConnectionDetailsAzureStorageModel. The constructor only forwards its dependencies to the base
 * class.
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
/// Keeps the customer's connections to an Azure storage container.
/// </summary>
public class AzureStorageConnectionService : PlatformConnectionServiceBase<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel>
{
    public AzureStorageConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.AzureStorage];

    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.AzureStorage];

    /// <summary>
    /// Returns the DomainName copied in ToDetails, so it is null whenever settings.DomainName was
    /// null.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsAzureStorageModel details) => details.DomainName;

    /// <summary>
    /// When settings is null, this throws ArgumentNullException before touching any field. Two
    /// fields change name on the way: StorageAccountName becomes AccountName and StorageAccountKey
    /// becomes AccountKey, while the other three keep their names.
    /// </summary>
    protected override ConnectionDetailsAzureStorageModel ToDetails(AzureStorageSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ConnectionDetailsAzureStorageModel
        {
            DomainName = settings.DomainName,
            AccountName = settings.StorageAccountName,
            AccountKey = settings.StorageAccountKey,
            AzureEnvironment = settings.AzureEnvironment,
            ContainerName = settings.ContainerName
        };
    }
}
