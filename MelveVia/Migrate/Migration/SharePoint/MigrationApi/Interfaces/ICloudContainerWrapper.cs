using System;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// One blob container of a migration package, with the storage kind that decides whether the
    /// wrapper may delete it.
    /// </summary>
    public interface ICloudContainerWrapper
    {
        string Name { get; }
        Uri StorageUri { get; }
        Response<BlobContainerInfo> CreateIfNotExists();
        Task<Response<BlobContainerInfo>> CreateIfNotExistsAsync();
        bool DeleteIfExists();
        ICloudBlobItem GetBlockBlobReference(string name);
        Uri GenerateSasUri(BlobSasBuilder blobSasBuilder);
    }
}
