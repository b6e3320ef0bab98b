/*
 * Declares the container manager's operations: choosing the current site, creating or refreshing
 * and deleting package containers, and moving content into and out of blobs. Both upload methods
 * take an encryption key and an optional path for a test copy, and UploadObject returns a string.
 */
using System.IO;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// Provides the containers of import packages and moves files and objects into them.
    /// </summary>
    public interface IAzureContainerManager
    {
        void SetCurrentSite(string siteUrl);

        ProvisionedMigrationContainersInfo CreateRefreshContainers();

        void DeleteContainers();

        bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper);

        string UploadObject(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId, string destinationContentHash = null, string testFilePath = null);

        void UploadFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, string encryptionKey, InternalDocument document, string testFilePath = null);

        /// <summary>
        /// deleteCloudBlockBlob asks for the blob to be removed once it has been downloaded to
        /// downloadFilename.
        /// </summary>
        void DownloadLogFile(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string downloadFilename, string blobName);
    }
}
