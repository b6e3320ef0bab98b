/*
 * Stores, reads, lists and deletes migration objects in a Google Cloud Storage bucket, chosen by
 * the export or import direction given to the constructor. Init must run first: it loads an
 * optional Base64 key file, validates the bucket name and creates the StorageClient that later
 * calls use. Uploads pass through the compressor, get URL-encoded metadata and either a
 * customer-supplied key or a KMS key, and run under a retry executer that can resume a saved
 * session for seekable file streams. Downloads read the object's metadata to decide on decryption
 * and decompression, check the stored MD5 against the hash computed while writing, and return a
 * stream rewound to the start. Takeout users are found by listing objects and taking a path
 * segment from each matching name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Cloud.Storage.V1;
using Google.Apis.Download;
using Google.Apis.Upload;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using System.Text;
using Object = Google.Apis.Storage.v1.Data.Object;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Google.CloudStorage
{
    public class GoogleCloudStorageService : CloudStorageService
    {
        /// <summary>
        /// Base64 text read from the key file in Init. It is used as the customer-supplied key both
        /// when uploading and when downloading objects flagged as encrypted. It stays null when no
        /// key path is configured.
        /// </summary>
        private string _googleCloudStorageDecryptionKey;
        /// <summary>
        /// Empty on export, so KMS encryption applies only to imports.
        /// </summary>
        private readonly string _googleCloudStorageKMSKeyFullName;
        private readonly string _encryptionKeyFilePath;

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(nameof(GoogleCloudStorageService));
        /// <summary>
        /// Guards Init so that concurrent callers load the key and create the client only once.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Created in Init. The storage calls below dereference it, so Init must have completed
        /// before they run.
        /// </summary>
        private StorageClient _client;

        /// <summary>
        /// Set only after every Init step succeeds, so an Init that threw can be called again.
        /// </summary>
        private bool _isMigrationInitialized;

        public GoogleCloudStorageService(
            Configuration configuration,
            bool isExport,
            UserConfiguration userConfiguration = null,
            params StorageObjectType[] objectTypes) :
            base(configuration, isExport, configuration.GoogleCloudStorageExportPageSize, userConfiguration, objectTypes)
        {
            // Export reads from the export bucket with the decryption key path. Import writes to
            // the import bucket with the KMS key name and the encryption key path.
            _bucketName = isExport ? configuration.GoogleCloudStorageBucketNameExport : configuration.GoogleCloudStorageBucketNameImport;
            _googleCloudStorageKMSKeyFullName = isExport ? string.Empty : configuration.GoogleCloudStorageKMSKeyFullNameImport;
            _encryptionKeyFilePath = isExport ? configuration.GoogleCloudStorageDecryptionKeyPathExport : configuration.GoogleCloudStorageEncryptionKeyPathImport;
        }

        public override string MetaDataPrefix => "x-gcs-";

        public override void Init()
        {
            lock (_lock)
            {
                if (!_isMigrationInitialized)
                {
                    try
                    {
                        logger.Debug("{MethodName} checking path {EncryptionKeyFilePath}", nameof(Init), _encryptionKeyFilePath);
                        if (!string.IsNullOrEmpty(_encryptionKeyFilePath))
                        {
                            try
                            {
                                // The key file content is taken as UTF-8 text. The next line only
                                // checks that it decodes as Base64 and discards the bytes, so a
                                // bad file fails here and not on the first upload or download. Any
                                // exception in this block becomes InvalidKeyFileException.
                                _googleCloudStorageDecryptionKey = Encoding.UTF8.GetString(CertificateHelper.GetFileData(Configuration, _encryptionKeyFilePath));

                                // check it is valid Base64
                                Convert.FromBase64String(_googleCloudStorageDecryptionKey);
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, "Error while loading GCS encryption/decryption key file.");
                                throw new InvalidKeyFileException("Error while loading GCS encryption/decryption key file.", ex);
                            }
                        }

                        // validate bucket name.
                        ValidateBucketName(_bucketName);

                        // The bucket name has already been checked, so an invalid name fails
                        // before any client is built. base.Init runs only after the client exists.
                        _client = GetStorageClient(Configuration, UserConfiguration, IsExport);
                        base.Init();
                        _isMigrationInitialized = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Failed to Initialise");
                        throw;
                    }
                }
            }
        }

        public override bool EncryptObjects()
        {
            // True when either a KMS key name (import only) or a key file is configured.
            // UploadObjectToGoogleStorage uses the key file when both are set.
            return !string.IsNullOrEmpty(_googleCloudStorageKMSKeyFullName) || !string.IsNullOrEmpty(_googleCloudStorageDecryptionKey);
        }

        public override string GetCloudStorageContentUrl(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            return $"https://storage.cloud.google.com/{_bucketName}/{objectName}";
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream and delegates with no source hash, so deprovisioning
        /// verification happens only if the compressor supplies a hash. Unlike the stream overload,
        /// this one requests encryption by default.
        /// </summary>
        public override void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsNull(content, nameof(content));

            using (var stream = new MemoryStream(content))
            {
                UploadObject(reference, stream, requireEncryption, null);
            }
        }

        public override void UploadObject(CloudStorageContentReference reference, Stream content, bool requireEncryption = false, string md5hash = null)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsNull(content, nameof(content));

            try
            {
                // Once the content is compressed, the caller's hash no longer describes the bytes
                // being stored. The compressor's hash replaces it, and an empty compressor hash
                // clears it so verification is skipped. Uncompressed content keeps the caller's
                // md5hash.
                using (var compressedContent = Compressor.CompressContentIfRequired(reference, content))
                {

                    if (compressedContent.IsCompressed)
                    {
                        md5hash = string.IsNullOrEmpty(compressedContent.Hash) ? null : compressedContent.Hash;
                    }

                    UploadObjectToGoogleStorage(reference, compressedContent, requireEncryption, md5hash);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed Uploading Cloud Storage Object: {ReferenceObjectName}", reference.ObjectName);
                throw;
            }
        }

        /// <summary>
        /// Builds the object's metadata and encryption options and uploads with retries. In
        /// deprovisioning mode it then reads the stored object back to compare its MD5 with
        /// md5Hash, and deletes the object on a mismatch.
        /// </summary>
        private void UploadObjectToGoogleStorage(CloudStorageContentReference reference, CloudStorageContent compressedContent, bool requireEncryption, string md5Hash)
        {
            // Declared outside the retried lambda so that a session started in one attempt is
            // reused by the next. The lambda clears it when a resumed session turns out to be
            // gone.
            Uri resumeSessionUri = null;

            logger.Trace("Uploading object : {ReferenceObjectName} to {BucketName}", reference.ObjectName, _bucketName);

            // Associate metadata and content type with Google Cloud Storage object
            var googleCloudStorageData = new Object
            {
                Bucket = _bucketName,
                Name = reference.ObjectName
            };

            AddContentTypeHeader(reference, googleCloudStorageData);
            AddMetadataHeaders(reference, googleCloudStorageData);

            var uploadObjectOptions = new UploadObjectOptions
            {
                ChunkSize = 20 * 1024 * 1024, // 20 MB
            };

            // Encryption needs both the caller's request and a configured key. The CM_Encrypted
            // metadata flag set here is what DownloadObject checks before it attaches the key. The
            // key file takes precedence over the KMS key.
            if (requireEncryption && EncryptObjects())
            {
                SetGoogleCloudStorageDataMetadataCMEncryption(googleCloudStorageData);

                if (!string.IsNullOrEmpty(_googleCloudStorageDecryptionKey))
                {
                    uploadObjectOptions.EncryptionKey = EncryptionKey.Create(Convert.FromBase64String(_googleCloudStorageDecryptionKey));
                    logger.Trace("Uploading with encryption key.");
                }
                else
                {
                    uploadObjectOptions.KmsKeyName = _googleCloudStorageKMSKeyFullName;
                    logger.Trace("Uploading with kms key {KmsKeyFullName}.", _googleCloudStorageKMSKeyFullName);
                }
            }

            logger.Trace("Upload client created: {ReferenceObjectName}", reference.ObjectName);
            ResumableUpload resumableUpload;

            // The same executer is reused below for the metadata read-back during verification.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(3, 1000, 10000));
            retryExecuter.Execute(
                () =>
                {
                    logger.Trace("Starting file upload: {ReferenceObjectName}", reference.ObjectName);
                    var reset = false;
                    IUploadProgress uploadProgress;
                    // Only SeekableFileDownloadStream content uses an explicit resumable session.
                    // The first attempt creates the uploader and starts the session. A later
                    // attempt rebuilds the upload from the saved session URI and sets reset, so a
                    // failure on a resumed session can be told apart from a first-attempt failure.
                    if (compressedContent.ContentAsStream is SeekableFileDownloadStream)
                    {
                        logger.Trace($"Uploading object using ResumableUpload with session Uri.");
                        compressedContent.ContentAsStream.Flush();
                        if (resumeSessionUri == null)
                        {
                            resumableUpload = _client.CreateObjectUploader(googleCloudStorageData, compressedContent.ContentAsStream, uploadObjectOptions);
                            try
                            {
                                resumeSessionUri = TaskHelper.ExecuteSyncTask(() => resumableUpload.InitiateSessionAsync());
                            }
                            catch (GoogleApiException gex)
                            {
                                // A 404 while starting the session means the bucket is missing, so
                                // it is rethrown as NonRetryableException naming the bucket. Other
                                // API errors are rethrown unchanged.
                                if (gex.HttpStatusCode == HttpStatusCode.NotFound)
                                {
                                    logger.Warn(gex, "Initiate upload session error, bucket not found");
                                    throw new NonRetryableException("The specified bucket: " + _bucketName + ", does not exist.");
                                }
                                throw;
                            }
                        }
                        else
                        {
                            reset = true;
                            resumableUpload = ResumableUpload.CreateFromUploadUri(resumeSessionUri, compressedContent.ContentAsStream);
                        }
                    }
                    else
                    {
                        // Other streams restart from the beginning on each attempt. A seekable
                        // stream is rewound and a new uploader is created. A non-seekable stream
                        // is read from its current position.
                        if (compressedContent.ContentAsStream.CanSeek)
                        {
                            compressedContent.ContentAsStream.Seek(0, SeekOrigin.Begin);
                        }
                        resumableUpload = _client.CreateObjectUploader(googleCloudStorageData, compressedContent.ContentAsStream, uploadObjectOptions);
                    }
                    // ResumeAsync with the session URI continues the saved session; without one,
                    // the uploader runs its own upload. The outcome comes back as a progress
                    // report rather than an exception, so failure is checked below.
                    uploadProgress = TaskHelper.ExecuteSyncTask(() => resumeSessionUri != null ? resumableUpload.ResumeAsync(resumeSessionUri) : resumableUpload.ResumeAsync());

                    logger.Trace("File upload: {ReferenceObjectName}, status: {ProgressStatus}, bytes sent: {ProgressBytesSent}", reference.ObjectName, uploadProgress.Status, uploadProgress.BytesSent);
                    if (uploadProgress.Status == UploadStatus.Failed)
                    {
                        logger.Warn(uploadProgress.Exception, "Upload object error: " + reference.ObjectName);
                        // A 404 from a resumed session (reset) drops the saved URI and rethrows,
                        // so the next attempt starts a fresh session. A 404 on a first attempt is
                        // reported as a missing bucket. Any other failure rethrows the uploader's
                        // exception.
                        if (uploadProgress.Exception is GoogleApiException gex && gex.HttpStatusCode == HttpStatusCode.NotFound)
                        {
                            if (reset)
                            {
                                resumeSessionUri = null;
                                throw uploadProgress.Exception;
                            }
                            throw new NonRetryableException("The specified bucket: " + _bucketName + ", does not exist.");
                        }
                        throw uploadProgress.Exception;
                    }
                },
                "UploadObject",
                false,
                false);

            logger.Trace("Uploaded object: {ReferenceObjectName} to {BucketName}", reference.ObjectName, _bucketName);

            // Verification runs only in deprovisioning mode with a known hash. The stored Base64
            // MD5 is decoded and turned into a string by StringUtil.ByteArrayToString, so md5Hash
            // must be in that same form to compare equal.
            if (Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(md5Hash))
            {
                var uploadedObject = retryExecuter.Execute(
                    () => _client.GetObject(_bucketName, reference.ObjectName),
                    "Download Metadata",
                    null,
                    false);

                if (uploadedObject == null)
                {
                    throw new GoogleCloudStorageImporterException($"Unable to retrieve uploaded object metadata for verification");
                }

                var uploadedHash = StringUtil.ByteArrayToString(Base64.Decode(uploadedObject.Md5Hash));

                // On a mismatch the object is deleted before the exception, so the failed item
                // leaves no stored copy. DeleteObject treats an object that is already missing as
                // deleted.
                if (!md5Hash.Equals(uploadedHash))
                {
                    logger.Warn("Uploaded object hash: {UploadedObjectHash} does match source hash: {Md5hash}, deleting object: {ReferenceObjectName}", uploadedHash, md5Hash, reference.ObjectName);
                    DeleteObject(reference.ObjectName);
                    throw new GoogleCloudStorageImporterException($"Uploaded message hash does not match, this item has failed to upload");
                }
                logger.Trace("Uploaded object hash: {UploadedObjectHash} matches source hash for object: {ReferenceObjectName}", uploadedHash, reference.ObjectName);
            }
        }

        /// <summary>
        /// Each retry attempt fetches the metadata again, creates fresh streams and downloads
        /// again. The returned hashed stream is rewound to position 0 for the caller.
        /// </summary>
        public override IHashedStream DownloadObject(string objectName, StreamType streamType = default, string tempFile = null)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            logger.Trace("Downloading {ObjectName} from bucket {BucketName}", objectName, _bucketName);

            try
            {
                var downloadedStream = new RetryExecuterBase(
                    new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(
                    () =>
                    {
                        (IHashedStream hashedStream, bool complete) stream = default;
                        (IHashedStream hashedStream, bool complete) tempStream = default;

                        try
                        {
                            var storageObject =_client.GetObject(_bucketName, objectName);
                            // Reads CM_Compressed from the object's metadata to choose between the
                            // direct and the decompressing path below.
                            IsObjectCompressed(storageObject, out var objectIsCompressed, out var gcsHash);

                            var downloadOptions = new DownloadObjectOptions
                            {
                                ChunkSize = 2048000
                            };

                            // The customer key is attached only when the object carries the
                            // CM_Encrypted flag and a key file was loaded in Init.
                            if (IsObjectCMEncrypted(storageObject) && !string.IsNullOrEmpty(_googleCloudStorageDecryptionKey))
                            {
                                downloadOptions.EncryptionKey = EncryptionKey.Create(Convert.FromBase64String(_googleCloudStorageDecryptionKey));
                            }

                            // Compressed objects are first written to a stream without the temp
                            // file, because tempFile is kept for the decompressed output.
                            // Uncompressed objects go straight to a stream that may use tempFile.
                            // The complete flag from CreateStream marks an Rfc822CryptoStream that
                            // needs CompleteWrite after writing.
                            stream = objectIsCompressed ?
                                CreateStream(
                                    streamType,
                                    null) :
                                CreateStream(
                                    streamType,
                                    tempFile);

                            logger.Trace("Starting download GCS object {ObjectName}", objectName);
                            // In IsMaasMigrationMode the download is watched by a stall monitor.
                            // Otherwise the client downloads synchronously into the stream.
                            if(MigrationModeResolver.IsMaasMigrationMode)
                            {
                                DownloadObjectWithHealthCheck(stream, storageObject, downloadOptions);
                            } else
                            {
                                _client.DownloadObject(storageObject, stream.hashedStream.Stream, downloadOptions);
                            }
                            if (stream.complete)
                            {
                                ((Rfc822CryptoStream)stream.hashedStream.Stream).CompleteWrite();
                            }

                            // The stored MD5 covers the bytes as stored, so for compressed objects
                            // it is checked against the compressed stream's hash before
                            // decompression. Export compares SourceHash and import compares
                            // DestinationHash. Objects without an MD5 skip the check.
                            var md5 = string.IsNullOrEmpty(storageObject.Md5Hash) ? null : StringUtil.ByteArrayToString(Base64.Decode(storageObject.Md5Hash));

                            if (!string.IsNullOrEmpty(md5))
                            {
                                var hash = IsExport ? stream.hashedStream.SourceHash : stream.hashedStream.DestinationHash;

                                if (!hash.Equals(md5))
                                {
                                    throw new GoogleCloudStorageExporterException("Downloaded object hash does not match stored object hash");
                                }

                                logger.Trace("Downloaded object hash: {Md5hash} matches stored object hash", md5);

                            }

                            // Decompression writes into a second stream, which is completed if
                            // needed, rewound and returned in place of the compressed one.
                            if (objectIsCompressed)
                            {
                                tempStream = CreateStream(
                                    streamType,
                                    tempFile);

                                Compressor.DecompressContent(objectName, stream.hashedStream.Stream, tempStream.hashedStream.Stream);

                                if (tempStream.complete)
                                {
                                    ((Rfc822CryptoStream)tempStream.hashedStream.Stream).CompleteWrite();
                                }

                                tempStream.hashedStream.Stream.Seek(0, SeekOrigin.Begin);
                                return tempStream.hashedStream;
                            }

                            return stream.hashedStream;

                        }
                        catch
                        {
                            // Disposes whichever streams this attempt created before rethrowing,
                            // so a retry starts with new streams. tempStream is still default when
                            // it was never created, hence the null-conditional calls.
                            stream.hashedStream?.Stream?.Dispose();
                            tempStream.hashedStream?.Stream?.Dispose();
                            throw;
                        }
                    },
                    "GetObject",
                    null,
                    false);

                downloadedStream.Stream.Seek(0, SeekOrigin.Begin);
                return downloadedStream;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to get google object: {ObjectName}", objectName);
                throw;
            }
        }

        /// <summary>
        /// Starts an asynchronous download with a progress callback and polls until the download
        /// task completes. The captured threadId is only logged, to tie progress lines to the
        /// calling thread.
        /// </summary>
        private void DownloadObjectWithHealthCheck((IHashedStream hashedStream, bool complete) stream, Object storageObject, DownloadObjectOptions downloadOptions)
        {
            var threadId = Environment.CurrentManagedThreadId;
            var healthCheckTimestamp = DateTime.UtcNow;
            // Progress reports arrive outside this thread and write the captured
            // healthCheckTimestamp that the loop below reads. Errors inside the callback are
            // logged so they cannot disturb the download.
            var progress = new Progress<IDownloadProgress>(progress =>
            {
                try
                {
                    healthCheckTimestamp = DateTime.UtcNow;
                    var progressInfo = $"Parent thread id: [{threadId}] bytes: {progress.BytesDownloaded}, status: {progress.Status}";
                    if (progress.Exception != null)
                    {
                        progressInfo += $", exception {progress.Exception}";
                    }
                    logger.Debug(progressInfo);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Progress update error");
                }
            });

            var source = new CancellationTokenSource();
            var healthCheckCancellationToken = new CancellationTokenSource();
            var downloadTask = _client.DownloadObjectAsync(
                                    storageObject,
                                     stream.hashedStream.Stream,
                                     downloadOptions,
                                     source.Token,
                                     progress);
            // When the download finishes, whether it succeeded or failed, the continuation cancels
            // the health-check token. That ends the current ten-minute delay at once instead of
            // letting it run out.
            downloadTask.ContinueWith(
                                            _ =>
                                            {

                                                healthCheckCancellationToken.Cancel();
                                            });

            // Monitoring Downloading object process to check it is stuck for some mysterious reason (can be caused by internet provider problem)
            // We are checking the latest download progress time  and if it is not updated for 3 hours we will kill this download process
            // In case of poor internet connection we will still monitor download process according last datetime update and will keep waiting for downloading
            do
            {
                try
                {
                    // Cancelling the delay shows up either as OperationCanceledException or
                    // wrapped in AggregateException. Both are swallowed so the loop re-checks
                    // IsCompleted. Worked case: last progress at 01:00 and a check at 04:10 find
                    // the stamp older than three hours, so the download is cancelled and the
                    // exception is thrown.
                    TaskHelper.ExecuteSyncTask(() => Task.Delay(TimeSpan.FromMinutes(10), healthCheckCancellationToken.Token));
                    logger.Debug("Health check downloading object process, healthCheckTimestamp: {HealthCheckTimestamp}", healthCheckTimestamp);

                    if (healthCheckTimestamp < DateTime.UtcNow.AddHours(-3))
                    {
                        source.Cancel();
                        throw new GoogleCloudStorageExporterException($"The downloading object process is stuck since {healthCheckTimestamp}");
                    }

                }
                catch (AggregateException ex)
                {
                    try
                    {
                        // Handle throws a new AggregateException when any inner exception is not a
                        // cancellation. That exception is logged and polling continues.
                        ex.Handle(e => e is OperationCanceledException);
                        logger.Trace("Tracking download process was cancelled");
                    }
                    catch (Exception failedDelayEx)
                    {
                        logger.Error(failedDelayEx, "Tracking download process error");
                    }
                }
                catch (OperationCanceledException)
                {
                    logger.Trace("Tracking download process was cancelled");
                }
                catch (GoogleCloudStorageExporterException)
                {
                    // Only the stall exception leaves the loop. Other monitoring errors are logged
                    // and polling goes on.
                    throw;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Tracking download process error");
                }
            } while (!downloadTask.IsCompleted);

            // Raises the download task's own exception, if it has one, once the loop has seen the
            // task complete.
            downloadTask.GetAwaiter().GetResult();

        }

        /// <summary>
        /// Downloads into a memory stream, copies it out as a byte array and disposes the stream
        /// after copying.
        /// </summary>
        public override byte[] DownloadObjectBytes(string objectName)
        {
            using (var stream = DownloadObject(objectName, StreamType.MemoryStream).Stream)
            {
                return stream.CopyAsByteArray(true);
            }
        }

        /// <summary>
        /// Returns null both for a missing object and for any other failure, which is logged.
        /// Callers cannot tell these cases apart from the result.
        /// </summary>
        public override InternalCloudStorageObject GetCloudStorageObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            try
            {
                var result = _client.GetObject(_bucketName, objectName);
                if (result != null)
                {
                    return ConvertCloudStorageObject(result);
                }
            }
            catch (Exception ex)
            {
                if (ex is GoogleApiException gex && gex.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                logger.Error(ex, "Failed checking Cloud Storage Object: {ObjectName}", objectName);
            }
            return null;
        }

        /// <summary>
        /// Gathers every page that the callback overload delivers into one list, so the whole
        /// listing is held in memory before it is returned.
        /// </summary>
        public override IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            var cloudStorageObjects = new List<InternalCloudStorageObject>();

            ListObjects(
                prefix,
                result => { cloudStorageObjects.AddRange(result); },
                itemsWithMetadataOnly,
                cancellationToken);

            return cloudStorageObjects;
        }

        public override void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            ThrowIf.Argument.IsNull(action, nameof(action));

            try
            {
                var page = 1;
                // The same options object carries the page token across loop turns and across
                // retry attempts, because it is declared outside the retried lambda. A failure
                // while reading a page retries from that page. A failure in the callback retries
                // the page whose token has not yet advanced, so that page can reach the action a
                // second time.
                var listObjectsOptions = new ListObjectsOptions { PageSize = PageSize };

                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000))
                    .Execute(() =>
                    {
                        do
                        {
                            // Check for cancellation
                            if (cancellationToken?.IsCancellationRequested == true)
                            {
                                // Cancellation ends the listing quietly. Pages already passed to
                                // the action stand, and no exception is raised.
                                break;
                            }
                            logger.Trace("List Objects for Prefix: {Prefix}, Page {Page}", prefix, page);

                            // ReadPage fetches one page of up to PageSize objects and exposes
                            // NextPageToken; an empty token ends the loop. Example: 250 objects
                            // with PageSize 100 give pages of 100, 100 and 50. The page counter is
                            // used only for logging.
                            var result = _client.ListObjects(_bucketName, prefix, listObjectsOptions).ReadPage(PageSize);

                            var cloudStorageObjects = new List<InternalCloudStorageObject>();

                            foreach (var item in result)
                            {
                                var cloudStorageObject = ConvertCloudStorageObject(item);
                                cloudStorageObjects.Add(cloudStorageObject);
                            }

                            ProcessCloudStorageObjects(
                                action,
                                cloudStorageObjects,
                                itemsWithMetadataOnly);
                            listObjectsOptions.PageToken = result.NextPageToken;
                            page++;
                        } while (!string.IsNullOrEmpty(listObjectsOptions.PageToken));
                    },
                    "ListObjects",
                    false,
                    false);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to List Objects for: {Prefix}", prefix);
                throw;
            }
        }

        public override bool HasItems(string prefix)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            try
            {
                // Any stops at the first object, so at most the first page is requested. Errors
                // are logged and rethrown.
                return _client
                    .ListObjects(_bucketName, prefix, new ListObjectsOptions { PageSize = PageSize })
                    .Any();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to Check Items for : {Prefix}", prefix);
                throw;
            }
        }

        public override void ValidateBucketName(string bucketName)
        {
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));

            // The pattern needs at least two characters, a lowercase letter or digit at both ends,
            // no two dots in a row, and only the listed characters in between. Examples: 'a' fails
            // the pattern; 'ab' passes it but fails the length check below; 'logs.archive' goes to
            // the dotted branch.
            bool validName = Regex.IsMatch(bucketName, @"^[a-z0-9](?!.*?\.\.)[a-z0-9-_.]*[a-z0-9]$");

            if (!validName)
            {
                throw new InvalidDataValueException("Bucket names must contain only lowercase letters, numbers, dashes (-), underscores (_), and dots (.). \r\n                                             Bucket names must start and end with a number or letter. Bucket names must not contain two dots in a row. ");
            }

            // Dotted names may be up to 222 characters long, with each dot-separated part up to
            // 63. Undotted names must be 3 to 63 characters. Example: a 70-character name without
            // dots throws the under-64 message.
            if (bucketName.Contains("."))
            {
                if (bucketName.Length > 222)
                {
                    throw new InvalidDataValueException("Bucket name containing dots should be lower than 222 characters");
                }

                string[] components = bucketName.Split('.');
                foreach (string component in components)
                {
                    if (component.Length > 63)
                    {
                        throw new InvalidDataValueException("Bucket name containing dots can contain up to 222 characters, but each dot-separated component can be no longer than 63 characters.");
                    }
                }
            }
            else
            {

                if (bucketName.Length < 3 || bucketName.Length > 63)
                {
                    if (bucketName.Length < 3)
                    {
                        throw new InvalidDataValueException("Bucket name should be greater than 2 characters");
                    }
                    if (bucketName.Length > 63)
                    {
                        throw new InvalidDataValueException("Bucket name should be lower than 64 characters");
                    }
                }
            }
        }

        public override bool IsValidFileSize(long fileSize)
        {
            ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));

            // Negative sizes throw. A size equal to GoogleCloudStorageMaxFileSizeImport is still
            // valid; only larger sizes fail.
            if (fileSize > Configuration.GoogleCloudStorageMaxFileSizeImport)
            {
                return false;
            }

            return true;
        }

        public override bool CheckStorageConnection()
        {
            try
            {
                // Init does nothing after its first success. Reading at most the first object
                // proves that the bucket can be reached.
                Init();
                _client.ListObjects(_bucketName).FirstOrDefault();

                if (!IsExport && !string.IsNullOrEmpty(_googleCloudStorageKMSKeyFullName))
                {
                    // validate key
                    // this is required as an invalid key would cause upload and download failures.
                    // with the ListObjects() call it has been shown that the migrator will not catch this
                    using (var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(@"MelveVia Migrate Connection Test file, should be removed by MelveVia Migrate after connection test, if found left over, please remove manually.")))
                    {
                        // The GUID in the name keeps concurrent connection tests from colliding.
                        // The object is deleted right after it is uploaded with the KMS key.
                        var testObject = new Object
                        {
                            Bucket = _bucketName,
                            Name = $"MelveVia-Migrate-Connection-Test-{Guid.NewGuid()}.txt",
                        };
                        var testUploadOptions = new UploadObjectOptions
                        {
                            ChunkSize = 256 * 1024, // 256 KB
                            KmsKeyName = _googleCloudStorageKMSKeyFullName
                        };
                        _client.UploadObject(testObject, stream, testUploadOptions);
                        _client.DeleteObject(testObject.Bucket, testObject.Name);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // A 404 anywhere in the test is reported as a missing bucket. An
                // AggregateException with exactly one inner exception is unwrapped, so callers see
                // the underlying error.
                if (ex is GoogleApiException gex && gex.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    logger.Error(ex, "The specified bucket {BucketName} does not exist", _bucketName);
                    throw new GoogleCloudStorageImporterException("The specified bucket " + _bucketName + " does not exist.", ex);
                }

                logger.Error(ex, "Failed Checking Storage Connection: {BucketName}", _bucketName);
                if (ex is AggregateException aggregateEx && aggregateEx.InnerExceptions != null && aggregateEx.InnerExceptions.Count == 1)
                {
                    throw ex.InnerException;
                }
                throw;
            }
        }

        public override void DeleteObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            logger.Trace("Deleting Object {ObjectName} from Bucket {BucketName}",
                objectName,
                _bucketName);

            // A missing object counts as deleted, so deleting twice, or deleting again after an
            // attempt that already succeeded, does not fail. Other errors are logged and rethrown
            // to the retry executer.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 5000, 10000));
            retryExecuter.Execute(
                () =>
                {
                    try
                    {
                        _client.DeleteObject(_bucketName, objectName);

                        logger.Trace("Deleted Object {ObjectName} from Bucket {BucketName}",
                            objectName,
                            _bucketName);
                    }
                    catch (Exception ex)
                    {
                        if (ex is GoogleApiException gex && gex.HttpStatusCode == HttpStatusCode.NotFound)
                        {
                            logger.Trace(ex, "Unable to Delete blob: {ObjectName} as it does not exist", objectName);
                        }
                        else
                        {
                            logger.Error(ex, "Unable to Delete blob: {ObjectName}", objectName);
                            throw;
                        }
                    }
                },
                "Delete Object",
                false,
                false);
        }

        /// <summary>
        /// Fetches each listed object id by name and hands the result to action, with up to 50 ids
        /// in progress at once. Because of this, action and exportItemFailureAction must cope with
        /// concurrent calls. One retry executer is shared by all workers.
        /// </summary>
        public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
        {
            ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsEmpty(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsNull(action, nameof(action));

            var retryExecutor = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));

            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 50 };
            // Use Parallel.ForEach to parallelize downloads
            Parallel.ForEach(objectIds, parallelOptions, (objectId) =>
            {
                try
                {
                    retryExecutor.Execute(() =>
                    {
                        try
                        {
                            logger.Trace("Partial migration - get object by '{ObjectId}' id", objectId);
                            var googleObject = _client.GetObject(_bucketName, objectId);
                            var internalObject = ConvertCloudStorageObject(googleObject);
                            action(internalObject);
                        }
                        catch (GoogleApiException gex)
                        {
                            // A missing object becomes NonRetryableException carrying the id. The
                            // outer catch reports every failure, missing or not, through
                            // exportItemFailureAction, and the remaining ids carry on.
                            if (gex.HttpStatusCode == HttpStatusCode.NotFound)
                            {
                                throw new NonRetryableException("Object with '" + objectId + "' id not found");
                            }
                            throw;
                        }
                    }, $"Partial migration: {objectId}", false, false);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Partial migration error for '{ObjectId}', will be skipped", objectId);
                    exportItemFailureAction(ex, objectId);
                }
            });
        }

        /// <summary>
        /// Lists everything under GoogleTakeoutBucketPrefixExport, including items without
        /// metadata. It builds one user configuration for each distinct user name found in the
        /// matching object paths.
        /// </summary>
        public List<UserConfiguration> GetAllTakeoutUsers()
        {
            var userConfigurations = new List<UserConfiguration>();

            var cloudStorageObjects = ListObjects(Configuration.GoogleTakeoutBucketPrefixExport, false);
            var userNames = GetAllTakeoutUserNames(cloudStorageObjects);

            if (!userNames.Any())
            {
                return userConfigurations;
            }

            foreach (var name in userNames)
            {
                // Name parts come from StringUtil.GetEmailNamePart of the name. When NameHelper
                // returns null, both the given and the family name fall back to the full name.
                var nameParts = GetNameParts(StringUtil.GetEmailNamePart(name));

                // An object path with fewer than two segments yields an empty name, which is
                // skipped here.
                if (!string.IsNullOrEmpty(name))
                {
                    var userName = name;
                    // Only the local copy is changed by domain replacement; ExportName keeps the
                    // original name and ImportName uses the replaced one.
                    DomainReplacer.ReplaceDomainAddreses(ref userName, DomainReplacementType.Email, Configuration);

                    var userConfiguration = new UserConfiguration(Configuration)
                    {
                        ExportName = name,
                        ImportName = userName,
                        GivenName = nameParts?.Forename ?? name,
                        FamilyName = nameParts?.Surname ?? name,
                        ObjectType = UserType.User,
                        ExportObjectType = UserType.User,
                        ProcessDocuments = true
                    };

                    userConfigurations.Add(userConfiguration);
                }
            }

            return userConfigurations;
        }
        /// <summary>
        /// Copies non-empty metadata values under prefixed keys, URL-encoding each value.
        /// ExtractMetaData strips the prefix and decodes on the way back. Example: 'Re: a b' is
        /// stored as 'Re%3A+a+b'.
        /// </summary>
        private void AddMetadataHeaders(CloudStorageContentReference reference, Object objectData)
        {
            if (reference.MetaData != null)
            {
                foreach (var key in reference.MetaData.Keys)
                {
                    if (!string.IsNullOrEmpty(reference.MetaData[key]))
                    {
                        var metaKey = AddMetaDataKeyNamePrefix(key);
                        if (objectData.Metadata == null)
                        {
                            objectData.Metadata = new Dictionary<string, string>();
                        }
                        // An existing key is overwritten instead of added again, because
                        // Dictionary.Add throws on a duplicate key.
                        if (objectData.Metadata.ContainsKey(metaKey))
                        {
                            objectData.Metadata[metaKey] = WebUtility.UrlEncode(reference.MetaData[key]);
                        }
                        else
                        {
                            objectData.Metadata.Add(metaKey, WebUtility.UrlEncode(reference.MetaData[key]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the metadata dictionary if needed. It then adds a True flag under a prefixed
        /// CM_Encrypted key, unless that key is already present.
        /// </summary>
        private void SetGoogleCloudStorageDataMetadataCMEncryption(Object objectData)
        {
            if (objectData.Metadata == null)
            {
                objectData.Metadata = new Dictionary<string, string>();
            }
            var metaKey = AddMetaDataKeyNamePrefix("CM_Encrypted");
            if (!objectData.Metadata.ContainsKey(metaKey))
            {
                objectData.Metadata.Add(AddMetaDataKeyNamePrefix(metaKey), bool.TrueString);
            }
        }

        /// <summary>
        /// Checks the raw, still-prefixed metadata, because ExtractMetaData removes CM_Encrypted
        /// from the stripped view. A null object or null metadata counts as not encrypted.
        /// </summary>
        private bool IsObjectCMEncrypted(Object objectData)
        {
            var metaKey = AddMetaDataKeyNamePrefix("CM_Encrypted");
            return objectData?.Metadata != null && objectData.Metadata.ContainsKey(metaKey);
        }

        private void AddContentTypeHeader(CloudStorageContentReference reference, Object objectData)
        {
            if (!string.IsNullOrEmpty(reference.ContentType))
            {
                objectData.ContentType = reference.ContentType;
            }
        }

        /// <summary>
        /// Reads CM_Compressed and CM_MD5 from the decoded metadata, defaulting to false and null.
        /// bool.Parse accepts 'True' or 'false' in any case but throws on other text such as '1'.
        /// </summary>
        private void IsObjectCompressed(Object objectData, out bool isCompressed, out string md5)
        {
            isCompressed = false;
            md5 = null;
            if (objectData.Metadata != null)
            {
                var metaData = ExtractMetaData(objectData.Metadata);

                if (metaData.ContainsKey("CM_Compressed"))
                {
                    isCompressed = bool.Parse(metaData["CM_Compressed"]);
                }

                if (metaData.ContainsKey("CM_MD5"))
                {
                    md5 = metaData["CM_MD5"];
                }
            }
        }

        /// <summary>
        /// Reads CM_IsArchive rather than CM_Compressed, with the same false default and the same
        /// bool.Parse rules.
        /// </summary>
        private bool IsObjectCompressed(Object objectData)
        {
            var isCompressed = false;
            if (objectData.Metadata != null)
            {
                var metaData = ExtractMetaData(objectData.Metadata);
                if (metaData.ContainsKey("CM_IsArchive"))
                {
                    isCompressed = bool.Parse(metaData["CM_IsArchive"]);
                }
            }

            return isCompressed;
        }

        /// <summary>
        /// The object name becomes Id, a missing size becomes 0, and a missing link or content type
        /// becomes an empty string. Metadata is stripped and decoded. The user's ImportName, if a
        /// user is set, goes to the constructor.
        /// </summary>
        private InternalCloudStorageObject ConvertCloudStorageObject(Object googleObject)
        {
            var internalObject = new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
            {
                Id = googleObject.Name,
                Url = googleObject.SelfLink ?? string.Empty,
                ContentType = googleObject.ContentType ?? string.Empty,
                Length = (long)googleObject.Size.GetValueOrDefault(),
                Metadata = ExtractMetaData(googleObject.Metadata)
            };
            return internalObject;
        }

        /// <summary>
        /// Keys lose the storage prefix and are compared ignoring case, so lookups such as
        /// CM_Compressed match any casing. Values are URL-decoded. CM_Encrypted is removed so
        /// callers never see it, and null input gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ExtractMetaData(IDictionary<string, string> metaData)
        {
            if (metaData == null)
            {
                return new Dictionary<string, string>();
            }

            var newMetaData = metaData.ToDictionary(x => StripMetaDataKeyNamePrefix(x.Key), metaData => WebUtility.UrlDecode(metaData.Value),
                StringComparer.InvariantCultureIgnoreCase);

            if (newMetaData.ContainsKey("CM_Encrypted"))
            {
                newMetaData.Remove("CM_Encrypted");
            }

            return newMetaData;
        }

        /// <summary>
        /// The HashSet drops repeats, so a user with many matching files is returned once. An empty
        /// name from a short path is kept here and filtered out later.
        /// </summary>
        private IEnumerable<string> GetAllTakeoutUserNames(IEnumerable<InternalCloudStorageObject> objects)
        {
            var userNames = new HashSet<string>();

            foreach (var cloudStorageObject in objects.Where(ObjectContainsTakeoutWantedFileTypes))
            {
                string userName = ExtractTakeoutUserName(cloudStorageObject.Id);
                userNames.Add(userName);
            }

            return userNames;
        }

        /// <summary>
        /// Takes the second-to-last non-empty segment. Example: 'exports/user1/Mail.mbox' gives
        /// 'user1'; 'a/b' gives 'a'; a single segment gives an empty string.
        /// </summary>
        private string ExtractTakeoutUserName(string path)
        {
            var parts = path.Split($"/", StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                return parts[^2];
            }

            return string.Empty;
        }

        private NameParts GetNameParts(string name)
        {
            return NameHelper.GetNameParts(name, true);
        }

        /// <summary>
        /// Impersonates ExportName on export and ImportName on import. With no user configuration,
        /// the impersonated name is null.
        /// </summary>
        private StorageClientImpl GetStorageClient(Configuration configuration, UserConfiguration user, bool isExport)
        {
            var impersonatedUser = isExport ? user?.ExportName : user?.ImportName;
            var serviceFactory = new GoogleServiceFactory(configuration);
            var service = serviceFactory.GoogleCloudStorage(impersonatedUser, isExport);
            return new StorageClientImpl(service);
        }

        private bool ObjectContainsTakeoutWantedFileTypes(InternalCloudStorageObject storageObject)
        {
            // A plain, case-sensitive substring match anywhere in the object name against each
            // wanted file type.
            return TakeoutWantedFileTypes.Any(storageObject.Id.Contains);
        }
    }
}
