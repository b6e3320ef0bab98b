/*
 * Moves blob content between local temp files and storage for the queue-based manager. An upload
 * first writes the source to a temp file through WriteContent, which either copies it or encrypts
 * it and stores the IV in the blob's metadata. It then hashes that file with MD5 and uploads it
 * under the retry executer. The temp file is removed whether the upload succeeds or fails. A
 * download fetches the blob's attributes first, so the decrypt choice can use them, and may delete
 * the blob afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The transfer half of the queue-based manager: blobs go up encrypted with the package's AES
    /// key (the IV kept in the blob's IvBase64 metadata) or as they are, with their MD5 hash.
    /// </summary>
    public partial class AzureContainerQueueManager
    {
        /// <summary>
        /// Metadata key that carries the base64 IV returned by the encryption step.
        /// </summary>
        private const string IvMetadataKey = "IvBase64";

        private void DownloadBlobWithMetadata(ICloudContainerWrapper cloudContainerWrapper, string blobName, string encryptionKey,
            string downloadFilename, bool deleteCloudBlockBlob)
        {
            var cloudBlockBlob = cloudContainerWrapper.GetBlockBlobReference(blobName);
            // Fetching first reads the blob's metadata and properties from the service before the
            // decrypt decision below; a failing fetch goes through the retry executer.
            _retryExecuter.Execute(() => cloudBlockBlob.FetchAttributes(), "FetchAttributes " + blobName);

            // The decrypt flag is true only when a key is given and the blob passes
            // IsValidCloudSharePointBlob; with an empty key it is always false.
            DownloadFile(encryptionKey, downloadFilename, !string.IsNullOrEmpty(encryptionKey) && IsValidCloudSharePointBlob(cloudBlockBlob), cloudBlockBlob);

            if (deleteCloudBlockBlob)
            {
                // Deletion runs only after the download has returned, and it is not wrapped in the
                // retry executer.
                cloudBlockBlob.DeleteIfExists();
            }
        }

        /// <summary>
        /// Uploads the object, encrypted when a key is given, and returns its MD5 hash.
        /// </summary>
        private string UploadBlob(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId,
            string destinationContentHash, string testFilePath)
        {
            // A null fileId gives a temp file named after "object".
            var tempFile = GetTempFilePath(Path.GetFileName(fileId ?? "object"));
            try
            {
                using (var file = File.Create(tempFile))
                {
                    WriteContent(content, file, encryptionKey, cloudBlobItem);
                }

                // A caller-supplied hash is used as given; otherwise the hash is the MD5 of the
                // temp file, which holds ciphertext when a key was given. This value is also what
                // the method returns.
                var contentHash = string.IsNullOrEmpty(destinationContentHash) ? Md5Hex(tempFile) : destinationContentHash;
                // The test copy is taken from the temp file, so it holds the same bytes that are
                // uploaded.
                CopyTestFile(tempFile, testFilePath);
                _retryExecuter.Execute(() =>
                {
                    // The file is opened inside the retried action, so each attempt reads it from
                    // its start.
                    using var fileStream = File.OpenRead(tempFile);
                    // The hex hash is converted to bytes by StringUtil.StringToByteArray and
                    // passed with the upload as its content hash.
                    cloudBlobItem.UploadFromStream(fileStream, StringUtil.StringToByteArray(contentHash));
                }, "Upload " + fileId);

                return contentHash;
            }
            finally
            {
                // Runs on success and on failure, so the temp file does not outlive the call.
                SafeFileUtils.RemoveFileSafe(tempFile);
            }
        }

        private void UploadEncryptedFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document,
            string encryptionKey, string testFilePath)
        {
            UploadSourceFile(cloudBlobItem, streamGetter, document, encryptionKey, testFilePath);
        }

        private void UploadPlainFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document)
        {
            UploadSourceFile(cloudBlobItem, streamGetter, document, null, null);
        }

        private void UploadSourceFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document,
            string encryptionKey, string testFilePath)
        {
            var tempFile = GetTempFilePath(Path.GetFileName(document.Id ?? "upload"));
            try
            {
                // FileSystem documents are streamed with a length argument of 0, all others with
                // their FileSize.
                using (var sourceStream = streamGetter(null))
                using (var source = sourceStream.Stream(document, 0, document.StreamType == DocumentLocationType.FileSystem ? 0 : document.FileSize))
                using (var file = File.Create(tempFile))
                {
                    var iv = WriteContent(source, file, encryptionKey, cloudBlobItem);
                    // The document's IV is replaced only when encryption produced one; a plain
                    // copy returns an empty string and leaves any earlier IV in place.
                    if (!string.IsNullOrEmpty(iv))
                    {
                        document.InitializationVector = iv;
                    }
                }

                CopyTestFile(tempFile, testFilePath);
                // Unlike UploadBlob, this path always hashes the temp file; no caller-supplied
                // hash can take its place.
                UploadLocalFile(cloudBlobItem, tempFile, Md5Hex(tempFile), document);
            }
            finally
            {
                SafeFileUtils.RemoveFileSafe(tempFile);
            }
        }

        /// <summary>
        /// Copies the content, encrypting it when a key is given, and returns the base64 IV (empty
        /// when not encrypted).
        /// </summary>
        private static string WriteContent(Stream source, Stream target, string encryptionKey, ICloudBlobItem cloudBlobItem)
        {
            // A null or empty key means a byte-for-byte copy, and no IV metadata is written.
            if (string.IsNullOrEmpty(encryptionKey))
            {
                source.CopyTo(target);
                return string.Empty;
            }

            var iv = AzureContainerManager.Encrypt(source, target, encryptionKey);
            // The IV is written into the item's Metadata during WriteContent, which both upload
            // paths call before their upload.
            cloudBlobItem.Metadata[IvMetadataKey] = iv;
            return iv;
        }

        private static string Md5Hex(string filePath)
        {
            using var file = File.OpenRead(filePath);
            using var md5 = MD5.Create();
            // Each hash byte becomes two lowercase hex digits; for example, bytes 0xAB and 0x01
            // give "AB-01" from BitConverter and then "ab01".
            return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static void CopyTestFile(string filePath, string testFilePath)
        {
            if (!string.IsNullOrEmpty(testFilePath))
            {
                // An existing file at the test path is overwritten.
                File.Copy(filePath, testFilePath, true);
            }
        }
    }
}
