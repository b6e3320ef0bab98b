/*
 * Connects the migration's storage layer to an Amazon S3 bucket, using the export or the import
 * set of settings. Init must run first: it fetches the secret key through the DI container, checks
 * the region and bucket name, builds the S3 client and creates the bucket if it is missing.
 * Uploads write metadata as prefixed, URL-encoded headers, optionally compress and KMS-encrypt the
 * content, and can verify a SHA1 checksum. Downloads read that metadata back to decide whether to
 * decompress, and can verify the returned checksum. Listing and partial migration fetch each
 * object's metadata one call at a time and hand the results to caller-supplied actions.
 */
using MelveVia.Migrate.Migration.Core.Localizeble_Strings;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Amazon;

/// <summary>
/// Holds one S3 client per instance, built lazily in Init. Every member except Init and
/// CheckStorageConnection uses that client without checking it, so Init must have completed before
/// any of them is called.
/// </summary>
public sealed class AmazonCloudStorageService : CloudStorageService
{
    // Constructor
    public AmazonCloudStorageService(Configuration configuration, bool isExport, UserConfiguration userConfiguration = null, StorageObjectType objectType = StorageObjectType.Unknown)
        : base(configuration, isExport, configuration.AmazonStorageExportPageSize, userConfiguration, [objectType])
    {
        // Setup service
        _accessKey = isExport ? configuration.AmazonStorageAccessKeyExport : configuration.AmazonStorageAccessKeyImport;
        // Each setting comes from either the export or the import configuration, chosen by
        // isExport. The page size passed to the base class is the export page size in both cases.
        var regionString = isExport ? configuration.AmazonStorageBucketRegionExport : configuration.AmazonStorageBucketRegionImport;
        // The region string is only looked up here. Init is where an unrecognised result is
        // rejected.
        _amazonRegion = RegionEndpoint.GetBySystemName(regionString);
        _bucketName = isExport ? configuration.AmazonStorageBucketNameExport : configuration.AmazonStorageBucketNameImport;
        // An empty or whitespace key turns encryption off; see EncryptObjects.
        _encryptionKey = isExport ? configuration.AmazonStorageEncryptionKeyExport : configuration.AmazonStorageEncryptionKeyImport;
    }

    // Private fields
    private static readonly Logger _logger = LogManager.GetLogger(nameof(AmazonCloudStorageService));
    private readonly string _accessKey;
    private readonly string _encryptionKey;
    private readonly RegionEndpoint _amazonRegion;
    /// <summary>
    /// Stays null until Init succeeds.
    /// </summary>
    private IAmazonS3 _s3Client;
    /// <summary>
    /// Set only after every Init step has succeeded, so a failed Init leaves it false and the next
    /// call runs the whole sequence again.
    /// </summary>
    private bool _initialised;
    /// <summary>
    /// Guards Init so concurrent callers cannot each build a client and run base initialisation.
    /// </summary>
    private readonly object _balanceLock = new();
    public override string MetaDataPrefix => Constants.AmazonMetadataPrefix;

    // List of metadata keys we want to exclude downstream
    private static readonly List<string> _awsS3ExcludeMetadataprefixes =
     [
      "X-Amz-Checksum-Sha1",
      "X-Amz-Meta-S3b-Last-Modified",
      "X-Amz-Meta-S3browser-Checksum-Sha1",
      "X-Amz-Meta-S3browser-Checksum-Sha1-Partlng",
      "X-Amz-Meta-S3browser-Checksums-Sha1",
      "X-Amz-Meta-s3tool-Checksum-Sha1",
      "X-Amz-Meta-S3tool-Mtime"
    ];

    // Initialise
    public override void Init()
    {
        // Lock down overlapping calls to this service which could potentially end up creating two connection endpoints
        lock (_balanceLock)
        {
            // The flag is checked inside the lock, so a second caller waiting on the lock skips
            // the work once the first caller has finished.
            if (_initialised == false)
            {
                try
                {
                    // Retrieve secret
                    SecretModel secret = DIProvider.Resolve<IAmazonSecretsProvider>().GetSecretModel(Configuration, IsExport);
                    // A secret without a key cannot sign requests, so initialisation stops before
                    // any client is built.
                    if (secret == null || string.IsNullOrWhiteSpace(secret.SecretKey))
                    {
                        throw new AmazonException(Localization.GetString("Invalid_secret_no_secret_key_found_in_V2_secret_generated_by_secret_manager"));
                    }

                    // The lookup in the constructor does not throw on an unrecognised system name.
                    // Such a name shows up here as a display name of Unknown and is rejected.
                    if (_amazonRegion.DisplayName.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new AmazonException(Localization.GetString("Amazon_region_not_valid_Please_use_the_instructions_for_how_to_set_the_Amazon_region_correctly_in_the_user_manual"));
                    }

                    // First, before we do anything ensure our bucket name includes no invalid characters, so we can be explicit with the user about the cause of a failure
                    ValidateBucketName(_bucketName);
                    // Standard retry mode, with the stated retry count, applies to every request
                    // sent through this client.
                    var awsCredentialsRegionConfig = new AmazonS3Config
                    {
                        RetryMode = RequestRetryMode.Standard,
                        MaxErrorRetry = 10,
                        RegionEndpoint = _amazonRegion
                    };

                    // The access key comes from configuration and the secret key comes from the
                    // secrets provider.
                    var awsCredentialsBasic = new BasicAWSCredentials(_accessKey, secret.SecretKey);

                    // Create client
                    _s3Client = new AmazonS3Client(awsCredentialsBasic, awsCredentialsRegionConfig);

                    // Encrypt Objects
                    if (EncryptObjects())
                    {
                        // Only logs. Each upload decides separately whether to encrypt.
                        _logger.Debug(Localization.GetString("Encryption_enabled"));
                    }

                    // Create bucket in region if it doesn't exist
                    CreateBucketIfDoesNotExist();
                    // Create connection endpoint
                    base.Init();
                    // Order matters here: the client must exist before the bucket check, and base
                    // initialisation runs only after the bucket step has returned.
                    _logger.Trace(Localization.GetString("AmazonStorageService_initialised"));
                    _initialised = true;
                }
                catch (Exception ex)
                {
                    // Logged and rethrown unchanged. _initialised stays false, so the service is
                    // not left half-initialised.
                    _logger.Error(ex, Localization.GetString("Error_Amazon_storage_service_unable_to_initialise"));
                    throw;
                }
            }
        }
    }

    // Whether objects should be encrypted
    public override bool EncryptObjects()
    {
        // We want to encrypt our object using AWS KMS only if we have been specified an encryption key
        if (!string.IsNullOrWhiteSpace(_encryptionKey))
        {
            // Encryption is driven only by whether a KMS key id was configured for this direction.
            return true;
        }

        return false;
    }

    // Returns a url that gets the object using this system name
    public override string GetCloudStorageContentUrl(string objectName)
    {
        // Check we have the required information
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
        // The host is built from the bucket name and the region's system name, and the object name
        // is appended as the path without escaping.
        return string.Format("https://{0}.s3-{1}.amazonaws.com/{2}", _bucketName, _amazonRegion.SystemName, objectName);
    }

    // Upload object override with bytes
    public override void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true)
    {
        ThrowIf.Argument.IsNull(reference, nameof(reference));
        ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
        ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
        ThrowIf.Argument.IsNull(content, nameof(content));

        // Wrap as a stream
        using var stream = new MemoryStream(content);
        // The byte overload forwards its own requireEncryption value and never passes a hash.
        // Because of that, no checksum verification happens for content uploaded this way.
        UploadObject(reference, stream, requireEncryption);
    }

    // Upload object override for streams
    public override void UploadObject(
        CloudStorageContentReference reference,
        Stream content,
        bool requireEncryption = false,
        string hash = null)
    {
        // Check arguments
        ThrowIf.Argument.IsNull(reference, nameof(reference));
        // The same argument checks are repeated here because callers can use the stream overload
        // directly.
        ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
        ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
        ThrowIf.Argument.IsNull(content, nameof(content));
        _logger.Trace("Uploading object {ObjectName} to bucket {BucketName}", reference.ObjectName, _bucketName);
        try
        {
            // Auto compress content
            using CloudStorageContent cloudStorageContent = Compressor.CompressContentIfRequired(reference, content);

            if (cloudStorageContent.IsCompressed)
            {
                // When the content was compressed, the caller's hash describes the uncompressed
                // bytes, so it is replaced with the hash of what is actually sent. An empty
                // compressed hash becomes null, which turns off the checksum request and the
                // verification below.
                hash = string.IsNullOrEmpty(cloudStorageContent.Hash) ? null : cloudStorageContent.Hash;
            }

            // The key is the object name exactly as given, and the body is the possibly compressed
            // stream.
            var putRequest = new PutObjectRequest
            {
                BucketName = _bucketName,
                Key = reference.ObjectName,
                ContentType = reference.ContentType,
                InputStream = cloudStorageContent.ContentAsStream
            };


            // Request a SHA1 checksum only when there is a hash to validate against
            if (Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(hash))
            {
                // Asking S3 for SHA1 makes the response carry a checksum. The verification below
                // compares against it, and only in deprovisioning mode with a hash.
                putRequest.ChecksumAlgorithm = ChecksumAlgorithm.SHA1;
            }

            // Metadata must be added before SetEncryptionFlag, which checks for an existing flag
            // key before adding one.
            AddMetaDataToPutRequest(reference, putRequest);

            if (requireEncryption && EncryptObjects())
            {
                // Server-side KMS encryption is applied only when the caller asks for it and a key
                // id is configured. The flag written alongside lets downstream readers see that
                // the object is encrypted.
                putRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AWSKMS;
                putRequest.ServerSideEncryptionKeyManagementServiceKeyId = _encryptionKey;
                SetEncryptionFlag(putRequest);
            }

            // Put our object into an S3 bucket
            PutObjectResponse response = TaskHelper.ExecuteSyncTask(() => _s3Client.PutObjectAsync(putRequest));
            _logger.Trace("Uploaded object {ObjectName} to bucket {BucketName}", reference.ObjectName, _bucketName);

            // Checksum Sha1 validation
            if (response != null && Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(hash))
            {
                // If the response carries no checksum, this stays empty and can never equal the
                // non-empty hash, so the object is deleted and the upload fails.
                var checksum = string.Empty;
                if (!string.IsNullOrEmpty(response.ChecksumSHA1))
                {
                    // S3 returns the checksum as Base64. It is decoded to bytes and converted with
                    // StringUtil so it can be compared with the hash string using exact,
                    // case-sensitive equality.
                    checksum = StringUtil.ByteArrayToString(Base64.Decode(response.ChecksumSHA1));
                }

                // Abort Hash check. Delete AmazonObject and return error
                if (!hash.Equals(checksum))
                {
                    // Validation failed - Delete amazon object
                    _logger.Warn("CheckSum value failed on Destination object:{0} Source Object:{1}, ObjectName:{2}", checksum, hash, reference.ObjectName);
                    // The uploaded object is removed before throwing, so a copy with a mismatched
                    // checksum is not left in the bucket.
                    DeleteObject(reference.ObjectName);

                    // Return clean error message
                    throw new AmazonException(Localization.GetString("Cloudmigration_has_not_been_successful_This_is_likely_a_result_of_network_connectivity_issues_between_your_environment_and_the_target_storage_provider_Confirm_that_your_environment_has_the_appropriate_network_access_and_try_migrating_again"));
                }

                // Validation success
                _logger.Trace("CheckSum value successfully validated - Hash : {0}, ObjectName : {1}", checksum, reference.ObjectName);
            }
        }
        catch (Exception ex)
        {
            // Every failure is logged with the object name and rethrown, including the checksum
            // failure above.
            _logger.Error(ex, Localization.GetString("Unable_to_upload_object_to_bucket_1"), reference.ObjectName);
            throw;
        }
    }

    // Download an object with Hash and DisposeStream implemented by this service provider
    public override IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.StandardStream, string tempFile = null)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
        // The whole download, from the metadata read to the final stream, runs inside a retry
        // executer, so a failed attempt starts again from the metadata request.
        _logger.Trace("Downloading object {ObjectName} from bucket {BucketName}", objectName, _bucketName);

        // Retry Handler
        IHashedStream hashedStream = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
        {
            (IHashedStream outStreamHolder, bool requiresEncryption) outStreamHolder = (null, false);
            (IHashedStream outStreamHolder, bool requiresEncryption) decompressedStreamHolder = (null, false);
            // Both holders are declared outside the try so the catch can dispose whatever streams
            // this attempt had already created.
            try
            {
                var metadataRequest = new GetObjectMetadataRequest
                {
                    BucketName = _bucketName,
                    Key = objectName
                };
                // Fetch the object's metadata
                var metadataResponse = TaskHelper.ExecuteSyncTask(() => _s3Client.GetObjectMetadataAsync(metadataRequest));
                // A null metadata response skips the download and falls through to the empty
                // stream below.
                if (metadataResponse != null)
                {
                    // Restore metadata
                    RestoreMetaData(metadataResponse, out var compressed, out var hash);

                    var getObjectRequest = new GetObjectRequest
                    {
                        BucketName = _bucketName,
                        Key = objectName
                    };

                    using var getObjectResponse = TaskHelper.ExecuteSyncTask(() => _s3Client.GetObjectAsync(getObjectRequest));

                    // Any status other than OK also falls through to the empty stream, not to an
                    // exception.
                    if (getObjectResponse != null && getObjectResponse.HttpStatusCode == HttpStatusCode.OK)
                    {
                        // Compressed content is first written to a stream without the temp file,
                        // because the temp file is kept for the decompressed result created
                        // further down.
                        outStreamHolder = compressed ? CreateStream(streamType) : CreateStream(streamType, tempFile);
                        // The whole response body is copied into the holder's stream before any
                        // hash is read.
                        getObjectResponse.ResponseStream.CopyTo(outStreamHolder.outStreamHolder.Stream);

                        // When CreateStream reports an encrypting stream, the write is completed
                        // before the hash check and the rewind read from it.
                        if (outStreamHolder.requiresEncryption)
                        {
                            ((Rfc822CryptoStream)outStreamHolder.outStreamHolder.Stream).CompleteWrite();
                        }

                        // Present only when S3 stored a SHA1 checksum for the object. A missing
                        // checksum skips verification entirely.
                        var hashValue = string.IsNullOrEmpty(getObjectResponse.ChecksumSHA1) ? null : StringUtil.ByteArrayToString(Base64.Decode(getObjectResponse.ChecksumSHA1));
                        // Hash check an abort
                        if (!string.IsNullOrEmpty(hashValue))
                        {
                            // On export the holder's source hash is compared, otherwise its
                            // destination hash. For a compressed object this checks the compressed
                            // bytes, before decompression.
                            var hashToUse = IsExport ? outStreamHolder.outStreamHolder.SourceHash : outStreamHolder.outStreamHolder.DestinationHash;
                            //  Abort hash
                            if (!hashToUse.Equals(hashValue))
                            {
                                // Thrown inside the retry lambda, so a checksum mismatch is
                                // handled like any other failure and the download is attempted
                                // again.
                                throw new ResourceException(Localization.GetString("CheckSum_value_failed_while_downloading_object_from_amazon_s3_bucket"));
                            }

                            _logger.Trace(Localization.GetString("CheckSum_value_successfully_validated_1"), hashValue);
                        }

                        // Decompression writes into a second holder, which gets the temp file, and
                        // that holder is what the caller receives.
                        if (compressed)
                        {
                            // Prepare outstream holder 2 - Create to holder to handle decompression
                            decompressedStreamHolder = CreateStream(streamType, tempFile);
                            Compressor.DecompressContent(objectName, outStreamHolder.outStreamHolder.Stream, decompressedStreamHolder.outStreamHolder.Stream);

                            if (decompressedStreamHolder.requiresEncryption)
                            {
                                ((Rfc822CryptoStream)decompressedStreamHolder.outStreamHolder.Stream).CompleteWrite();
                            }

                            // The caller gets the decompressed stream rewound to its start.
                            decompressedStreamHolder.outStreamHolder.Stream.Seek(0, SeekOrigin.Begin);

                            // Pass our decompressed stream to caller
                            return decompressedStreamHolder.outStreamHolder;
                        }

                        // Rewind the stream back to beginning
                        outStreamHolder.outStreamHolder.Stream.Seek(0, SeekOrigin.Begin);
                        // Uncompressed objects return the first holder directly.
                        return outStreamHolder.outStreamHolder;
                    }
                }

                // Create empty response to protect against null exceptions
                (IHashedStream outStreamHolder, bool requiresEncryption) emptyHolder = CreateStream(StreamType.StandardStream);
                // A missing object or a non-OK response gives the caller an empty standard stream
                // instead of null.
                return emptyHolder.outStreamHolder;
            }
            catch (Exception ex)
            {
                // Dispose local stream
                outStreamHolder.outStreamHolder?.Stream?.Dispose();
                // Releases any partly written streams (and temp files behind them) before the
                // retry executer makes another attempt.
                decompressedStreamHolder.outStreamHolder?.Stream?.Dispose();

                _logger.Error(ex, Localization.GetString("Unable_to_download_object_1"), objectName);
                throw;
            }
        }, "Was unable to download object");

        // The result is rewound once more after the retry executer returns.
        hashedStream.Stream.Seek(0, SeekOrigin.Begin);
        return hashedStream;
    }

    // Download object
    public override byte[] DownloadObjectBytes(string objectName)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

        // Download the object
        using var stream = DownloadObject(objectName, StreamType.MemoryStream).Stream;
        // The downloaded stream is requested in memory, then disposed by the using once its bytes
        // have been copied out.
        return stream.CopyAsByteArray(true);
    }

    // Gets the storage object with the supplied name
    public override InternalCloudStorageObject GetCloudStorageObject(string objectName)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

        // Errors are logged and swallowed, so every failure ends as a null result.
        try
        {
            var request = new GetObjectMetadataRequest
            {
                BucketName = _bucketName,
                Key = objectName
            };

            // Only the metadata is requested, so the object body is never downloaded here.
            var response = TaskHelper.ExecuteSyncTask(() => _s3Client.GetObjectMetadataAsync(request));

            if (response != null && response.HttpStatusCode == HttpStatusCode.OK)
            {
                // Metadata is filtered through CollectMetaData, so keys come back without the
                // storage prefix, values are URL-decoded and the excluded tool keys are dropped.
                return new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                {
                    Id = request.Key,
                    Url = GetCloudStorageContentUrl(request.Key),
                    ContentType = response.Headers.ContentType,
                    Length = response.ContentLength,
                    Metadata = CollectMetaData(response.Metadata)
                };
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, Localization.GetString("Error_1"), objectName);
        }

        // Also returned when the status is not OK.
        return null;
    }

    // List objects, fetch item with metadata only
    public override IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

        // Execute action call back initialization and let it block until complete
        var result = new List<InternalCloudStorageObject>();

        // Invoke the above list objects call-back method
        ListObjects(prefix, objects => result.AddRange(objects), itemsWithMetadataOnly, cancellationToken);

        // Return our list
        return result;
    }

    // List and execute an action on a collection of objects with the specified prefix
    public override void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
        // The callback is run once per fetched page, while listing is still in progress, not once
        // at the end.
        ThrowIf.Argument.IsNull(action, nameof(action));

        try
        {
            // Both variables live outside the retried lambda. A retry therefore keeps the last
            // continuation token and iteration count and continues from that page instead of
            // starting over.
            int fetchIteration = 1;
            string continuationToken = null;

            // Retry Handler
            new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
            {
                // Declared outside the loop body so the while condition can read the latest page's
                // truncation flag.
                ListObjectsV2Response listResponse = null;

                do
                {
                    // Stop when cancelled
                    if (cancellationToken?.IsCancellationRequested == true)
                    {
                        // Cancellation is checked only between pages, so a page that is already
                        // being processed runs to completion.
                        break;
                    }

                    _logger.Debug("List objects request for prefix = {Prefix}, iteration = {FetchIteration}", prefix, fetchIteration);

                    // Each request asks for at most PageSize keys. On the first page the token is
                    // null.
                    var listRequest = new ListObjectsV2Request
                    {
                        BucketName = _bucketName,
                        MaxKeys = PageSize,
                        Prefix = prefix,
                        ContinuationToken = continuationToken
                    };

                    // Execute request
                    listResponse = TaskHelper.ExecuteSyncTask(() => _s3Client.ListObjectsV2Async(listRequest));

                    // Set continuation token
                    continuationToken = listResponse.NextContinuationToken;

                    // Create our list
                    var objects = new List<InternalCloudStorageObject>();

                    // Iterate our objects
                    foreach (var s3Object in listResponse.S3Objects ?? new List<S3Object>(0))
                    {
                        // Fetch object's metadata
                        InternalCloudStorageObject cloudStorageObject = GetCloudStorageObject(s3Object.Key);
                        // Each key costs a separate metadata request. GetCloudStorageObject
                        // returns null when that request fails, and the null is added to the page
                        // as it is.
                        objects.Add(cloudStorageObject);
                    }


                    // Process item with metadata preprocessed with PageSize
                    ProcessCloudStorageObjects(action, objects, itemsWithMetadataOnly);
                    // Counts pages for the debug log only.
                    fetchIteration++;
                } while ((listResponse.IsTruncated.HasValue && listResponse.IsTruncated.Value) && (continuationToken != null));
            }, "Was unable to list objects");
        }
        catch (Exception ex)
        {
            // A failure here means retries were exhausted or the code outside the retry failed. It
            // is logged and rethrown.
            _logger.Error(ex, Localization.GetString("Unable_to_process_all_items_from_bucket_1"), prefix);
            throw;
        }
    }

    /// <summary>
    /// Sends one list request and checks only that first page. Any object under the prefix makes
    /// the result true.
    /// </summary>
    public override bool HasItems(string prefix)
    {
        ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

        try
        {
            var listRequest = new ListObjectsV2Request
            {
                BucketName = _bucketName,
                MaxKeys = PageSize,
                Prefix = prefix
            };

            // Treats a null object list the same as an empty one.
            List<S3Object> s3Objects = TaskHelper.ExecuteSyncTask(() => _s3Client.ListObjectsV2Async(listRequest)).S3Objects;
            return s3Objects?.Any() == true;
        }
        catch (Exception ex)
        {
            // Failed for this prefix
            _logger.Error(ex, Localization.GetString("Unable_to_query_objects_with_prefix_1_from_bucket"), prefix);
            throw;
        }
    }

    /// <summary>
    /// Runs in Init before the client is built, so a bad name fails with a specific message instead
    /// of a generic S3 error.
    /// </summary>
    public override void ValidateBucketName(string bucketName)
    {
        ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));

        // The pattern is anchored only at the start, so only the first character is tested: a name
        // starting with a hyphen fails, while later characters are not checked here.
        if (!Regex.IsMatch(bucketName, @"^[a-zA-Z0-9]"))
        {
            throw new AmazonException(Localization.GetString("Container_name_contains_symbols_that_are_not_permitted_1"));
        }

        // Length limits are checked after the first-character test. For example, "ab" passes the
        // pattern and then fails here.
        if (bucketName.Length < 3)
        {
            throw new AmazonException(Localization.GetString("Bucket_name_must_be_at_least_3_and_no_more_than_63_characters_long"));
        }

        // A 64-character name fails here, and 63 characters is the largest length accepted.
        if (bucketName.Length > 63)
        {
            throw new AmazonException(Localization.GetString("The_specified_bucket_is_not_valid_The_bucket_name_must_adhere_to_the_official_AWS_bucket_naming_rules_and_try_again"));
        }
    }

    // Validates file size before uploading to the container
    public override bool IsValidFileSize(long fileSize)
    {
        // Negative sizes throw instead of returning false.
        ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));

        // The limit is inclusive: a size equal to the configured maximum is valid, and one byte
        // more is not.
        if (fileSize > Configuration.AmazonStorageMaxFileSizeImport)
        {
            return false;
        }

        return true;
    }

    // Check storage connection
    public override bool CheckStorageConnection()
    {
        // Calls Init itself, so this can be the first call made on a new instance.
        try
        {
            // Initialise service
            Init();

            // Check bucket exists
            if (!TaskHelper.ExecuteSyncTask(() => AmazonS3Util.DoesS3BucketExistV2Async(_s3Client, _bucketName)))
            {
                // Init already tries to create a missing bucket, and that step only logs its
                // failures. This check is what surfaces a bucket that still does not exist.
                throw new AmazonException(Localization.GetString("The_specified_bucket_name_1") + _bucketName + Localization.GetString("does_not_exist_Create_the_bucket_in_the_target_environment_and_retry_the_migration"));
            }

            // Write a test file
            if (!IsExport)
            {
                // A write test runs only for import, and only when KMS encryption is configured.
                // Other cases pass once the bucket is confirmed to exist.
                if (EncryptObjects())
                {
                    using var content = new MemoryStream(Encoding.ASCII.GetBytes(Localization.GetString("Cloudendure_migration_permissions_test_file")));
                    // A unique key avoids colliding with existing objects. The object is
                    // KMS-encrypted so the test exercises the same key permissions that real
                    // uploads need.
                    PutObjectRequest putRequest = new()
                    {
                        BucketName = _bucketName,
                        Key = $"cloudendure-{Guid.NewGuid()}.txt",
                        ContentType = "text/plain",
                        InputStream = content,
                        ServerSideEncryptionMethod = ServerSideEncryptionMethod.AWSKMS,
                        ServerSideEncryptionKeyManagementServiceKeyId = _encryptionKey
                    };

                    TaskHelper.ExecuteSyncTask(() => _s3Client.PutObjectAsync(putRequest));
                    // The test object is deleted straight away, so a successful check leaves
                    // nothing behind in the bucket.
                    TaskHelper.ExecuteSyncTask(() => _s3Client.DeleteObjectAsync(putRequest.BucketName, putRequest.Key));
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // Every failure is logged with the bucket name before the exception is passed on.
            _logger.Error(ex, Localization.GetString("Unable_to_write_to_test_block_blob_using_credentials_1"), _bucketName);

            // Unwrap aggregate exception
            if (ex is AggregateException aggregateException && aggregateException.InnerExceptions != null)
            {
                // An aggregate that wraps a single exception is unwrapped, so the caller sees the
                // underlying S3 error. Aggregates with several inner exceptions are rethrown as
                // they are.
                if (aggregateException.InnerExceptions.Count == 1)
                {
                    throw ex.InnerException;
                }
            }

            throw;
        }
    }

    // Delete object from cloud storage.
    public override void DeleteObject(string objectName)
    {
        // Check arguments
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
        // Also called by UploadObject when checksum verification fails.
        _logger.Trace("Deleting blob {ObjectName} from container {BucketName}", objectName, _bucketName);
        try
        {
            var request = new DeleteObjectRequest
            {
                BucketName = _bucketName,
                Key = objectName
            };

            // The response is not inspected: only an exception counts as a failure.
            TaskHelper.ExecuteSyncTask(() => _s3Client.DeleteObjectAsync(request));
            _logger.Trace("Deleted blob {ObjectName} to container {BucketName}", objectName, _bucketName);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, Localization.GetString("Unable_to_delete_object_from_cloud_storage_due_to_this_1"), objectName);
            throw;
        }
    }

    //For partial migration, fetching items in parallel
    public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
    {
        // exportItemFailureAction is not checked here. It is invoked only when an item fails.
        ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
        ThrowIf.Argument.IsNull(action, nameof(action));
        {
            // One retry executer is shared by all parallel iterations, and each item gets its own
            // retried execution.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));

            // Specifies the maximum number of threads that will be created to process objects in parallel.
            var options = new ParallelOptions { MaxDegreeOfParallelism = 50 };
            // Items are processed concurrently, so action and exportItemFailureAction may run on
            // several threads at the same time.
            Parallel.ForEach(objectIds, options, (objectId) =>
            {
                try
                {
                    retryExecuter.Execute(() =>
                    {
                        _logger.Trace("Downloading object {ObjectName}", objectId);

                        var request = new GetObjectMetadataRequest
                        {
                            BucketName = _bucketName,
                            Key = objectId
                        };

                        // Only metadata is fetched. The action receives a descriptor, not the
                        // object content.
                        var response = TaskHelper.ExecuteSyncTask(() => _s3Client.GetObjectMetadataAsync(request));
                        if (response != null)
                        {
                            if (response.HttpStatusCode == HttpStatusCode.OK)
                            {
                                // Built the same way as in GetCloudStorageObject, so listing and
                                // partial migration give consistent objects.
                                InternalCloudStorageObject cloudStorageObject = new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                                {
                                    Id = request.Key,
                                    Url = GetCloudStorageContentUrl(request.Key),
                                    ContentType = response.Headers.ContentType,
                                    Length = response.ContentLength,
                                    Metadata = CollectMetaData(response.Metadata)
                                };
                                //action back on download
                                action(cloudStorageObject);
                            }
                            else if (response.HttpStatusCode == HttpStatusCode.NotFound)
                            {
                                // A 404 is raised as a non-retryable exception, so the retry
                                // executer does not keep asking for an object that is missing.
                                throw new NonRetryableException($"NOT_FOUND_404 {objectId} was not found in the Bucket.");
                            }
                            else
                            {
                                // Other status codes throw an ordinary exception that the retry
                                // executer can retry.
                                throw new AmazonException(
                                    $"NOT_FOUND_404 {objectId} was not found in the Bucket. {response.HttpStatusCode}");
                            }
                        }
                        else
                        {
                            throw new AmazonException($"NOT_FOUND_404 {objectId} was not found in the Bucket. API Error response received");
                        }
                    }, $"Was unable to Restore {objectId}");
                }
                catch (Exception ex)
                {
                    // Per-item failures are caught here, so one failed item does not stop the
                    // others. Each one is reported through exportItemFailureAction.
                    _logger.Error(ex, Localization.GetString("Unable_to_download_object_1"), objectId);
                    exportItemFailureAction(ex, objectId);
                }
            });
        }
    }

    // Create amazon bucket if it doesn't exist
    private void CreateBucketIfDoesNotExist()
    {
        // Every error in this step is logged and not rethrown, so Init goes on even when bucket
        // creation fails. CheckStorageConnection later reports a bucket that still does not exist.
        try
        {
            // Check bucket exists
            if (!TaskHelper.ExecuteSyncTask(() => AmazonS3Util.DoesS3BucketExistV2Async(_s3Client, _bucketName)))
            {
                // Create bucket - Always create bucket in the region we have specified.
                var request = new PutBucketRequest
                {
                    BucketName = _bucketName,
                    UseClientRegion = true
                };

                // UseClientRegion creates the bucket in the region the client was configured with.
                TaskHelper.ExecuteSyncTask(() => _s3Client.PutBucketAsync(request));
            }
        }
        catch (AmazonS3Exception ex)
        {
            // S3 service errors are logged first and separately from all other errors, and neither
            // is rethrown.
            _logger.Error("There was an issue creating the AWS S3 target bucket. {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("There was an issue creating the AWS S3 target bucket. {Message}", ex.Message);
        }
    }

    // Add metadata to put request
    private void AddMetaDataToPutRequest(CloudStorageContentReference reference, PutObjectRequest putRequest)
    {
        // Add metadata
        if (reference.MetaData != null)
        {
            // Only a reference whose metadata dictionary is non-null contributes entries. With a
            // null dictionary the request carries no metadata from it.
            foreach (var key in reference.MetaData.Keys)
            {
                // Ensure the dictionary doesn't have a null or empty value (S3 doesn't like them)
                if (!string.IsNullOrEmpty(reference.MetaData[key]))
                {
                    // Keys get the storage prefix here, and CollectMetaData strips it again when
                    // reading.
                    var metaDataKey = AddMetaDataKeyNamePrefix(key);
                    // Values are URL-encoded so any characters can travel as headers. For example,
                    // "a b" is stored as "a+b" and decoded back to "a b" on read.
                    putRequest.Metadata.Add(metaDataKey, WebUtility.UrlEncode(reference.MetaData[key]));
                }
            }
        }
    }

    // Restore metadata
    private void RestoreMetaData(GetObjectMetadataResponse response, out bool compressed, out string hash)
    {
        // Get compression flag
        compressed = false;
        // Both outputs default to uncompressed and no hash when the object has no metadata or
        // lacks the keys.
        hash = null;

        if (response.Metadata != null)
        {
            var metadata = CollectMetaData(response.Metadata);
            if (metadata.ContainsKey(Constants.CompressedContentKey))
            {
                // bool.Parse accepts only "True" or "False" in any letter case. Any other value
                // throws, which fails the current download attempt inside its retry.
                compressed = bool.Parse(metadata[Constants.CompressedContentKey]);
            }
            if (metadata.ContainsKey(Constants.HashMetadataKey))
            {
                hash = metadata[Constants.HashMetadataKey];
            }
        }
    }

    // Filter metadata and collated prefixed only dictionary
    private Dictionary<string, string> CollectMetaData(MetadataCollection metadataCollection)
    {
        // The case-insensitive comparer makes lookups by metadata key, and the exclusion below,
        // ignore letter case.
        Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var metadataKey in metadataCollection.Keys)
        {
            // Reverses AddMetaDataToPutRequest: the prefix is removed from the key and the value
            // is URL-decoded.
            result.Add(StripMetaDataKeyNamePrefix(metadataKey), WebUtility.UrlDecode(metadataCollection[metadataKey]));
        }

        // Strip AWS metadata and S3 Browser metadata
        foreach (var awsKey in _awsS3ExcludeMetadataprefixes.Where(result.ContainsKey))
        {
            // Keys from the exclusion list are removed so tool-generated checksum and timestamp
            // entries are not carried downstream as object metadata.
            result.Remove(awsKey);
        }

        // The dictionary is built new on each call, so callers can change it without affecting the
        // response.
        return result;
    }

    // Adds  encryption flag to put request
    private void SetEncryptionFlag(PutObjectRequest putObjectRequest)
    {
        // Uses the same prefixing as the other metadata, so CollectMetaData returns this flag
        // under its unprefixed name.
        var encryptedFlagKey = AddMetaDataKeyNamePrefix(Constants.EncryptedContentKey);

        // Compares without regard to case, so a flag already copied from the reference's metadata
        // is not added a second time.
        if (!putObjectRequest.Metadata.Keys.Any(x => x.Equals(encryptedFlagKey, StringComparison.OrdinalIgnoreCase)))
        {
            // Written as the text "True", which bool.Parse can read back.
            putObjectRequest.Metadata.Add(encryptedFlagKey, bool.TrueString);
        }
    }
}
