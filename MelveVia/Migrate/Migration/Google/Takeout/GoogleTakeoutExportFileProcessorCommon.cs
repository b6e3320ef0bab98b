/*
 * Moves Takeout export data into temporary files encrypted through ResettableCryptoStream: it
 * downloads a bucket object and checks its MD5 against the manifest, copies a local file or a zip
 * entry into a new encrypted temp file, and reopens an existing encrypted file. Each
 * TakeoutEncryptedExportFile it returns records the backing path, AES key, IV and random value
 * next to its stream. Those stored values are what let OpenCryptoStreamThatDeletesOnDispose build
 * a new stream over the same file after the first one is disposed. Configuration supplies the
 * export bucket name and where temp files are created.
 */
namespace MelveVia.Migrate.Migration.Google.Takeout
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;
    using ICSharpCode.SharpZipLib.Zip;

    using NLog;

    using System;
    using System.IO;
    using System.Security.Cryptography;

    public class GoogleTakeoutExportFileProcessorCommon
        : IGoogleTakeoutExportFileProcessorCommon
    {
        /// <summary>
        /// One static logger is shared by every instance, so all log lines from this class carry
        /// this name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("GoogleTakeoutExportFileProcessorCommon");

        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        private readonly IGoogleStorageService storageService;

        public GoogleTakeoutExportFileProcessorCommon(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IGoogleStorageService storageService)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            this.storageService = storageService;
        }

        /// <summary>
        /// The download is written straight into the new export file's stream, and the MD5 check
        /// then reads the hash that this stream gathered while writing. When
        /// disposeStreamOnDownloadCompletion is true, the returned file has a null Stream, and
        /// callers must reopen it from the stored key data.
        /// </summary>
        public TakeoutEncryptedExportFile DownloadTakeoutExportFile(
            GoogleTakeoutUserBucketFilesManifestItem bucketItem,
            bool disposeStreamOnDownloadCompletion = false)
        {
            ThrowIf.Argument.IsNull(bucketItem, nameof(bucketItem));

            TakeoutEncryptedExportFile exportFile = InitNewTakeoutExportFile(bucketItem);

            try
            {
                // Download file
                storageService.DownloadFileAndLogProgress(_configuration.GoogleCloudStorageBucketNameExport, bucketItem.FileName, exportFile.Stream);

                // check the integrity of the file 

                VerifyGoogleTakeoutExportFileIntegrityOrThrow(bucketItem, exportFile);
            }
            catch
            {
                // When the flag is true, the finally block already disposes the stream, so
                // disposing here only in the false case keeps it from being disposed twice before
                // the exception is rethrown.
                if (!disposeStreamOnDownloadCompletion)
                {
                    exportFile.Stream.Dispose();
                }

                throw;
            }
            finally
            {
                if (disposeStreamOnDownloadCompletion)
                {
                    exportFile.Stream.Dispose();
                    // Nulling the stream stops callers from reading a disposed stream; the
                    // returned object still holds the path, key, IV and random value needed to
                    // reopen the file.
                    exportFile.Stream = null;
                }
            }

            return exportFile;
        }

        public TakeoutEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(TakeoutEncryptedExportFile encryptedExportFile)
        {
            ThrowIf.Argument.IsNull(encryptedExportFile, nameof(encryptedExportFile));

            // The backing file must already exist, for example one left on disk by a download
            // whose stream was disposed on completion.
            if (SafeFileUtils.Exists(encryptedExportFile.BackingFilePath) == false)
            {
                throw new FileNotFoundException("File not found: " + encryptedExportFile.BackingFilePath);
            }

            // The key and IV are the ones recorded when the file was first written, so this new
            // stream uses the same AES settings as the stream that wrote it.
            Aes aes = ResettableCryptoStream.GetAes(encryptedExportFile.StoreKeyBytes, encryptedExportFile.StoreIVBytes);

            encryptedExportFile.Stream = new ResettableCryptoStream(
                encryptedExportFile.BackingFilePath,
                aes,
                encryptedExportFile.StoreRandomValue,
                BackingFileOperation.DeleteOnClose);

            // Rewinding puts the first read at the start of the file's data.
            encryptedExportFile.Stream.Seek(0, SeekOrigin.Begin);

            return encryptedExportFile;
        }

        private TakeoutEncryptedExportFile InitNewTakeoutExportFile(GoogleTakeoutUserBucketFilesManifestItem bucketItem)
        {
            logger.Trace("Processing - File: {ObjectName}, Path: {ExportFilePath}", bucketItem.FileName, bucketItem.LocalFileName);

            // Create a stream we can decrypt the underlying file
            Aes aes = ResettableCryptoStream.GetAes();
            // The random value is stored with the key and IV because the stream is built from all
            // three, and reopening the file needs the same value.
            int storeRandomValue = SafeRandom.Next(0, 4096);

            TakeoutEncryptedExportFile exportFile = new TakeoutEncryptedExportFile()
            {
                BackingFilePath = bucketItem.LocalFileName,
                StoreKeyBytes = aes.Key,
                StoreIVBytes = aes.IV,
                StoreRandomValue = storeRandomValue,
                Stream = new ResettableCryptoStream(bucketItem.LocalFileName, aes, storeRandomValue, sourceType: FileHashType.md5, destinationType: FileHashType.All, backingFileOperation: BackingFileOperation.Open),
                Name = bucketItem.LocalFileName
            };

            // The stream is set to the size given in the manifest only when that size is known and
            // the stream can seek and write; otherwise its length is left alone.
            if (bucketItem.Size.HasValue && exportFile.Stream.CanSeek && exportFile.Stream.CanWrite)
            {
                exportFile.Stream.SetLength(bucketItem.Size.Value);
            }

            return exportFile;
        }

        public TakeoutEncryptedExportFile GetEncryptedExtractedFileStream(string localFilename)
        {
            ThrowIf.Argument.IsNull(localFilename, nameof(localFilename));

            TakeoutEncryptedExportFile exportFile = null;

            try
            {
                // FileMode.Open throws if the file is missing, and since FileNotFoundException is
                // an IOException, the catch below wraps it.
                using (FileStream stream = File.Open(localFilename, FileMode.Open))
                {
                    string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                    Aes aes = ResettableCryptoStream.GetAes();
                    int storeRandomValue = SafeRandom.Next(0, 4096);

                    exportFile = new TakeoutEncryptedExportFile()
                    {
                        Name = localFilename,
                        BackingFilePath = tempFile,
                        StoreKeyBytes = aes.Key,
                        StoreIVBytes = aes.IV,
                        StoreRandomValue = storeRandomValue,
                        Stream = new ResettableCryptoStream(tempFile, aes, storeRandomValue, BackingFileOperation.Delete)
                    };

                    logger.Debug("Copying local file {EntryName} to {TempFile}", localFilename, tempFile);

                    stream.CopyTo(exportFile.Stream);
                    // Reset brings the stream back to the start so the caller reads the copied
                    // data from the beginning.
                    exportFile.Stream.Reset();
                }

                // The original unencrypted file is removed only after the copy has finished, so a
                // failed copy leaves it in place.
                SafeFileUtils.RemoveFileSafe(localFilename);
            }
            catch (IOException ioe)
            {
                // exportFile is still null if the failure happened before it was built, for
                // example while opening the file or creating the temp file name.
                if (exportFile?.Stream != null)
                {
                    exportFile.Stream.Dispose();
                }

                throw new GoogleExporterException($"Issue handling local file {localFilename}", ioe);
            }

            return exportFile;
        }

        /// <summary>
        /// The caller chooses what happens to the temp file when the stream is closed, through
        /// backingFileOperation.
        /// </summary>
        public TakeoutEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry, BackingFileOperation backingFileOperation)
        {
            ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
            ThrowIf.Argument.IsNull(entry, nameof(entry));

            TakeoutEncryptedExportFile exportFile = null;

            using (Stream zipEntryStream = zipFile.GetInputStream(entry))
            {
                string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                Aes aes = ResettableCryptoStream.GetAes();
                int storeRandomValue = SafeRandom.Next(0, 4096);

                exportFile = new TakeoutEncryptedExportFile()
                {
                    Name = entry.Name,
                    BackingFilePath = tempFile,
                    StoreKeyBytes = aes.Key,
                    StoreIVBytes = aes.IV,
                    StoreRandomValue = storeRandomValue,
                    Stream = new ResettableCryptoStream(tempFile, aes, storeRandomValue, backingFileOperation: backingFileOperation)
                };

                logger.Debug("Copying zip entry {EntryName} to {TempFile}", entry.Name, tempFile);

                // right back to our encrypted temp file
                zipEntryStream.CopyTo(exportFile.Stream);
                // Rewinding lets the caller read the copied entry from the start.
                exportFile.Stream.Seek(0, SeekOrigin.Begin);
            }

            return exportFile;
        }

        private void VerifyGoogleTakeoutExportFileIntegrityOrThrow(GoogleTakeoutUserBucketFilesManifestItem bucketItem, TakeoutEncryptedExportFile exportFile)
        {
            // When the manifest has no hash, no check is made and the download is accepted as it
            // is.
            if (string.IsNullOrEmpty(bucketItem.ContentHash))
            {
                logger.Trace("MD5 Check - File: {FileObjectName}, there is no MD5 hash available", bucketItem.FileName);
            }
            else
            {
                logger.Trace("MD5 Check - File: {FileObjectName}, MD5: {FileMd5Hash}", bucketItem.FileName, bucketItem.ContentHash);

                // The hash is compared as Base64, and the match ignores case.
                var hash = exportFile.Stream.GetSourceHash(HashConversion.Base64String);

                // A computed hash that is empty counts as a failure, the same as a mismatch.
                if (string.IsNullOrEmpty(bucketItem.ContentHash) || string.IsNullOrEmpty(hash) || bucketItem.ContentHash.Equals(hash, StringComparison.OrdinalIgnoreCase) == false)
                {
                    ThrowGoogleTakeoutCrypeException($"MD5 Check Failed: {bucketItem.FileName} - (Source: {bucketItem.ContentHash} != Downloaded: {hash})");
                }
            }
        }

        /// <summary>
        /// The message is logged as an error before the exception is thrown, so a failed check is
        /// recorded even if a caller catches it.
        /// </summary>
        private void ThrowGoogleTakeoutCrypeException(string message)
        {
            logger.Error(message);
            throw new GoogleExporterException(message);
        }
    }
}
