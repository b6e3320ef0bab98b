/*
 * Base for the container managers: it holds the configuration, the retry executer and the current
 * site URL, and carries the blob transfer steps that the hosted and Office 365 managers share.
 * Downloads write a blob to a local file and decrypt it with AES when the blob's metadata holds an
 * initialization vector. Uploads take the encrypted or the plain path depending on whether a key
 * is given. File uploads then compare the hash the storage service stored with the expected one.
 * Several public methods forward to same-named Int methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using NLog;


namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
	public partial class AzureContainerManager
	{
		private readonly IRetryExecuter _retryExecuter;

		protected readonly Configuration Configuration;
		private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureContainerManager));
		/// <summary>
		/// Set by SetCurrentSite; the Office 365 manager passes it when asking the service for
		/// containers, so it must be set before provisioning there.
		/// </summary>
		protected string _siteUrl;

		public AzureContainerManager(
			Configuration configuration,
			IRetryExecuter retryExecuter)
		{
			Configuration = configuration;
			_retryExecuter = retryExecuter;
		}

		public void DownloadFileWithMetadata(ICloudContainerWrapper cloudContainerWrapper, string blobName, string encryptionKey, string downloadFilename,
			bool deleteCloudBlockBlob = false)
		{
			DownloadFileWithMetadataInt(cloudContainerWrapper, blobName, encryptionKey, downloadFilename, deleteCloudBlockBlob);
		}

		public void DownloadLogFile(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string downloadFilename, string blobName)
		{
			this.DownloadFileWithMetadata(cloudContainerWrapper, blobName, encryptionKey, downloadFilename, deleteCloudBlockBlob);
		}


		private static void DownloadBlob(string secretKey, string destinationFileName, bool isAzureEncriptionActive, ICloudBlobItem cloudBlobBlockItem)
		{
			if (!isAzureEncriptionActive)
			{
				using var saveBlobStream = File.Create(destinationFileName);
				cloudBlobBlockItem.DownloadToStream(saveBlobStream);
				saveBlobStream.Seek(0, SeekOrigin.Begin);
			}
			else
			{
				// The IV is read from metadata before Download runs, so the metadata must already
				// be loaded; for AzureCloudBlobItem it is an empty dictionary until
				// FetchAttributes, Download or DownloadToStream fills it. A blob without the IV
				// entry is rejected rather than written out undecrypted.
				if (!cloudBlobBlockItem.Metadata.TryGetValue(Constants.Migration.Azure.INITIALIZATION_VECTORS, out var iv))
					throw new SharePointMigrationException($"File Blob is missing its metadata, The container doesnt support Encrypted data");

				using var cryptoAlgorithm = Aes.Create();
				// Key and IV both arrive as base64; bytes of a length AES does not accept make
				// these setters throw.
				cryptoAlgorithm.Key = Convert.FromBase64String(secretKey);
				cryptoAlgorithm.IV = Convert.FromBase64String(iv);

				using var cloudBlobStream = cloudBlobBlockItem.Download().Value;
				using var saveBlobStream = File.Create(destinationFileName);
				// The decryptor wraps the output file in write mode, so ciphertext copied into it
				// reaches the file as plaintext.
				using var decryptStream =
					new CryptoStream(saveBlobStream, cryptoAlgorithm.CreateDecryptor(cryptoAlgorithm.Key, cryptoAlgorithm.IV),
						CryptoStreamMode.Write);

				cloudBlobStream.Content.CopyTo(decryptStream);
				// Writes the final decrypted block and removes its padding; the using declarations
				// then dispose the CryptoStream before the file stream it writes to.
				decryptStream.FlushFinalBlock();
			}
		}

		private static bool ShouldBeDownloadedEncrypted(bool encryptionKey, ICloudBlobItem cloudBlobBlockItem)
		{
			// True only when decryption is requested and the blob carries an IV entry; a blob with
			// null metadata or no IV counts as plain even when a key exists.
			return encryptionKey && !BlobIsNotEncrypted(cloudBlobBlockItem);
		}

		private static bool BlobIsNotEncrypted(ICloudBlobItem cloudBlobBlockItem)
		{
			return cloudBlobBlockItem.Metadata == null || !cloudBlobBlockItem.Metadata.ContainsKey(Constants.Migration.Azure.INITIALIZATION_VECTORS);
		}

		public void SetCurrentSite(string siteUrl)
		{
			ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));
			_siteUrl = siteUrl;
		}

		public string UploadObject(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId, string destinationContentHash = null, string testFilePath = null)
		{
			return UploadObjectInt(cloudBlobItem, content, encryptionKey, fileId, destinationContentHash, testFilePath);
		}

		public void UploadFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, string encryptionKey, InternalDocument document, string testFilePath = null)
		{
			// With version migration on and a positive ItemExportDelay, Join on the current thread
			// blocks it for that many milliseconds before each upload, so 500 delays every file by
			// half a second.
			if (PlatformHelper.ShouldMigrateVersions(Configuration) && Configuration.ItemExportDelay > 0)
				Thread.CurrentThread.Join(Configuration.ItemExportDelay);

			if (!string.IsNullOrEmpty(encryptionKey))
			{
				UploadEncryptedFile(cloudBlobItem, streamGetter, document, encryptionKey, testFilePath);
			}
			else
			{
				UploadDecriptedFile(cloudBlobItem, streamGetter, document);
			}
		}

		private string CreateTempDownloadPath(string filename)
		{
			return $"{Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName)}-{filename}";
		}

		private void UploadFromFile(ICloudBlobItem cloudBlobItem, string filePath, string destinationContentHash, InternalDocument document)
		{
			using (var fileStream = File.Open(filePath, FileMode.Open))
			{
				fileStream.Seek(0, SeekOrigin.Begin);

				// The expected hash string is turned into bytes and sent as the blob's content
				// hash header.
				cloudBlobItem.UploadFromStream(fileStream,
					StringUtil.StringToByteArray(destinationContentHash));

				CheckIfAzureUsedByteArrayHash(cloudBlobItem, destinationContentHash);
			}

			// Reached only when the hash check did not throw, so the document records the hash
			// only for a verified upload.
			document.DestinationContentHash = destinationContentHash;
		}

		private static void CheckIfAzureUsedByteArrayHash(ICloudBlobItem cloudBlobItem, string destinationContentHash)
		{
			// The stored hash bytes become lowercase hex without dashes: bytes AB 01 give "AB-01"
			// from BitConverter and then "ab01".
			var azureContentHash = cloudBlobItem.BlobProperties?.ContentHash != null
				? BitConverter.ToString(cloudBlobItem.BlobProperties.ContentHash).Replace("-", string.Empty)
					.ToLowerInvariant()
				: null;

			// The comparison is skipped, not failed, when either hash is missing, so a blob the
			// service stored without a hash passes.
			if (!string.IsNullOrEmpty(destinationContentHash) && !string.IsNullOrEmpty(azureContentHash))
			{
				var contentHashLowerCase = azureContentHash.Replace("-", string.Empty).ToLower();

				if (!string.IsNullOrEmpty(contentHashLowerCase))
				{
					// The expected hash is lowercased too, which makes the check case-insensitive;
					// a mismatch throws.
					if (destinationContentHash.ToLower() != contentHashLowerCase)
					{
						throw new SharePointMigrationException(
							$"File Hash Mismatch after upload to Azure File: {contentHashLowerCase} Upload File: {destinationContentHash} Check if Azure is using the String Hash or byte Array Hash");
					}
				}
			}
		}
	}
}
