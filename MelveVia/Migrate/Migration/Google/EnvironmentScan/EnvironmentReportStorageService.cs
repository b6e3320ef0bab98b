using Google.Apis.Auth.OAuth2;
using Google.Apis.Storage.v1;

using Google.Cloud.Storage.V1;

using NLog;

using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan {
	/// <summary>
	/// Service for creating signed URLs to access objects that are private in a GCS bucket.
	/// </summary>
	/// <remarks>
	/// For more information see https://developers.google.com/storage/docs/accesscontrol#Signed-URLs
	/// </remarks>
	public class EnvironmentReportStorageService : IEnvironmentReportStorageService {
		#region Class Variables

		/// <summary>
		/// Main services logger
		/// </summary>
		private static readonly Logger s_logger = LogManager.GetLogger(nameof(EnvironmentReportStorageService));

		private readonly string _bucketName;
		private readonly StorageClient _storageClient;

		private readonly IRetryExecuter _retryExecuter;
		private ServiceAccountCredential _credential = null;
		private static object _credentialLock = new object();

		private readonly Core.Configuration _configuration = null;

		#endregion Class Variables

		#region Constructors

		/// <summary>
		/// Initialize a new instance of the class.
		/// </summary>
		/// <param name="configuration">The configuration required to export files.</param>
		/// <param name="retryExecuter">A retry executer for retrying network calls.</param>
		public EnvironmentReportStorageService(
			Core.Configuration configuration,
			IRetryExecuter retryExecuter) {
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

			_retryExecuter = retryExecuter;

			_configuration = configuration;
			var factory = new GoogleServiceFactory(_configuration);

			var service = factory.GoogleCloudStorage(_configuration.GoogleCloudStorageServiceAccountEmailImport, false);
			_storageClient = new StorageClientImpl(service, null);

			_bucketName = _configuration.GoogleCloudStorageBucketNameImport;
			if (string.IsNullOrEmpty(_bucketName)) {
				throw new CentralisedLoggingException("Bucket name is not set");
			}
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Uploads the given file to the bucket.
		/// </summary>
		public bool UploadFile(string objectName, string contentType, Stream stream) {
			ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
			ThrowIf.Argument.IsEmpty(contentType, nameof(contentType));
			ThrowIf.Argument.IsNull(stream, nameof(stream));

			return insertObject(_bucketName, objectName, contentType, stream);
		}

		public async Task<string> GenerateSignedUrl(string objectName, TimeSpan validFor) {
			ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

			try {
				// Signing uses the certificate credential rather than the storage client, so it
				// needs the private key path in the configuration even when uploads work.
				var urlSigner = UrlSigner.FromCredential(getCredential());
				return await urlSigner.SignAsync(_bucketName, objectName, validFor);
			}
			catch (Exception ex) {
				s_logger.Error(ex, "Failed to generate signed url");
				throw;
			}
		}

		public async Task DeleteFile(string objectName) {
			ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

			try {
				await _storageClient.DeleteObjectAsync(_bucketName, objectName);
			}
			catch (Exception ex) {
				s_logger.Error(ex, "Failed to delete object " + objectName);
			}
		}

		/// <summary>
		/// Inserts an object into a GCS bucket, given a bucked name, object name and the <see cref="Stream"/> containing
		/// the data to be inserted.
		/// </summary>
		/// <param name="bucketName">The bucket name to which the object will be inserted.</param>
		/// <param name="folderName">The object name for the inserted object.</param>
		/// <param name="contentType">The content type of the inserted object.</param>
		/// <param name="fileToUpload">The <see cref="Stream"/> containing the data to be inserted.</param>
		/// <returns><code>true</code> if succeeded, <code>false</code> otherwise</returns>
		private bool insertObject(string bucketName, string folderName, string contentType, Stream fileToUpload) {
			s_logger.Debug("Uploading File : {BucketFileName} to {BucketName}", folderName, bucketName);
			// ChunkSize must be a multiple of 256 KiB for resumable uploads; 262144 is exactly one
			// such unit, so each request sends at most 256 KiB.
			var uploader = _storageClient.CreateObjectUploader(bucketName, folderName, contentType, fileToUpload, new UploadObjectOptions {
				ChunkSize = 262144
			});

			var result = false;
			try {
				_retryExecuter.Execute(() => {
					// Resume continues the same upload session, so a retry after a transient
					// failure carries on from the last committed chunk instead of starting over.
					var progress = uploader.Resume();
					if (progress.Status == global::Google.Apis.Upload.UploadStatus.Failed) {
						// Resume reports failure through the progress object rather than throwing,
						// so rethrowing here is what makes the retry executer see the failure.
						throw progress.Exception;
					}
				}, "UploadFile", false, false);

				result = true;
				s_logger.Debug("Uploaded File : {BucketFileName} to {BucketName}", folderName, bucketName);
			}
			catch (Exception ex) {
				s_logger.Warn(ex, "Cant upload file '{BucketFileName}' into bucket '{BucketName}'", folderName, bucketName);
			}
			finally {
				// The stream is disposed on both success and failure, so the caller gives up
				// ownership of it once UploadFile is called.
				if (fileToUpload != null) {
					fileToUpload.Dispose();
					fileToUpload = null;
				}
			}
			return result;
		}

		/// <summary>
		/// The credential is built once and then shared; the lock is static, so every instance
		/// serialises on it even though each instance caches its own credential.
		/// </summary>
		private ServiceAccountCredential getCredential() {
			lock (_credentialLock) {
				if (_credential == null) {
					// The key file password is passed as a fixed literal, and Exportable is set so
					// the private key can be read back out of the certificate for signing.
					var certificate = new X509Certificate2(
						_configuration.GoogleCloudStoragePrivateKeyPathImport,
						"notasecret",
						X509KeyStorageFlags.Exportable
					);
					_credential = new ServiceAccountCredential(new ServiceAccountCredential.Initializer(_configuration.GoogleCloudStorageServiceAccountEmailImport) {
						Scopes = new[] { StorageService.Scope.DevstorageReadOnly }
					}.FromCertificate(certificate));
				}
				return _credential;
			}
		}

		#endregion Methods
	}
}
