/*
 * Object store used for migration data. It uploads, downloads, inspects, lists and deletes objects
 * by name, and checks the connection, bucket names and file sizes. It also builds metadata-listing
 * prefixes and turns JSON metadata streams into internal objects for a user. Init and
 * EncryptObjects are part of the contract.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public interface ICloudStorageService
    {
        string CloudStorageDomain { get; }
        string MetaDataPrefix { get; }
        
        bool EncryptObjects();
        string GetCloudStorageContentUrl(string objectName);
        /// <summary>
        /// The stream overload defaults requireEncryption to false, while the byte-array overload
        /// below defaults it to true, so leaving the flag out behaves differently between them.
        /// </summary>
        void UploadObject(CloudStorageContentReference reference, System.IO.Stream content, bool requireEncryption = false, string hash = null);
        void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true);
        /// <summary>
        /// Defaults to the Memory stream type and no temp file.
        /// </summary>
        IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.Memory, string tempFile = null);
        byte[] DownloadObjectBytes(string objectName);
        InternalCloudStorageObject GetCloudStorageObject(string objectName);
        /// <summary>
        /// Returns the objects under a prefix as a sequence. The next overload instead passes lists
        /// of objects to an action. Both default itemsWithMetadataOnly to true.
        /// </summary>
        IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null);
        void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null);
        /// <summary>
        /// Runs an action for each listed object id and reports per-item failures through a
        /// separate callback that takes the exception and a string.
        /// </summary>
        void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction);
        void DeleteObject(string objectName);

        bool HasItems(string prefix);
        void ValidateBucketName(string bucketName);

        bool IsValidFileSize(long fileSize);

        bool CheckStorageConnection();

        void Init();

        T CreateInternalObjectFromJsonMetaDataStream<T>(System.IO.Stream stream, string userId);
        void SetDocumentLocationProperties(InternalDocument document);
        /// <summary>
        /// Object type and file object type default to None, and the date range to null.
        /// </summary>
        List<string> BuildMetadataListPrefixes(string userId, string domainName, StorageObjectType objectType = StorageObjectType.None, DateTime? fromDate = null, DateTime? toDate = null, StorageFileObjectType fileObjectType = StorageFileObjectType.None);
    }
}
