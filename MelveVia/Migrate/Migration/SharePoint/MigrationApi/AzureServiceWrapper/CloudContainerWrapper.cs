/*
 * Wraps one Azure blob container client together with the storage kind it belongs to, and caches
 * its name and URI at construction. It creates the container, hands out blob wrappers that carry
 * the same storage kind, and builds SAS URIs. It deletes the container only when the storage kind
 * is Import.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class CloudContainerWrapper : Interfaces.ICloudContainerWrapper
    {
        private readonly BlobContainerClient _blobContainerClient;
        private readonly MelveVia.Migrate.Common.SharePointMigrationApiStorage _storage;
        private readonly string _name;
        private readonly Uri _storageUri;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper));

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// StorageUri
        /// </summary>
        public Uri StorageUri
        {
            get { return _storageUri; }
        }

        public CloudContainerWrapper(BlobContainerClient cloudBlobContainer, MelveVia.Migrate.Common.SharePointMigrationApiStorage sharePointMigrationApiStorage)
        {
            ThrowIf.Argument.IsNull(cloudBlobContainer);
            ThrowIf.Argument.IsNull(sharePointMigrationApiStorage);
            _blobContainerClient = cloudBlobContainer;
            _name = cloudBlobContainer.Name;
            _storageUri = _blobContainerClient.Uri;
            _storage = sharePointMigrationApiStorage;
        }

        /// <summary>
        /// Builds the client straight from a container URI. The storage field is not set here and
        /// keeps the enum's default value, which DeleteIfExists and GetBlockBlobReference then use.
        /// </summary>
        public CloudContainerWrapper(Uri uri)
        {
            ThrowIf.Argument.IsNull(uri);

            // When the URI carries a SAS query string, the Azure client uses it to authorize its
            // requests.
            _blobContainerClient = new BlobContainerClient(uri);
            _name = _blobContainerClient.Name;
            _storageUri = _blobContainerClient.Uri;
        }

        /// <summary>
        /// CreateIfNotExists
        /// </summary>
        /// <returns></returns>
        public Response<BlobContainerInfo> CreateIfNotExists()
        {
            return _blobContainerClient.CreateIfNotExists();
        }

        /// <summary>
        /// CreateIfNotExistsAsync
        /// </summary>
        /// <returns></returns>
        public Task<Response<BlobContainerInfo>> CreateIfNotExistsAsync()
        {
            return _blobContainerClient.CreateIfNotExistsAsync();
        }

        /// <summary>
        /// DeleteIfExists
        /// </summary>
        /// <returns></returns>
        public bool DeleteIfExists()
        {
            // Only Import containers are deleted. For any other kind the call is logged at debug
            // level and reports false, as if there were nothing to delete.
            if (_storage != MelveVia.Migrate.Common.SharePointMigrationApiStorage.Import)
            {
                Logger.Debug(ADLogMessages.CloudContainerWrapperDeleteIfExists01, nameof(Interfaces.ICloudContainerWrapper.DeleteIfExists));
                return false;
            }

            // The Response<bool> converts implicitly to its value, which is false when the
            // container did not exist.
            return _blobContainerClient.DeleteIfExists();
        }

        /// <summary>
        /// GetBlockBlobReference
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Interfaces.ICloudBlobItem GetBlockBlobReference(string name)
        {
            ThrowIf.Argument.IsEmpty(name);
            // The blob client is built locally with no service call, so the blob need not exist
            // yet. The new wrapper carries this container's storage kind.
            return new AzureCloudBlobItem(_blobContainerClient.GetBlobClient(name), _storage);
        }

        public Uri GenerateSasUri(BlobSasBuilder blobSasBuilder)
        {
            ThrowIf.Argument.IsNull(blobSasBuilder);
            // The Azure SDK signs the SAS locally and can do so only when the container client
            // holds a shared key credential; otherwise it throws.
            return _blobContainerClient.GenerateSasUri(blobSasBuilder);
        }
    }
}
