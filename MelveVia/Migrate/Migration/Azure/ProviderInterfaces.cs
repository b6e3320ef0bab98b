using Azure.Storage.Blobs;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Azure;

/// <summary>
/// This Interface takes below parameters as Input
/// 1. TokenCredential to acquire the Token
/// 2. BlobServiceCLient or it creates the new serviceclient with properties required
/// It gives out BlobContainerClient and encrytion client secret string for a specific container
/// </summary>
public interface IAzureStorageBlobContainerProvider
{
    /// <summary>
    /// This implementation creates a container client and any specific key configuration
    /// </summary>
    public BlobContainerClient CreateContainer();

    /// <summary>
    /// This implementation gets the encryption client secret which can be stored in the provider 
    /// </summary>
    public string EncryptionClientSecret { get; }


}

/// <summary>
/// Picks how a storage container and its encryption secret are supplied for a migration. Callers
/// get them through the returned provider rather than building clients themselves.
/// </summary>
public interface IAzureStorageBlobContainerProviderFactory
{
    /// <summary>
    /// Returns a provider for one configuration. The isExport flag tells whether the container is
    /// supplied for exporting content or for importing it.
    /// </summary>
    IAzureStorageBlobContainerProvider GetStorageBlobContainerProvider(
        Configuration configuration, bool isExport);
}
