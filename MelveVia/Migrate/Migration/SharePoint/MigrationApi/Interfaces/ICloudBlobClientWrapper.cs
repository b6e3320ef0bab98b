/*
 * Gives access to the account's blob containers: a reference by name, a paged listing filtered by
 * name prefix, and deletion by name.
 */
using System.Collections.Generic;
using Azure;
using Azure.Storage.Blobs.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudBlobClientWrapper
    {
        ICloudContainerWrapper GetContainerReference(string containerName);
        IEnumerable<Page<BlobContainerItem>> ListContainersSegmented(string prefix, string continuationToken = null, int? pageSizeHint = null);
        Response<bool> DeleteContainer(string blobContainerName);
    }
}
