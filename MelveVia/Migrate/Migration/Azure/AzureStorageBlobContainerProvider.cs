/*
 * Supplies a blob container client for either the export or the import side of the storage
 * settings. The constructor copies that side's account name, key, container name, environment and
 * encryption secret into fields. CreateContainer then uses all of these except the secret to reach
 * the container, creating it first if it is absent.
 */
using Azure.Storage.Blobs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.AzureUtils;

namespace MelveVia.Migrate.Migration.Azure
{
    /// <summary>
    /// Picks the export or import set of account settings once, at construction time, from the
    /// flag.
    /// </summary>
    public class AzureStorageBlobContainerProvider : IAzureStorageBlobContainerProvider
    {
        private readonly string _accountName;
        private readonly string _accountKey;
        private readonly string _containerName;
        private string _encryptionClientSecret;
        private readonly AzureEnvironment _azureEnvironment;

        public AzureStorageBlobContainerProvider(Configuration configuration, bool isExport)
        {
            // Every field comes from the same side, so an export instance never mixes in import
            // values.
            _accountName = isExport ? configuration.AzureStorageAccountNameExport : configuration.AzureStorageAccountNameImport;
            _accountKey = isExport ? configuration.AzureStorageAccountKeyExport : configuration.AzureStorageAccountKeyImport;
            _containerName = isExport ? configuration.AzureStorageContainerNameExport : configuration.AzureStorageContainerNameImport;
            _azureEnvironment = isExport ? configuration.AzureStorageEnvironmentExport : configuration.AzureStorageEnvironmentImport;

            SetEncryptionClientSecret(isExport ? configuration.AzureStorageEncryptionClientSecretExport : configuration.AzureStorageEncryptionClientSecretImport);
        }

        /// <summary>
        /// Returns the secret chosen in the constructor; nothing in this class uses it.
        /// </summary>
        public string EncryptionClientSecret => _encryptionClientSecret;

        private void SetEncryptionClientSecret(string encryptionClientSecret)
        {
            _encryptionClientSecret = encryptionClientSecret;
        }

        /// <summary>
        /// Builds a new service client on every call and creates the container if it is missing.
        /// </summary>
        public BlobContainerClient CreateContainer()
        {
            var container = AzureClientHelper.GetBlobServiceClient(_azureEnvironment, _accountName, _accountKey, 3)
                .GetBlobContainerClient(_containerName);
            // When the container already exists it is left as it is, so repeated calls return
            // clients for the same container.
            container.CreateIfNotExists();
            return container;
        }
    }
}
