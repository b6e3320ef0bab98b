using System.Collections.Generic;
using System.IO;
using Azure;
using Azure.Storage.Blobs.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// One blob of a container, with the metadata and properties last read from the service.
    /// </summary>
    public interface ICloudBlobItem
    {
        IDictionary<string, string> Metadata { get; }
        IBlobProperties BlobProperties { get; }
        void FetchAttributes();
        bool Exists();
        void CreateSnapshot();
        void DeleteIfExists();
        void DownloadToStream(Stream memoryStream);
        Response<BlobDownloadInfo> Download();
        void UploadFromStream(Stream msEncrypt, byte[] contentHash = null);
    }
}
