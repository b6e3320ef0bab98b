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
	/// The transfer half: blobs go up encrypted with the container's AES-256 key (a fresh IV per blob,
	/// kept in the blob's metadata) or as they are, with the MD5 hash of what was sent, and come down
	/// the same way.
	/// </summary>
	public partial class AzureContainerManager
	{
		private void DownloadFileWithMetadataInt(ICloudContainerWrapper cloudContainerWrapper, string blobName, string encryptionKey,
			string downloadFilename, bool deleteCloudBlockBlob)
		{
			ThrowIf.Argument.IsNull(cloudContainerWrapper, nameof(cloudContainerWrapper));
			ThrowIf.Argument.IsEmpty(blobName, nameof(blobName));

			var cloudBlobItem = cloudContainerWrapper.GetBlockBlobReference(blobName);
			_retryExecuter.Execute(() => cloudBlobItem.FetchAttributes(), "FetchAttributes " + blobName);

			DownloadBlob(encryptionKey, downloadFilename, ShouldBeDownloadedEncrypted(!string.IsNullOrEmpty(encryptionKey), cloudBlobItem), cloudBlobItem);

			if (deleteCloudBlockBlob)
			{
				cloudBlobItem.DeleteIfExists();
			}
		}

		/// <summary>
		/// Uploads the object, encrypted when a key is given, and returns the base64 IV it was
		/// encrypted with (empty when it was not).
		/// </summary>
		private string UploadObjectInt(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId,
			string destinationContentHash, string testFilePath)
		{
			ThrowIf.Argument.IsNull(cloudBlobItem, nameof(cloudBlobItem));
			ThrowIf.Argument.IsNull(content, nameof(content));

			var iv = string.Empty;
			using var upload = new MemoryStream();
			if (string.IsNullOrEmpty(encryptionKey))
			{
				content.CopyTo(upload);
			}
			else
			{
				iv = Encrypt(content, upload, encryptionKey);
				cloudBlobItem.Metadata[Constants.Migration.Azure.INITIALIZATION_VECTORS] = iv;
			}

			WriteTestFile(upload, testFilePath);
			upload.Seek(0, SeekOrigin.Begin);
			_retryExecuter.Execute(() =>
			{
				upload.Seek(0, SeekOrigin.Begin);
				cloudBlobItem.UploadFromStream(upload, string.IsNullOrEmpty(destinationContentHash) ? null : StringUtil.StringToByteArray(destinationContentHash));
			}, "Upload " + fileId);

			return iv;
		}

		private void UploadEncryptedFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document,
			string encryptionKey, string testFilePath)
		{
			UploadDocument(cloudBlobItem, streamGetter, document, encryptionKey, testFilePath);
		}

		private void UploadDecriptedFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document)
		{
			UploadDocument(cloudBlobItem, streamGetter, document, null, null);
		}

		/// <summary>
		/// Reads the document from its source into a temporary file (encrypting it on the way when a
		/// key is given), then uploads that file with its MD5 hash.
		/// </summary>
		private void UploadDocument(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document,
			string encryptionKey, string testFilePath)
		{
			ThrowIf.Argument.IsNull(cloudBlobItem, nameof(cloudBlobItem));
			ThrowIf.Argument.IsNull(document, nameof(document));

			var tempFile = CreateTempDownloadPath(Path.GetFileName(document.Id ?? "upload"));
			try
			{
				using (var sourceStream = streamGetter(null))
				using (var source = sourceStream.Stream(document, 0, document.StreamType == DocumentLocationType.FileSystem ? 0 : document.FileSize))
				using (var file = File.Create(tempFile))
				{
					if (string.IsNullOrEmpty(encryptionKey))
					{
						source.CopyTo(file);
					}
					else
					{
						var iv = Encrypt(source, file, encryptionKey);
						cloudBlobItem.Metadata[Constants.Migration.Azure.INITIALIZATION_VECTORS] = iv;
						document.InitializationVector = iv;
					}
				}

				string destinationContentHash;
				using (var file = File.OpenRead(tempFile))
				using (var md5 = MD5.Create())
				{
					destinationContentHash = BitConverter.ToString(md5.ComputeHash(file)).Replace("-", string.Empty).ToLowerInvariant();
					WriteTestFile(file, testFilePath);
				}

				UploadFromFile(cloudBlobItem, tempFile, destinationContentHash, document);
			}
			finally
			{
				SafeFileUtils.RemoveFileSafe(tempFile);
			}
		}

		/// <summary>
		/// Encrypts the source into the target with AES (the base64 key, a new IV, PKCS7 padding) and
		/// returns the IV as base64.
		/// </summary>
		internal static string Encrypt(Stream source, Stream target, string encryptionKey)
		{
			using var aes = Aes.Create();
			aes.Key = Convert.FromBase64String(encryptionKey);
			aes.GenerateIV();

			using (var cryptoStream = new CryptoStream(target, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write, leaveOpen: true))
			{
				source.CopyTo(cryptoStream);
				cryptoStream.FlushFinalBlock();
			}

			return Convert.ToBase64String(aes.IV);
		}

		/// <summary>
		/// Keeps a copy of what is uploaded at the given path, when one is given.
		/// </summary>
		private static void WriteTestFile(Stream content, string testFilePath)
		{
			if (string.IsNullOrEmpty(testFilePath))
			{
				return;
			}

			content.Seek(0, SeekOrigin.Begin);
			using (var testFile = File.Create(testFilePath))
			{
				content.CopyTo(testFile);
			}

			content.Seek(0, SeekOrigin.Begin);
		}
	}
}
