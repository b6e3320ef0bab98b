/*
 * Wraps a BlobServiceClient to hand out container wrappers, page through containers by name prefix
 * and delete containers by name. Containers handed out by GetContainerReference are tagged Import,
 * which is the one storage kind whose wrapper will actually delete its container.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class CloudBlobClientWrapper : Interfaces.ICloudBlobClientWrapper
    {
        private readonly BlobServiceClient _blobServiceClient;

        public CloudBlobClientWrapper(BlobServiceClient cloudBlobClient)
        {
            ThrowIf.Argument.IsNull(cloudBlobClient);
            _blobServiceClient = cloudBlobClient;
        }

        /// <summary>
        /// GetContainerReference
        /// </summary>
        /// <param name="containerName"></param>
        /// <returns></returns>
        public MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces.ICloudContainerWrapper GetContainerReference(string containerName)
        {
            ThrowIf.Argument.IsNull(containerName);
            // Getting a container client builds it locally with no service call, so the container
            // need not exist yet. The Import tag lets DeleteIfExists on the returned wrapper go
            // through.
            return new CloudContainerWrapper(_blobServiceClient.GetBlobContainerClient(containerName), MelveVia.Migrate.Common.SharePointMigrationApiStorage.Import);
        }

        /// <summary>
        /// ListContainersSegmented
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="continuationToken"></param>
        /// <param name="pageSizeHint"></param>
        /// <returns></returns>
        public IEnumerable<global::Azure.Page<BlobContainerItem>> ListContainersSegmented(string prefix, string? continuationToken = null, int? pageSizeHint = null)
        {
            ThrowIf.Argument.IsEmpty(prefix);
            // Lists containers whose names start with the prefix, without metadata or deleted
            // containers. AsPages resumes from the continuation token when one is given. The page
            // size is only a hint, and pages are fetched lazily as the caller enumerates them.
            var key = _blobServiceClient.GetBlobContainers(
                                 BlobContainerTraits.None,
                                 BlobContainerStates.None,
                                 prefix).AsPages(continuationToken, pageSizeHint);

            return key;
        }

        /// <summary>
        /// DeleteContainer
        /// </summary>
        /// <param name="blobContainerName"></param>
        /// <returns></returns>
        public Response<bool> DeleteContainer(string blobContainerName)
        {
            ThrowIf.Argument.IsEmpty(blobContainerName);
            // DeleteIfExists reports false in the response value, rather than throwing, when no
            // container has that name.
            return _blobServiceClient.GetBlobContainerClient(blobContainerName).DeleteIfExists();
        }
    }
}
