using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues.Models;
using MelveVia.Migrate.Common;

using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using NLog;
using ThrowIf = MelveVia.Migrate.Common.ThrowIf;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public partial class AzureContainerQueueManager
    {
        #region Members

        private readonly IRetryExecuter _retryExecuter;
        protected readonly Configuration Configuration;
        protected string _queueUri;
        protected string _siteUrl;
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureContainerQueueManager));
        private readonly IRetryExecuter NetworkRetryExecuter;
        public DateTime? QueueExpiryDateTime { get; set; }

        #endregion

        public AzureContainerQueueManager(Configuration configuration, IRetryExecuter retryExecuter)
        {
            Configuration = configuration;
            _retryExecuter = retryExecuter;
            // This is a separate retry policy just for polling messages: 10 attempts with delays
            // between 250 ms and 10 s. It does not depend on the injected retryExecuter.
            NetworkRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 250, 10000));
        }

        #region Public Methods

        public string GetCurrentQueueUri()
        {
            return _queueUri;
        }

        /// <summary>
        /// Downloads a file from azure storage along with any metadata AND (if the file is encrypted) any encryption info from the metadata. 
        /// </summary>
        /// <param name="cloudContainerWrapper"></param>
        /// <param name="blobName"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="downloadFilename"></param>
        /// <param name="deleteCloudBlockBlob"></param>
        public void DownloadFileWithMetadata(ICloudContainerWrapper cloudContainerWrapper, string blobName, string encryptionKey, string downloadFilename, bool deleteCloudBlockBlob = false)
        {
            DownloadBlobWithMetadata(cloudContainerWrapper, blobName, encryptionKey, downloadFilename, deleteCloudBlockBlob);
        }

        /// <summary>
        /// Download a log file from blob Storage 
        /// </summary>
        /// <param name="cloudContainerWrapper"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="deleteCloudBlockBlob"></param>
        /// <param name="downloadFilename"></param>
        /// <param name="blobName"></param>
        public void DownloadLogFile(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string downloadFilename, string blobName)
        {
            DownloadMetadataFile(cloudContainerWrapper, encryptionKey, deleteCloudBlockBlob, blobName, downloadFilename);
        }

        /// <summary>
        /// Sets the site URL that will be associated with the cloud storage container.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        public void SetCurrentSite(string siteUrl)
        {
            ThrowIf.Argument.IsNull(siteUrl, @"The Site Url is null");
            _siteUrl = siteUrl;
        }

        public bool ShouldRenewCreateQueue()
        {
            // CreateCloudQueue must have run first, because it sets the expiry date.
            if (!QueueExpiryDateTime.HasValue)
            {
                throw new SharePointMigrationException("The Queue expiry date is not set");
            }

            //The queue needs to be renewed if the difference in hours is less than 2 days
            return Math.Abs(QueueExpiryDateTime.Value.Subtract(DateTime.UtcNow).TotalHours) <= 48 ||
                   QueueExpiryDateTime.Value <= DateTime.UtcNow;
        }

        /// <summary>
        /// Monitors a Cloud storage queue provided at Initialization
        /// </summary>
        /// <param name="processMessages"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="cloudQueueWrapper"></param>
        public void CreateMonitorMigrationQueue(Action<List<string>> processMessages, CancellationToken cancellationToken, ICloudQueueWrapper cloudQueueWrapper)
        {
            Logger.Debug("Monitoring migration message {0} at {1} - Started", "migration Queue", cloudQueueWrapper.Name);
            MonitorQueue(cloudQueueWrapper, processMessages, cancellationToken);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uploads a file to azure storage - attempts to do this in chunks to increase the upload performance and resilience
        /// </summary>
        /// <param name="cloudBlobItem"></param>
        /// <param name="content"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="fileId"></param>
        /// <param name="destinationContentHash"></param>
        /// <param name="testFilePath"></param>
        /// <returns></returns>
        public string UploadObject(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId, string destinationContentHash = null, string testFilePath = null)
        {
            return UploadBlob(cloudBlobItem, content, encryptionKey, fileId, destinationContentHash, testFilePath);
        }

        /// <summary>
        /// Uploads the file.
        /// </summary>
        /// <param name="cloudBlobItem"></param>
        /// <param name="streamGetter"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="document">The document.</param>
        /// <param name="testFilePath"></param>
        public void UploadFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, string encryptionKey, InternalDocument document, string testFilePath = null)
        {
            //Should we delay based on user setting
            if (PlatformHelper.ShouldMigrateVersions(Configuration) && Configuration.ItemExportDelay > 0)
            {
                // The pause blocks the calling thread for ItemExportDelay milliseconds. It only
                // happens when versions are being migrated.
                Thread.CurrentThread.Join(Configuration.ItemExportDelay);
            }

            // An empty or null key means a plain upload. Any other value is treated as a Base64
            // AES key.
            if (!string.IsNullOrEmpty(encryptionKey))
            {
                UploadEncryptedFile(cloudBlobItem, streamGetter, document, encryptionKey, testFilePath);
            }
            else
            {
                UploadPlainFile(cloudBlobItem, streamGetter, document);
            }
        }

        /// <summary>
        /// Downloads a file from azure storage along with any metadata (Called from DownloadLogFile) 
        /// </summary>
        /// <param name="cloudContainerWrapper"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="deleteCloudBlockBlob"></param>
        /// <param name="blobName"></param>
        /// <param name="downloadFilename"></param>
        private void DownloadMetadataFile(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string blobName, string downloadFilename)
        {
            DownloadFileWithMetadata(cloudContainerWrapper, blobName, encryptionKey, downloadFilename, deleteCloudBlockBlob);
        }

        /// <summary>
        /// Handles the actual file download from the cloud (file only, not metadata)
        /// </summary>
        /// <returns></returns>
        private static void DownloadFile(string encryptionKey, string downloadFilename, bool encryptBlob, ICloudBlobItem cloudBlockBlob)
        {
            if (!encryptBlob)
            {
                using (var fileStream = File.Create(downloadFilename))
                {
                    cloudBlockBlob.DownloadToStream(fileStream);
                    // The seek happens after the download, just before the file is closed, so it
                    // has no effect on the output.
                    fileStream.Seek(0, SeekOrigin.Begin);
                }
            }
            else
            {
                //Get the Base64 IV stored in the blob metadata
                if (!cloudBlockBlob.Metadata.TryGetValue(@"IvBase64", out var ivBase64))
                {
                    throw new SharePointMigrationException("Unable to decrypt the file - metadata Iv is empty");
                }

                using var myAes = Aes.Create();
                //Set the key from the Base64 encryption key
                myAes.Key = Convert.FromBase64String(encryptionKey);
                //Set the IV from the Base64 metadata value
                myAes.IV = Convert.FromBase64String(ivBase64);

                var webResponse = cloudBlockBlob.Download();
                using var outFile = File.OpenWrite(downloadFilename);
                //Create the crypto stream
                using var cs = new CryptoStream(outFile, myAes.CreateDecryptor(myAes.Key, myAes.IV), CryptoStreamMode.Write);
                //Copy the contents of the back-up stream to the decrypted
                webResponse.Value.Content.CopyTo(cs);
                // The final padded block is flushed before the streams are disposed, so the tail
                // of the plaintext is written out.
                cs.FlushFinalBlock();
            }
        }

        private static bool UseExistingBlob(bool saveMetadataOnExistingBlob, ICloudBlobItem blobItem)
        {
            // This is true only when saving metadata is asked for and the blob lacks the IvBase64
            // marker.
            return saveMetadataOnExistingBlob && !IsValidCloudSharePointBlob(blobItem);
        }

        /// <summary>
        /// Determines whether [is valid cloud SharePoint BLOB] [the specified blobItem]. Valid blobs are marked
        /// as such by the IvBase64 metadata key, this means that the Blob came from our enterprise migration solution.
        /// </summary>
        /// <param name="blobItem">The blobItem.</param>
        /// <returns><c>true</c> if [is valid cloud SharePoint BLOB] [the specified blobItem]; otherwise, <c>false</c>.</returns>
        private static bool IsValidCloudSharePointBlob(ICloudBlobItem blobItem)
        {
            // Null metadata counts as not valid.
            return blobItem.Metadata?.ContainsKey("IvBase64") ?? false;
        }

        /// <summary>
        /// Checks the queue and triggers the migration for these site collections
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="processMessages"></param>
        /// <param name="cancellationToken"></param>
        private void MonitorQueue(ICloudQueueWrapper queue, Action<List<string>> processMessages, CancellationToken cancellationToken)
        {
            try
            {
                ThrowIf.Argument.IsNull(queue, "The queue was null");
                ThrowIf.Argument.IsNull(processMessages, "The function to process messages was null");
                ThrowIf.Argument.IsNull(cancellationToken, "The CancellationToken was null");

                // loop is the seconds to wait on an empty poll. It grows by 1 up to a cap of 10,
                // and resets to 0 whenever messages arrive.
                var loop = 0;
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Cancellation throws here, and the outer catch ends monitoring quietly.
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    try
                    {
                        //Poll for messages leaving a 90 second window for the message to be processed, otherwise after 90 seconds it will appear in the queue again
                        List<QueueMessage> queueMessages = null;
                        NetworkRetryExecuter.Execute(
                            () =>
                            {
                                var queueMessagesResponse =
                                    TaskHelper.ExecuteSyncTask(() => queue.GetMessagesAsync(TimeSpan.FromSeconds(90)));
                                queueMessages = queueMessagesResponse?.Value?.ToList();
                            },
                            "Get Messages", false, false);

                        if (queueMessages != null && queueMessages.Any())
                        {
                            var messages = new List<string>();

                            foreach (var message in queueMessages)
                            {
                                loop = 0;
                                messages.Add(message.MessageText);
                            }

                            //Process batch of messages...
                            processMessages(messages);

                            // Each message is deleted only after the batch has been processed. If
                            // processMessages fails, the messages reappear in the queue once the
                            // visibility window ends.
                            foreach (var message in queueMessages)
                            {
                                queue.DeleteMessage(message);
                            }
                        }
                        else
                        {
                            //Wait if no queue messages returned. Up to a maximum of 10 seconds before resuming
                            if (loop < 10)
                            {
                                loop = loop + 1;
                            }
                            if (Logger.IsTraceEnabled)
                            {
                                Logger.Trace("Waiting for messages on Queue {0}. {1} Second(s)", queue.Name, loop);
                            }
                            // Cancelling during the wait is caught by the inner catch. The loop
                            // then continues, and the next pass's check throws to the outer catch.
                            Task.Delay(TimeSpan.FromSeconds(loop), cancellationToken).Wait(cancellationToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        Logger.Debug("Stop request called from the CancellationToken");
                    }
                    catch (Exception ex)
                    {
                        // Any error other than cancellation is rethrown, which ends monitoring
                        // through the outer handler.
                        Logger.Error(ex, "Unable to retrieve messages from the SharePoint Online queue. {0}", ex.Message);
                        throw;
                    }
                }

            }
            catch (OperationCanceledException)
            {
                Logger.Debug("Migration Stop request called from the CancellationToken");
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogThrowException(ex, "Migration Unable to retrieve messages from the cloud queue. ");
            }
            finally
            {
                Logger.Debug("Migration: Monitoring Queue {0} ended. ", queue.Name);
            }
        }

        /// <summary>
        /// Builds a temp file name with the given suffix.
        /// </summary>
        /// <param name="suffix"></param>
        /// <returns></returns>
        private string GetTempFilePath(string suffix)
        {
            return Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + @"-" + suffix;
        }

        private void UploadLocalFile(ICloudBlobItem cloudBlockBlob, string filePath, string contentHash, InternalDocument document)
        {
            using (var fileStream = File.Open(filePath, FileMode.Open))
            {
                fileStream.Seek(0, SeekOrigin.Begin);

                //Upload the blob...
                cloudBlockBlob.UploadFromStream(fileStream, StringUtil.StringToByteArray(contentHash));

                // This check runs while the stream is still open and after the upload, so the
                // properties it reads should reflect the uploaded blob.
                CheckTransferIntegrity(cloudBlockBlob, contentHash);
            }

            document.DestinationContentHash = contentHash;
        }

        private static void CheckTransferIntegrity(ICloudBlobItem cloudBlockBlob, string contentHash)
        {
            string cloudContentHash = null;
            // If the service reports no hash, or the local hash is empty, the comparison is
            // skipped.
            if (cloudBlockBlob.BlobProperties?.ContentHash != null)
            {
                // The cloud hash is formatted as hyphen-free lowercase hex so it can be compared
                // with the local hash string.
                cloudContentHash = BitConverter.ToString(cloudBlockBlob.BlobProperties.ContentHash).Replace(@"-", string.Empty).ToLowerInvariant();
            }

            //Integrity check - not supplying encryption key...
            if (!string.IsNullOrEmpty(contentHash) && !string.IsNullOrEmpty(cloudContentHash))
            {
                var compareCloudContentHash = cloudContentHash.Replace(@"-", string.Empty).ToLower();
                if (!string.IsNullOrEmpty(compareCloudContentHash) && contentHash.ToLower() != compareCloudContentHash)
                {
                    throw new SharePointMigrationException($"File corruption file not uploaded - Blob Cloud hash: {compareCloudContentHash}, Local file hash {contentHash}");
                }
            }
        }

        #endregion
    }
}
