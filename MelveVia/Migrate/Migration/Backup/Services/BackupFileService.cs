/*
 * Opens the content stream of one backed-up document from cloud storage. When a hash was recorded
 * earlier, it checks the download against that hash, then writes the new hash and size back onto
 * the document. Small files in normal mode are buffered in memory, while the rest go through the
 * temp file on disk.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;
using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public class BackupFileService : IBackupFileService
    {
		protected readonly Configuration _configuration;
		protected readonly ICloudStorageService _storageService;
		public BackupFileService(Configuration configuration, ICloudStorageService storageService)
		{
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
		}
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns an empty MemoryStream for a zero-size document. For folders and shortcuts it
		/// downloads nothing and returns null.
		/// </summary>
		public Stream GetFileStream(InternalDocument document, string tempFile)
		{
			if (document.FileSize == 0)
			{
				return new MemoryStream();
			}

			StreamType type = StreamType.Disk;
			// Memory is used only for sizes strictly between 0 and 10 MiB outside deprovisioning
			// mode. For example, 5 MiB gives Memory, while exactly 10 MiB or a negative size gives
			// Disk.
			if (!_configuration.IsDeprovisioningMode && document.FileSize > 0 && document.FileSize < 10 * 1024 * 1024)
			{
				type = StreamType.Memory;
			}

			IHashedStream? hashedSourceStream = null;

			try
			{
				Logger.Debug("GetFileStream() for item ({0}).", document.Id);
				if (!document.IsFolder && !document.IsShortcut)
				{
					Logger.Debug("GetFileStream(), downloading file ({0}), object reference {1}", document.Id, document.CloudStorageObjectReference);
					hashedSourceStream = _storageService.DownloadObject(document.CloudStorageObjectReference, type, tempFile);

					// An empty stored hash skips verification; a mismatch throws
					// InvalidSignatureException before the document is changed.
					if (!string.IsNullOrEmpty(document.DestinationContentHash))
					{
						if (!hashedSourceStream.SourceHash.Equals(document.DestinationContentHash))
						{
							throw new InvalidSignatureException("Downloaded stream is corrupted, signature verification failed!");
						}

						Logger.Trace("Uploaded stream signature verified properly, stored hash: {0}.", document.DestinationContentHash);

					}

					// Overwrites the stored hash and size with values from this download, so the
					// next call on this document checks against them.
					document.DestinationContentHash = hashedSourceStream.DestinationHash;
					document.FileSize = hashedSourceStream.Stream.Length;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				throw;
			}

			return hashedSourceStream?.Stream!;
		}
	}
}
