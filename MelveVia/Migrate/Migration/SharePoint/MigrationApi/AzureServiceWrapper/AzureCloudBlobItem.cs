/*
 * Adapts an Azure SDK BlobClient to ICloudBlobItem and caches the blob's metadata and properties
 * between service calls. Metadata starts as an empty dictionary and is replaced by
 * FetchAttributes, Download and DownloadToStream. BlobProperties stays null until FetchAttributes
 * or UploadFromStream loads it. Uploads send the cached metadata, so entries that callers add to
 * Metadata beforehand are stored with the blob.
 */
using System.Collections.Generic;
using System.IO;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
	public class AzureCloudBlobItem : ICloudBlobItem
	{
		private readonly BlobClient _cloudBlobItem;
		private readonly SharePointMigrationApiStorage _sharePointMigrationApiStorage;
		private IDictionary<string, string> _metaData = new Dictionary<string, string>();
		private IBlobProperties _blobProperties;
		private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureCloudBlobItem));

		public AzureCloudBlobItem(BlobClient cloudBlobItem, SharePointMigrationApiStorage sharePointMigrationApiStorage)
		{
			ThrowIf.Argument.IsNull(cloudBlobItem, nameof(cloudBlobItem));
			ThrowIf.Argument.IsNull(sharePointMigrationApiStorage, nameof(sharePointMigrationApiStorage));
			_cloudBlobItem = cloudBlobItem;
			_sharePointMigrationApiStorage = sharePointMigrationApiStorage;
		}

		/// <summary>
		/// Returns the field itself rather than a copy, which is how callers add entries before an
		/// upload.
		/// </summary>
		public IDictionary<string, string> Metadata => _metaData;

		private void UpdateBlobPropertiesAndMetadata(IDictionary<string, string> metadata)
		{
			_metaData = metadata;
		}

		public IBlobProperties BlobProperties => _blobProperties;

		private void UpdateBlobProperties(IBlobProperties cloudBlobProperties)
		{
			_blobProperties = cloudBlobProperties;
		}

		public void FetchAttributes()
		{
			var metadata = _cloudBlobItem.GetProperties();
			UpdateBlobPropertiesAndMetadata(metadata.Value.Metadata);
			UpdateBlobProperties(new BlobPropertiesWrapper(metadata.Value));
		}

		public bool Exists()
		{
			return _cloudBlobItem.Exists();
		}

		public void CreateSnapshot()
		{
			_cloudBlobItem.CreateSnapshot();
		}

		public void DeleteIfExists()
		{
			// Deletion happens only for Container storage; for any other setting this logs and
			// returns without touching the blob.
			if (_sharePointMigrationApiStorage != SharePointMigrationApiStorage.Container)
			{
				Logger.Debug("Marked file - DeleteIfExists not implemented yet" , "Not implemented.");
				return;
			}

			_cloudBlobItem.DeleteIfExists();
		}

		public void DownloadToStream(Stream memoryStream)
		{
			ThrowIf.Argument.IsNull(memoryStream, nameof(memoryStream));

			_cloudBlobItem.DownloadTo(memoryStream);
			UpdateBlobPropertiesAndMetadata(_cloudBlobItem.GetProperties().Value.Metadata);
		}

		public Response<BlobDownloadInfo> Download()
		{
			// Properties are fetched in a separate request before the download, so metadata such
			// as the IV is in place once Download returns.
			UpdateBlobPropertiesAndMetadata(_cloudBlobItem.GetProperties().Value.Metadata);
			return _cloudBlobItem.Download();
		}

		public void UploadFromStream(Stream msEncrypt, byte[] contentHash = null)
		{
			ThrowIf.Argument.IsNull(msEncrypt, nameof(msEncrypt));

			var blobUploadOptions = new BlobUploadOptions { Metadata = Metadata };

			// A content hash header is sent only when a hash is given; otherwise the upload
			// carries no HTTP headers.
			if (contentHash != null)
			{
				var blobHttpHeaders = new BlobHttpHeaders
				{
					ContentHash = contentHash
				};

				blobUploadOptions.HttpHeaders = blobHttpHeaders;
			}

			_cloudBlobItem.Upload(msEncrypt, blobUploadOptions);
			// Reloading properties after the upload is what lets CheckIfAzureUsedByteArrayHash
			// read the stored content hash; metadata is not reloaded here.
			UpdateBlobProperties(new BlobPropertiesWrapper(_cloudBlobItem.GetProperties()));
		}
	}
}
