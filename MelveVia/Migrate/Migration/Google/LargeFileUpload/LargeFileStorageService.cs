/*
 * Uploads, signs and deletes objects in one configured Cloud Storage bucket. The constructor
 * builds a storage client for the import service account and rejects a missing bucket name, and
 * each public method then works only against that bucket. Uploads pass the configured bucket to
 * UploadLargeFile and return its result. Signed URLs use a separate certificate-based credential
 * that is built on first use and cached under a lock. Signing failures are logged and rethrown,
 * while delete failures are only logged.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Google.Apis.Storage.v1;
using Object = Google.Apis.Storage.v1.Data.Object;
using Google.Apis.Upload;

namespace MelveVia.Migrate.Migration.Google.LargeFileUpload;


public partial class LargeFileStorageService : ILargeFileStorageService
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(LargeFileStorageService));

    private readonly string _googleCloudStorageBucketName;
    private readonly StorageClient _storageClient;
    private readonly IRetryExecuter _retryExecuter;
    private readonly Configuration _configuration;
    /// <summary>
    /// The lock is static, so credential creation is serialised across every instance, even though
    /// each instance caches its own credential.
    /// </summary>
    private static readonly object _lock = new object();
    /// <summary>
    /// Null until GetCredential first runs, then reused for every later signing call on this
    /// instance.
    /// </summary>
    private ServiceAccountCredential _serviceAccountCredential;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="LargeFileStorageService"/> class.
    /// </summary>
    /// <param name="configuration">The Configuration object</param>
    public LargeFileStorageService(Configuration configuration, IRetryExecuter retryExecuter)
    {
        ThrowIf.Argument.IsNull(configuration, "configuration");
        ThrowIf.Argument.IsNull(retryExecuter, "retryExecuter");

        _retryExecuter = retryExecuter;
        _configuration = configuration;

        var serviceFactory = new GoogleServiceFactory(_configuration); 
        var storageService = serviceFactory.GoogleCloudStorage(_configuration.GoogleCloudStorageServiceAccountEmailImport, false);
        _storageClient = new StorageClientImpl(storageService);

        _googleCloudStorageBucketName = _configuration.GoogleCloudStorageBucketNameImport;
        // The bucket check runs after the client is built, but a missing name still fails
        // construction, so no method can run against an empty bucket name.
        if (string.IsNullOrEmpty(_googleCloudStorageBucketName))
        {
            throw new CentralisedLoggingException("Bucket name is not set");
        }
    }

    public bool UploadFile(string objectName, string contentType, Stream stream)
    {
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
        ThrowIf.Argument.IsEmpty(contentType, nameof(contentType));
        ThrowIf.Argument.IsNull(stream, nameof(stream));

        return UploadLargeFile(_googleCloudStorageBucketName, objectName, contentType, stream);
    }
        
    public async Task<string> GenerateSignedUrl(string objectName, TimeSpan validFor)
    {
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

        try
        {
            // The URL signer needs a credential with a private key, which the storage client does
            // not expose, so the certificate-based credential is used here.
            var urlSigner = UrlSigner.FromCredential(GetCredential());
                
            // The URL expires validFor after the moment of signing.
            var signedUrl = await urlSigner.SignAsync(_googleCloudStorageBucketName, objectName, validFor);

            return signedUrl;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to generate signed url");
            // Rethrows after logging, keeping the original stack trace, so callers still see the
            // failure.
            throw;
        }
    }

    public async Task DeleteFile(string objectName)
    {
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

        try
        {
            // Any exception, including a failed delete, is caught below and only logged, so
            // callers cannot tell whether the object was removed.
            await _storageClient.DeleteObjectAsync(_googleCloudStorageBucketName, objectName);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to delete object " + objectName);
        }
    }

    private ServiceAccountCredential GetCredential()
    {
        lock (_lock)
        {
            // The check runs inside the lock, so concurrent first calls build the credential only
            // once.
            if (_serviceAccountCredential == null)
            {
                // The key file path comes from configuration and the key is loaded as exportable.
                var certificate = CertificateHelper.X509Certificate2(null, _configuration.GoogleCloudStoragePrivateKeyPathImport, "notasecret", X509KeyStorageFlags.Exportable);
                
                // The credential carries only the read-only storage scope and is used here only to
                // sign URLs.
                _serviceAccountCredential = new ServiceAccountCredential(new ServiceAccountCredential.Initializer(_configuration.GoogleCloudStorageServiceAccountEmailImport)
                {
                    Scopes = new[] { StorageService.Scope.DevstorageReadOnly }
                }.FromCertificate(certificate));
            }

            return _serviceAccountCredential;
        }
    }
}
