/*
 * Lists, reads, downloads, uploads and deletes objects in one Azure Blob container, picking the
 * account, container, key settings, tenant and cloud environment from the export or import side of
 * the configuration. Init must run before most calls: it validates the container name, builds a
 * retry policy, gets a container provider through dependency injection, builds client options that
 * may carry client-side encryption from a Key Vault key or a customer-provided key read from a
 * file, and creates the container client that listing, reading, uploading and deleting use. Reads
 * fetch blob properties, sometimes with encryption settings, and URL-decode metadata with its key
 * prefix stripped. Downloads may decrypt and then decompress into a second stream. Uploads may
 * compress and encrypt, and they store metadata URL-encoded under the prefix.
 */
using Azure;
using Azure.Core;
using Azure.Core.Cryptography;
using Azure.Core.Pipeline;
using Azure.Identity;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Keys.Cryptography;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Azure.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Azure
{
    public class AzureCloudStorageService : CloudStorageService
    {
        // Metadata entries beside a stored blob (their prefix is stripped before these names are
        // compared): the wrapped encryption key, the compressor's flag and the name the content
        // had before it was compressed.
        const string EncryptionKeyMetadataKeyName = "encryptionkey";
        const string CompressIndicatorMetadataKeyName = MelveVia.Migrate.Common.Constants.COMPRESSED_OBJECT_KEY;
        const string CompressedContentOriginalObjectNameMetadataKeyName = "originalobjectname";

        readonly bool _isExport;
        readonly string _accountName;
        readonly string _encryptionKeyUrl;
        readonly string _encryptionClientId;
        /// <summary>
        /// Path to a key file. When it is set, EncryptObjects returns true on that alone, and
        /// CreateSpecializedBlobClientOptions uses this key in preference to the Key Vault
        /// settings.
        /// </summary>
        readonly string _decryptionKeyPath;

        readonly string _tenantId;
        readonly AzureEnvironment _azureEnvironment;

        /// <summary>
        /// These fields stay null until Init fills them, and the order matters there: the client
        /// options read _retryPolicy, and EncryptObjects reads _blobContainer.
        /// </summary>
        RetryPolicy _retryPolicy;
        BlobContainerClient _azureBlobContainerClient;
        /// <summary>
        /// Set only after every step of Init succeeds, so a failed Init leaves it false and the
        /// next call runs the whole setup again.
        /// </summary>
        bool hasInitialised;
        IAzureStorageBlobContainerProvider _blobContainer;
        /// <summary>
        /// Filled only from the key file. DownloadObject also uses it as the AES wrap key for
        /// compressed encrypted blobs, and GetBlobProperties tests it when deciding whether a blob
        /// counts as compressed.
        /// </summary>
        string _encryptionKey;
        SpecializedBlobClientOptions _specializedBlobClientOptions;

        public AzureCloudStorageService(Configuration configuration, bool isExport, UserConfiguration userConfiguration = null, StorageObjectType objectType = StorageObjectType.Unknown)
            : base(configuration, isExport, configuration.AzureStorageExportPageSize, userConfiguration, objectType) 
        {
            _isExport = isExport;
            // The isExport flag picks each setting, so an instance built for export never reads
            // the import values, and the reverse.
            _accountName = isExport ?
                configuration.AzureStorageAccountNameExport :
                configuration.AzureStorageAccountNameImport;
            _bucketName = isExport ?
                configuration.AzureStorageContainerNameExport :
                configuration.AzureStorageContainerNameImport;
            _encryptionKeyUrl = isExport ? 
                configuration.AzureStorageEncryptionKeyUrlExport : 
                configuration.AzureStorageEncryptionKeyUrlImport;
            _encryptionClientId = isExport ? 
                configuration.AzureStorageEncryptionClientIdExport : 
                configuration.AzureStorageEncryptionClientIdImport;
            // Export reads the setting named for decryption and import reads the one named for
            // encryption; both end up in the same field and are handled the same way.
            _decryptionKeyPath = isExport ? 
                configuration.AzureCloudStorageDecryptionKeyPathExport : 
                configuration.AzureCloudStorageEncryptionKeyPathImport;

            _tenantId = isExport ? configuration.AzureStorageTenantIdExport : configuration.AzureStorageTenantIdImport;
            _azureEnvironment = isExport ? configuration.AzureStorageEnvironmentExport : configuration.AzureStorageEnvironmentImport;
        }

        static readonly Logger logger = LogManager.GetLogger("AzureCloudStorageService");
        public override string MetaDataPrefix => "x-cm-meta-";

        public override void Init()
        {
            // CheckStorageConnection calls Init on every use, so this guard keeps repeated calls
            // from rebuilding the clients.
            if (!hasInitialised)
            {
                try
                {
                    ValidateBucketName(_bucketName);

                    // The policy retries up to 10 times with an exponential delay based on
                    // _retryBackoff. It has to exist before CreateSpecializedBlobClientOptions
                    // runs, because those options take it as their RetryPolicy.
                    _retryPolicy = new RetryPolicy(maxRetries: 10, 
                        DelayStrategy.CreateExponentialDelayStrategy(_retryBackoff));

                    var storageFactory = DIProvider.Resolve<IAzureStorageBlobContainerProviderFactory>();
                    _blobContainer = storageFactory.GetStorageBlobContainerProvider(Configuration, IsExport);

                    // This must come after the provider lookup, because EncryptObjects, called
                    // inside it, reads the provider's EncryptionClientSecret.
                    _specializedBlobClientOptions = CreateSpecializedBlobClientOptions();

                    _azureBlobContainerClient = _blobContainer.CreateContainer();

                    // base.Init runs only once the Azure container client exists.
                    base.Init();

                    logger.Debug("Azure Storage client initialised.");
                    hasInitialised = true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to initialise Azure storage client");
                    // Rethrowing leaves hasInitialised false, so the caller sees the real error
                    // and a later call can try again.
                    throw;
                }
            }
        }

        public override bool EncryptObjects()
        {
            // Returns true when the Key Vault key URL, client id and provider secret are all
            // non-blank, or when a key file path is non-empty. If the key URL and client id are
            // set, this reads _blobContainer, so that case needs Init to have run first.
            if ((!string.IsNullOrWhiteSpace(_encryptionKeyUrl)
                && !string.IsNullOrWhiteSpace(_encryptionClientId)
                && !string.IsNullOrWhiteSpace(_blobContainer.EncryptionClientSecret))
                || !string.IsNullOrEmpty(_decryptionKeyPath))
                return true;
            else
                return false;
        }

        public override string GetCloudStorageContentUrl(string objectName)
        {
            // Only builds a string and makes no service call, so it works before Init. For object
            // "a/b.eml" it gives "{blob endpoint}/{container}/a/b.eml", with the object name
            // inserted as given.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            string baseUrl = Core.AzureUtils.AzureClientHelper.BuildBlobEndpoint(_azureEnvironment, _accountName);
            return $"{baseUrl}/{_bucketName}/{objectName}";
        }

        public override bool CheckStorageConnection()
        {
            try
            {
                Init();

                // Exists makes a real request, so credential, network and missing-container
                // problems all surface as exceptions here and land in the catch below.
                if (!_azureBlobContainerClient.Exists())
                    throw new AzureServiceException($"Container {_bucketName} does not exists.");

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during storage connectivity test. Container: {0}", _bucketName);

                // An AggregateException with exactly one inner exception is unwrapped so the
                // caller sees that inner error. Any other exception, including an aggregate of
                // several, is rethrown as caught.
                var aggregateException = ex as AggregateException;
                if (aggregateException != null)
                {
                    if (aggregateException?.InnerExceptions != null && aggregateException.InnerExceptions.Count == 1)
                    {
                        throw ex.InnerException;
                    }
                }

                throw ex;
            }
        }

        public override bool HasItems(string prefix)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            try
            {
                // Asks for a single page with a size hint of 1, so at most one blob name is
                // listed, just enough to tell whether anything exists under the prefix.
                var result = _azureBlobContainerClient.GetBlobs(new GetBlobsOptions 
                    { 
                        Prefix = prefix 
                    })
                    .AsPages(pageSizeHint: 1)
                    .FirstOrDefault()
                    ?.Values
                    ?.Any();

                // A missing page or a null Values gives a null nullable bool, which becomes false
                // here.
                return result.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception while listing objects with prefix {0}", prefix);
                throw;
            }
        }

        public override IEnumerable<InternalCloudStorageObject> ListObjects(
            string prefix,
            bool itemsWithMetadataOnly = true,
            CancellationToken? cancellationToken = null)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            var objects = new List<InternalCloudStorageObject>();
            // Gathers every batch the callback overload produces into one list in memory. Only the
            // cancellation token is passed on, so the callback overload runs with
            // itemsWithMetadataOnly at its default of true.
            ListObjects(prefix, list => objects.AddRange(list), cancellationToken: cancellationToken);

            return objects;
        }

        public override void ListObjects(
            string prefix, 
            Action<List<InternalCloudStorageObject>> action,
            bool itemsWithMetadataOnly = true,
            CancellationToken? cancellationToken = null)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            ThrowIf.Argument.IsNull(action, nameof(action));

            try
            {
                int pagenumber = 1;
                // The listing starts from an empty token, and the loop ends once a page comes back
                // with a null or empty continuation token.
                string continuationToken = string.Empty;

                do
                {
                    // Cancellation is checked at the start of each outer pass and is also passed
                    // to GetBlobs for the service calls.
                    cancellationToken?.ThrowIfCancellationRequested();

                    logger.Debug("Get blobnames for prefix: {0} - page:{1}", prefix, pagenumber);

                    var options = new GetBlobsOptions { Prefix = prefix };

                    // Pageable.AsPages keeps requesting pages, up to 1000 blobs each, until the
                    // service returns no continuation token. The inner foreach therefore normally
                    // walks the whole listing, and the token left from the last page ends the
                    // outer loop.
                    var resultSegment = _azureBlobContainerClient.GetBlobs(options, cancellationToken ?? CancellationToken.None)
                        .AsPages(continuationToken, pageSizeHint: 1000);

                    var internalCloudStorageObjects = new List<InternalCloudStorageObject>();

                    foreach (Page<BlobItem> blobPage in resultSegment)
                    {
                        foreach (BlobItem blobItem in blobPage.Values)
                        {
                            // Each listed blob costs one more properties request. For shadow-named
                            // blobs that request may use the encryption settings, as described at
                            // GetBlobProperties.
                            var context = _azureBlobContainerClient.GetBlobClient(blobItem.Name);
                            var blobInfo = GetBlobProperties(context);

                            var internalCloudObject = new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                            {
                                Id = blobItem.Name,
                                Url = context.Uri.ToString(),
                                ContentType = blobInfo.ContentType,
                                Length = blobInfo.ContentLength,
                                Metadata = DecodeMetadata(blobInfo.Metadata)
                            };

                            internalCloudStorageObjects.Add(internalCloudObject);
                        }

                        continuationToken = blobPage.ContinuationToken;
                    }

                    // Passes the caller's action and the batch gathered in this pass to
                    // ProcessCloudStorageObjects.
                    ProcessCloudStorageObjects(action, internalCloudStorageObjects);

                    pagenumber++;
                }
                while (!string.IsNullOrEmpty(continuationToken));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception while listing objects with prefix {0}", prefix);
                throw;
            }
        }

        public override InternalCloudStorageObject GetCloudStorageObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            try
            {
                // GetBlobClient only builds a client. Exists and GetBlobProperties are the calls
                // that reach the service.
                var context = _azureBlobContainerClient.GetBlobClient(objectName);
                if (context.Exists())
                {
                    var blobInfo = GetBlobProperties(context);

                    return new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                    {
                        Id = context.Name,
                        Url = context.Uri.ToString(),
                        ContentType = blobInfo.ContentType,
                        Length = blobInfo.ContentLength,
                        Metadata = DecodeMetadata(blobInfo.Metadata)
                    };
                }
            }
            catch (Exception ex) { logger.Error(ex, "Error during getCloudStorageObject method. Object name:{0}", objectName); }

            // Returns null both when the blob is missing and when any step throws; errors are
            // logged and not passed on.
            return null;
        }

        public override IHashedStream DownloadObject(
            string objectName,
            StreamType streamType = StreamType.File,
            string tempFile = null)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            logger.Trace("DownloadObject {0}, Container {1}", objectName, _bucketName);

            // Both streams are tracked outside the try so the catch can dispose whatever was
            // created before a failure.
            var blobStreamInfo = (Stream: (IHashedStream)null, IsCryptoStream: false);
            var decompressionStreamInfo = (Stream: (IHashedStream)null, IsCryptoStream: false);

            try
            {
                var blob = _azureBlobContainerClient.GetBlobClient(objectName);
                // isEncryptedBlob needs a shadow-prefixed name and encryption to be configured.
                // isCompressedBlob additionally needs a key from the key file and an encryptionkey
                // entry in the raw metadata.
                var properties = GetBlobProperties(blob, out bool isEncryptedBlob, out bool isCompressedBlob);
                if (isEncryptedBlob)
                {
                    if (isCompressedBlob)
                    {
                        logger.Trace("Encrypted and Compressed");
                        // For a blob that is both encrypted and compressed, decryption uses an AES
                        // key wrapper built from the key-file text and the content IV read from
                        // the properties. If no IV is found, the blob is downloaded without
                        // client-side decryption.
                        if (EncryptionMetadataReader.TryGetContentIv(properties, out var contentIv))
                        {
                            // initialise download with encryption
                            blob = blob.WithClientSideEncryptionOptions(new ClientSideEncryptionOptions(version: ClientSideEncryptionVersion.V2_0)
                            {
                                KeyEncryptionKey = new AesKeyWrapper(_encryptionKey, contentIv)
                            });
                        }
                    }
                    else
                    {
                        // Any other encrypted blob uses the shared options from Init: Key Vault
                        // client-side encryption when that was set up, otherwise the
                        // customer-provided key.
                        blob = SetupClientEncryption(blob);
                    }
                }

                // The compression decision here comes from the decoded metadata flag, separately
                // from isCompressedBlob, so an unencrypted blob can still be decompressed.
                DecodeMetadata(properties.Metadata, out var isCompressed, out var origObjectName);

                // A compressed blob is first downloaded into a stream created without the caller's
                // temp file, so that the temp file receives only the decompressed result.
                blobStreamInfo = isCompressed ? CreateStream(streamType, tempFile: null) : CreateStream(streamType, tempFile);

                // download content into the stream
                blob.DownloadTo(blobStreamInfo.Stream.Stream);

                // An Rfc822CryptoStream has its write completed before the content is read back,
                // both here and after decompression.
                if (blobStreamInfo.IsCryptoStream)
                    (blobStreamInfo.Stream.Stream as Rfc822CryptoStream).CompleteWrite();

                if (isCompressed)
                {
                    decompressionStreamInfo = CreateStream(streamType, tempFile);

                    Compressor.DecompressContent(objectName, blobStreamInfo.Stream.Stream, decompressionStreamInfo.Stream.Stream);

                    if (decompressionStreamInfo.IsCryptoStream)
                        (decompressionStreamInfo.Stream.Stream as Rfc822CryptoStream).CompleteWrite();

                    // Both return paths rewind the stream so the caller reads from the first byte.
                    decompressionStreamInfo.Stream.Stream.Seek(0, SeekOrigin.Begin);

                    return decompressionStreamInfo.Stream;
                }

                blobStreamInfo.Stream.Stream.Seek(0, SeekOrigin.Begin);
                return blobStreamInfo.Stream;
            }
            catch (Exception ex)
            {
                // On failure, any stream already created is disposed before the error is logged
                // and rethrown, so callers never receive a partly written stream.
                blobStreamInfo.Stream?.Stream?.Dispose();
                decompressionStreamInfo.Stream?.Stream?.Dispose();

                logger.Error(ex, "Failed to download object {0}", objectName);
                throw;
            }
        }

        public override byte[] DownloadObjectBytes(string objectName)
        {
            // Downloads into memory, copies the bytes out and then disposes the stream.
            using (var stream = DownloadObject(objectName, StreamType.Memory).Stream)
            {
                return stream.CopyAsByteArray(true);
            }
        }

        public override void UploadObject(
            CloudStorageContentReference reference,
            Stream content,
            bool requireEncryption = false,
            string md5hash = null)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            logger.Trace("UploadObject {0}, Container {1}", reference.ObjectName, _bucketName);

            try
            {
                var blob = _azureBlobContainerClient.GetBlobClient(reference.ObjectName);
                // A stream left at its end would upload nothing. The reset also affects
                // IsCompressedStream, which treats a seekable stream at its end as compressed, so
                // after the reset only an empty seekable stream counts as compressed.
                if (content.Position != 0)
                {
                    logger.Trace("The stream provided for object {0} has a position {1}, this was not expected and will be reset", reference.ObjectName, content.Position);
                    content.Position = 0;
                }

                if (requireEncryption)
                {
                    // Encryption is applied only when the caller asks for it, encryption is
                    // configured, and the content does not test as compressed. Otherwise the blob
                    // goes up with the plain client.
                    if (EncryptObjects() && !IsCompressedStream(content))
                    {
                        blob = SetupClientEncryption(blob);
                    }
                }

                // The wrapper returned by the compressor is disposed once the upload finishes,
                // whether or not it compressed anything.
                using (var uploadStream = Compressor.CompressContentIfRequired(reference, content))
                {
                    // The metadata comes from GetUploadMetadata, which prefixes the keys,
                    // URL-encodes the values and drops empty values.
                    var blobOptions = new BlobUploadOptions
                    {
                        TransferValidation = new UploadTransferValidationOptions
                        {
                            // As encrypted content length can vary depending on the key used, we need to provide md5 hash implicitly for encrypted content.
                            ChecksumAlgorithm = uploadStream.ContentAsStream is ResettableCryptoStream
                                ? StorageChecksumAlgorithm.MD5
                                : StorageChecksumAlgorithm.None
                        },
                        HttpHeaders = new BlobHttpHeaders
                        {
                            ContentType = reference.ContentType
                        },
                        Metadata = GetUploadMetadata(reference)
                    };

                    blob.Upload(uploadStream.ContentAsStream, blobOptions);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to upload object {0}", reference.ObjectName);
                throw;
            }
        }

        public override void UploadObject(
            CloudStorageContentReference reference,
            byte[] content,
            bool requireEncryption = true)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            // The memory stream starts at position 0. This overload asks for encryption by
            // default, while the stream overload does not.
            using (var ms = new MemoryStream(content))
            {
                UploadObject(reference, ms, requireEncryption);
            }
        }

        public override void ValidateBucketName(string containerName)
        {
            // Container names must start with a letter or number, and can contain only letters, 
            // numbers, and the dash (-) character

            ThrowIf.Argument.IsEmpty(containerName, nameof(containerName));

            // Lowercase letters and digits in groups joined by single dashes. "my-container"
            // passes, while "-abc", "abc-", "a--b" and "MyContainer" fail.
            if (!Regex.IsMatch(containerName, "^[a-z0-9]+(-[a-z0-9]+)*$"))
                throw new AzureServiceException("Container name is not valid.");

            // Length is checked after the pattern. "ab" matches the pattern but fails here, and 3
            // to 63 characters pass.
            if (containerName.Length < 3)
                throw new AzureServiceException("Container name must be at least 3 characters.");
            else if (containerName.Length > 63)
                throw new AzureServiceException("Container name can't be more than 63 characters.");
        }

        public override bool IsValidFileSize(long fileSize)
        {
            ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));

            // Always compares against the import size limit, whichever side this instance serves.
            // A size equal to the limit is valid.
            if (fileSize > Configuration.AzureStorageMaxFileSizeImport)
                return false;

            return true;
        }

        public override void DeleteObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            logger.Trace("DeleteObject {0}, Container {1}", objectName, _bucketName);

            try
            {
                var bucket = _azureBlobContainerClient.GetBlobClient(objectName);
                if (bucket != null)
                {
                    // DeleteIfExists does not throw when the blob is already gone, so deleting a
                    // missing object only logs the trace.
                    bucket.DeleteIfExists();

                    logger.Trace("Deleted object {0}, Container {1}", objectName, _bucketName);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to delete object {0}", objectName);
                throw;
            }
        }

        BlobProperties GetBlobProperties(BlobClient blob)
            => GetBlobProperties(blob, out _, out _);

        BlobProperties GetBlobProperties(BlobClient blob, out bool isEncryptedBlob, out bool isCompressedBlob)
        {
            isCompressedBlob = false;
            isEncryptedBlob = blob.Name.StartsWith(AzureClientUtils.ShadowBlobNamePrefix) && EncryptObjects();
            // The encryption settings are used only for shadow-prefixed blobs while encryption is
            // configured.
            var blobSource = isEncryptedBlob ? SetupClientEncryption(blob) : blob;

            BlobProperties properties;
            // If reading with the encryption settings fails, the properties are read again with
            // the plain client. If that also fails, the exception goes to the caller.
            try
            {
                properties = blobSource.GetProperties();
            }
            catch
            {
                // Error while reading properties with the encryption settings, try with the plain blob.
                properties = blob.GetProperties();
            }

            // Example: a shadow-named blob, a key loaded from the key file, and an "encryptionkey"
            // entry in the raw, unstripped metadata give true. With Key Vault encryption only,
            // _encryptionKey is null, so the result is false.
            isCompressedBlob = isEncryptedBlob && !string.IsNullOrEmpty(_encryptionKey) && properties?.Metadata?.ContainsKey(EncryptionKeyMetadataKeyName) == true;

            return properties;
        }

        BlobClient SetupClientEncryption(BlobClient blob)
        {
            // Client-side options exist only when the Key Vault branch of
            // CreateSpecializedBlobClientOptions ran. Otherwise the customer-provided key from the
            // key file is attached.
            if (_specializedBlobClientOptions.ClientSideEncryption != null)
            {
                return blob.WithClientSideEncryptionOptions(_specializedBlobClientOptions.ClientSideEncryption);
            }
            else
            {
                return blob.WithCustomerProvidedKey(_specializedBlobClientOptions.CustomerProvidedKey);
            }
        }

        Dictionary<string, string> GetUploadMetadata(CloudStorageContentReference reference)
        {
            var result = new Dictionary<string, string>();

            if (reference.MetaData != null)
            {
                foreach (var key in reference.MetaData.Keys)
                {
                    // Null or empty values are skipped. Other keys go through
                    // AddMetaDataKeyNamePrefix, and their values are URL-encoded, so "a b" is
                    // stored as "a+b".
                    if (!string.IsNullOrEmpty(reference.MetaData[key]))
                    {
                        var target = AddMetaDataKeyNamePrefix(key);
                        result[target] = WebUtility.UrlEncode(reference.MetaData[key]);
                    }
                }
            }

            return result;
        }

        void DecodeMetadata(IDictionary<string, string> metadata, out bool isCompressed, out string origObjectName)
        {
            isCompressed = false;
            origObjectName = null;

            if (metadata != null)
            {
                var decodedMetadata = DecodeMetadata(metadata);
                if (decodedMetadata.ContainsKey(CompressIndicatorMetadataKeyName))
                {
                    // bool.Parse accepts "true" or "false" in any casing; any other stored value
                    // throws FormatException. A missing flag leaves isCompressed false.
                    isCompressed = bool.Parse(decodedMetadata[CompressIndicatorMetadataKeyName]);
                }
                if (decodedMetadata.ContainsKey(CompressedContentOriginalObjectNameMetadataKeyName))
                {
                    origObjectName = decodedMetadata[CompressedContentOriginalObjectNameMetadataKeyName];
                }
            }
        }

        Dictionary<string, string> DecodeMetadata(IDictionary<string, string> metadata)
        {
            // Keys are stripped of their prefix and values URL-decoded, so "a+b" reads back as "a
            // b". The dictionary ignores case, so two keys that differ only in case after
            // stripping make ToDictionary throw.
            var result = metadata.ToDictionary(ExtractMetaDataKeyName, k => WebUtility.UrlDecode(k.Value), StringComparer.InvariantCultureIgnoreCase);
            if (result.ContainsKey(EncryptionKeyMetadataKeyName))
            {
                // The wrapped encryption key is removed so it never reaches object metadata handed
                // to callers.
                result.Remove(EncryptionKeyMetadataKeyName);
            }

            return result;
        }

        public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
        {
            ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsNull(action, nameof(action));

            // One retry executor is shared by every parallel item.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));
            // Up to 50 ids are handled at once, so action and exportItemFailureAction may be
            // invoked concurrently from several threads.
            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 50 };

            Parallel.ForEach(objectIds, options, id =>
            {
                try
                {
                    retryExecuter.Execute(() =>
                    {
                        logger.Trace("GetBlobClient: {0}.", id);
                        var context = _azureBlobContainerClient.GetBlobClient(id);
                        if (context.Exists())
                        {
                            var blobInfo = GetBlobProperties(context);

                            var obj = new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                            {
                                Id = context.Name,
                                Url = context.Uri.ToString(),
                                ContentType = blobInfo.ContentType,
                                Length = blobInfo.ContentLength,
                                Metadata = DecodeMetadata(blobInfo.Metadata)
                            };

                            action.Invoke(obj);
                        }
                        else
                        {
                            // A missing blob ends up in the catch below, and from there reaches
                            // the failure callback with this message.
                            throw new NonRetryableException($"Unable to process object {id} because it doesn't exist");
                        }
                    }, $"Exporting Blob item - {id}");
                }
                catch (Exception ex)
                {
                    // Each id's failure is logged and reported through exportItemFailureAction on
                    // its own, so one failing id does not stop the rest of the batch.
                    logger.Error(ex, "Exception while exporting item Id {0}.", id);

                    //Persist failure
                    exportItemFailureAction.Invoke(ex, id);
                }
            });
        }

        SpecializedBlobClientOptions CreateSpecializedBlobClientOptions()
        {
            // Fixes the blob service version and plugs in the retry policy built in Init.
            var clientOptions = new SpecializedBlobClientOptions(version: BlobClientOptions.ServiceVersion.V2025_07_05)
            {
                RetryPolicy = _retryPolicy
            };

            // New Azure has default CSE management with version v2.1 uses RSA-OAEP-256 as default.
            // RSA-OAEP-256 is not supported in IOSTREAM provider which is used from PSM.
            // Therefore changes reverted to v2.0 and RSA-OAEP.

            // In case of using CMEK need to set encryption options in client options
            // Refer: 
            // 1. https://docs.microsoft.com/en-us/azure/storage/blobs/storage-client-side-encryption#performing-key-wrapping-and-unwrapping-locally
            // 2. https://docs.microsoft.com/en-us/azure/storage/blobs/storage-client-side-encryption#initialize-the-encryption-policy-in-client-applications
            if (EncryptObjects())
            {
                // The key file path is checked before the Key Vault settings, so when both are
                // present the customer-provided key wins.
                try
                {
                    logger.Trace("CMEK enabled. Initialize encryption options for client.");

                    // Create ClientSideEncryptionOptions options with encryption KeyEncryptionKey and KeyResolver
                    if (!string.IsNullOrEmpty(_decryptionKeyPath))
                    {
                        // The file's bytes are read as UTF-8 text and passed unchanged to
                        // CustomerProvidedKey as its key string. The same text is kept for the AES
                        // key wrapper used in DownloadObject.
                        _encryptionKey = Encoding.UTF8.GetString(CertificateHelper.GetFileData(Configuration, _decryptionKeyPath));

                        if (string.IsNullOrEmpty(_encryptionKey))
                        {
                            throw new AzureServiceException($"Invalid encryption key provided. Decryption key path : {_decryptionKeyPath}");
                        }

                        clientOptions.CustomerProvidedKey = new CustomerProvidedKey(_encryptionKey);

                        logger.Trace("PEM key encryption options set for AzureCloudStorageService client option.");
                    }
                    else if (!string.IsNullOrEmpty(_encryptionKeyUrl) && !string.IsNullOrEmpty(_encryptionClientId) && !string.IsNullOrEmpty(_blobContainer.EncryptionClientSecret))
                    {
                        //Parse and get key uri information
                        if (!Core.AzureUtils.AzureClientHelper.ParseEncryptionKeyUri(_encryptionKeyUrl, out string vaultUri, out string keyName))
                        {
                            logger.Error($"Unable to parse encryption key url {_encryptionKeyUrl}. CMEK not enabled.");
                            throw new AzureServiceException($"Unable to parse encryption key url. Aborting.");
                        }

                        if (string.IsNullOrEmpty(_tenantId))
                        {
                            throw new AzureServiceException("Azure tenantId is required to use CMEK.");
                        }

                        //Setup KeyClient
                        var azureCredentials = new ClientSecretCredential(_tenantId, _encryptionClientId, _blobContainer.EncryptionClientSecret);

                        var encryptionKeyClient = new KeyClient(new Uri(vaultUri), azureCredentials);
                        var keyResolver = new KeyResolver(azureCredentials);

                        // Fetches the key from Key Vault while the options are being built, so
                        // Init fails if the key is missing or the credentials cannot read it.
                        var cryptographyClient = new CryptographyClient(encryptionKeyClient.GetKey(keyName).Value.Id, azureCredentials);

                        var encryptionOptions = new ClientSideEncryptionOptions(version: ClientSideEncryptionVersion.V2_0)
                        {
                            KeyEncryptionKey = cryptographyClient,
                            KeyResolver = keyResolver,
                            KeyWrapAlgorithm = "RSA-OAEP"
                        };

                        clientOptions.ClientSideEncryption = encryptionOptions;

                        logger.Trace("Customer managed encryption options set for AzureCloudStorageService client option.");
                    }
                }
                catch (Exception ex)
                {
                    // Every setup error is logged with this one message and rethrown, which makes
                    // Init fail and leaves it uninitialised.
                    logger.Error(ex, "Error while setting up encryption for Azure storage client. Cross-tenant client secret must be specified for client id.");
                    throw;
                }
            }

            return clientOptions;
        }

        static bool IsCompressedStream(Stream stream)
        {
            // Treats a stream with nothing left to read as compressed. Any exception is logged as
            // a warning, and whatever isCompressed holds at that point is returned, starting from
            // false.
            bool isCompressed = false;
            try
            {
                if (stream.CanSeek)
                {
                    // Example: a seekable stream of 10 bytes at position 10 gives true, at
                    // position 0 gives false, and an empty stream gives true.
                    isCompressed = stream.Length == 0 || stream.Position == stream.Length;
                }
                else
                {
                    var originalPosition = stream.Position;
                    var buffer = new byte[1];
                    isCompressed = stream.Read(buffer, 0, buffer.Length) == 0;
                    stream.Position = originalPosition;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Error in determining whether the given stream is compressed");
            }

            return isCompressed;
        }

        string ExtractMetaDataKeyName(KeyValuePair<string, string> input)
        {
            // Key selector for ToDictionary in DecodeMetadata; it returns the key with its
            // metadata prefix stripped.
            return StripMetaDataKeyNamePrefix(input.Key);
        }
    }
}
