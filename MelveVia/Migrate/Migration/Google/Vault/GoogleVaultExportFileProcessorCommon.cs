/*
 * Shared helpers for Google Vault export processing: they pick which file extensions an export
 * must contain for each corpus, download or extract export files into encrypted temporary streams,
 * parse CSV content in batches, and write cached key/value objects to the local database under the
 * import name. Files extracted from a zip keep their AES key, IV and random value on the returned
 * record. OpenCryptoStreamThatDeletesOnDispose can then reopen the same backing file later with
 * those settings. CSV parsing rewinds the stream, hands records to a callback in batches of up to
 * 10,000, and leaves the caller's stream open.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Vault.v1.Data;
using ICSharpCode.SharpZipLib.Zip;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;

    // This class contains reusable common logic aspects that are potentially shared by all GoogleVaultExportFileProcessors
    public sealed partial class GoogleVaultExportFileProcessorCommon : IGoogleVaultExportFileProcessorCommon
    {
        static readonly Logger logger = LogManager.GetLogger("GoogleVaultExportFileProcessorCommon");

        readonly Configuration configuration;
        readonly UserConfiguration userConfiguration;
        readonly IGoogleStorageService storageService;
        readonly IGoogleVaultDbAccess vaultDbAccess;

        public GoogleVaultExportFileProcessorCommon(Configuration configuration, UserConfiguration userConfiguration, IGoogleStorageService storageService, IGoogleVaultDbAccess vaultDbAccess)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(userConfiguration, "userConfiguration");
            ThrowIf.Argument.IsNull(vaultDbAccess, "vaultDbAccess");
            ThrowIf.Argument.IsNull(storageService, "storageService");

            this.configuration = configuration;
            this.userConfiguration = userConfiguration;
            this.storageService = storageService;
            this.vaultDbAccess = vaultDbAccess;
        }

        // app specific implementation with the processors and extensions
        public ProcessedExportInfo BuildExportInfo(string corpus, Export export, IGoogleVaultExportFileProcessor vaultProcessor)
        {
            ThrowIf.Argument.IsEmpty(corpus, "corpus");
            ThrowIf.Argument.IsNull(export, "export");
            ThrowIf.Argument.IsNull(vaultProcessor, "vaultProcessor");

            // The corpus string is matched exactly and case-sensitively, so "mail" falls to the
            // default list. Only the extension list differs between cases; each case passes the
            // processor's ProcessFile as the callback.
            switch (corpus)
            {
                case "MAIL":
                    return BuildExportInfo(export, GetMailFileExtensions(), vaultProcessor.ProcessFile);
                    
                case "DRIVE":
                    return BuildExportInfo(export, GetDriveFileExtensions(), vaultProcessor.ProcessFile);
                    
                default: //none supported yet: HOLD, GROUPS, MESSAGING
                    return BuildExportInfo(export, GetDefaultFileExtensions(), vaultProcessor.ProcessFile);
            }
        }

        #region Downloading & Files

        public VaultEncryptedExportFile DownloadVaultExportFile(Export export, CloudStorageFile file, bool disposeStreamOnDownloadCompletion = false)
        {
            ThrowIf.Argument.IsNull(export, "export");
            ThrowIf.Argument.IsNull(file, "file");

            // This creates the destination entry and its stream before the download starts, so a
            // failed download must release that stream itself.
            var destFile = CreateVaultExportFileEntry(export, file);

            try
            {
                storageService.DownloadFileAndLogProgress(file.BucketName, file.ObjectName, destFile.Stream);
            }
            catch
            {
                // The stream is disposed before rethrowing so a failed download leaves no open
                // handle on the destination.
                destFile.Stream.Dispose();
                throw;
            }

            LogFileDownload(export, file, destFile);

            // When requested, the stream is closed and nulled after logging. Callers must then
            // reopen the file before reading it, rather than use the returned Stream.
            if (disposeStreamOnDownloadCompletion)
            {
                destFile.Stream.Dispose();
                destFile.Stream = null;
            }

            return destFile;
        }

        // take the zip stream entry and extract the entry file by streaming the contents to a temp resettable encryped file stream
        public VaultEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry, BackingFileOperation backingFileOperation)
        {
            VaultEncryptedExportFile vaultExportFile = null;
            using (var zipStream = zipFile.GetInputStream(entry))
            {
                // Each extracted entry gets its own temp backing file and a freshly generated AES
                // key.
                var backingFilePath = configuration.StorageContext.GetTempFileName(configuration.ApplicationName);
                var aes = ResettableCryptoStream.GetAes();
                var aesStoreRandomValue = SafeRandom.Next(0, 4096);
                // The key, IV and random value are stored on the record because
                // OpenCryptoStreamThatDeletesOnDispose needs exactly these three to read the
                // backing file again.
                vaultExportFile = new VaultEncryptedExportFile
                {
                    Name = entry.Name,
                    BackingFilePath = backingFilePath,
                    StoreKeyBytes = aes.Key,
                    StoreIVBytes = aes.IV,
                    StoreRandomValue = aesStoreRandomValue,
                    Stream = new ResettableCryptoStream(backingFilePath, aes, aesStoreRandomValue, backingFileOperation)
                };

                logger.Debug("Copying zip entry {EntryName} to {TempFile}", entry.Name, backingFilePath);

                zipStream.CopyTo(vaultExportFile.Stream);
                // The stream is rewound after the copy so the caller reads the entry from its
                // first byte. Only the zip input stream is disposed here; the returned crypto
                // stream stays open and belongs to the caller.
                vaultExportFile.Stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            return vaultExportFile;
        }

        public VaultEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(VaultEncryptedExportFile encryptedExportFile)
        {
            ThrowIf.Argument.IsNull(encryptedExportFile, "encryptedExportFile");

            // A missing backing file is reported before any crypto setup so the error names the
            // path.
            if (!SafeFileUtils.Exists(encryptedExportFile.BackingFilePath))
            {
                throw new System.IO.FileNotFoundException("File not found: " + encryptedExportFile.BackingFilePath);
            }

            // The AES instance is rebuilt from the stored key and IV, because a new key would not
            // decrypt what was written earlier.
            var aes = ResettableCryptoStream.GetAes(encryptedExportFile.StoreKeyBytes, encryptedExportFile.StoreIVBytes);
            encryptedExportFile.Stream = new ResettableCryptoStream(encryptedExportFile.BackingFilePath, aes, encryptedExportFile.StoreRandomValue, BackingFileOperation.None);
            encryptedExportFile.Stream.Seek(0, System.IO.SeekOrigin.Begin);
            return encryptedExportFile;
        }

        #endregion

        #region LocalDB

        public void BulkInsertCachedObjects(List<InternalObjectCache> objectsToCache)
        {
            ThrowIf.Argument.IsNull(objectsToCache, "objectsToCache");

            // The insert runs before the clear, so if it throws, the caller's list still holds the
            // items.
            vaultDbAccess.BulkInsertObjectsInLocalDb(userConfiguration.ImportName, objectsToCache);
            logger.Trace("Cached {CachedCount} MetaData Items", objectsToCache.Count);

            // The caller's list is emptied in place, so the same list can keep collecting the next
            // batch.
            objectsToCache.Clear();
        }

        public InternalObjectCache CreateObjectCache(string key, string value)
        {
            ThrowIf.Argument.IsEmpty(key, "key");

            // The key must be non-empty. Every cache entry from this instance shares the same
            // UserId, the import name.
            return new InternalObjectCache(configuration, null)
            {
                Id = key,
                Value = value,
                UserId = userConfiguration.ImportName //100% internal data, same for all consumers of this session
            };
        }

        public string CleanLabels(string tagValue)
        {
            // Every '^' is removed, for example "a^b^" becomes "ab". Null input returns null.
            return tagValue?.Replace("^", string.Empty);
        }
        #endregion

        #region CSV
        public void CSVFileToObjects<T>(System.IO.Stream stream, ProcessedExportInfo exportInfo, Action<ProcessedExportInfo, List<T>> action, bool hasHeader = true, bool isError = false)
        {
            ThrowIf.Argument.IsNull(stream, "stream");
            ThrowIf.Argument.IsNull(exportInfo, "exportInfo");
            ThrowIf.Argument.IsNull(action, "action");

            try
            {
                logger.Trace("Parsing CSV");

                // rewind stream
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                // The final true keeps the caller's stream open after the reader is disposed.
                // UTF-8 is the fallback when no byte-order mark is detected.
                using (var sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
                {
                    // MissingFieldFound = null stops CsvHelper from throwing when a row has fewer
                    // fields than the mapped type.
                    var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",",
                        MissingFieldFound = null,
                        HasHeaderRecord = hasHeader
                    };

                    if (isError)
                    {
                        // Header validation is turned off for error files, so headers that do not
                        // match the map do not fail parsing.
                        csvConfiguration.HeaderValidated = null;
                    }

                    var csvParser = new CsvReader(sr, csvConfiguration, leaveOpen: true);

                    // this is the only way to have more context over the parsed file, they dont like context based format exceptions
                    if (isError)
                    {
                        csvParser.Context.RegisterClassMap<DriveErrorMap>();
                    }

                    // GetRecords is lazy, so rows are actually read inside ProcessCSVFileObjects
                    // while the readers are still open. Any parse error surfaces there, is logged
                    // below and then rethrown.
                    ProcessCSVFileObjects(csvParser.GetRecords<T>(), exportInfo, action);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed parsing CSV. {ErrorMessage}", ex.Message);
                throw;
            }
        }
        #endregion

        #region Export File Handling

        public bool IsDesiredFileExtension(string extension)
        {
            // Matching is exact and case-sensitive, so ".ZIP" returns false. ".md5" is listed only
            // to make its rejection explicit.
            switch (extension)
            {
                case ".zip":
                case ".xml":
                case ".csv":
                    return true;
                case ".md5":
                default:
                    return false;
            }
        }

        void ProcessCSVFileObjects<T>(IEnumerable<T> csvRecords, ProcessedExportInfo exportInfo, Action<ProcessedExportInfo, List<T>> action)
        {
            ThrowIf.Argument.IsNull(csvRecords, "csvRecords");
            ThrowIf.Argument.IsNull(exportInfo, "exportInfo");
            ThrowIf.Argument.IsNull(action, "action");

            // One list is reused across batches and cleared after each callback, so the action
            // must copy anything it keeps. For example, 25,000 records give calls with 10,000,
            // 10,000 and then 5,000 items; no records give no call.
            var tempList = new List<T>();
            foreach (var it in csvRecords)
            {
                tempList.Add(it);
                if (tempList.Count >= 10000)
                {
                    action(exportInfo, tempList);
                    tempList.Clear();
                }
            }

            if (tempList.Count > 0)
            {
                action(exportInfo, tempList);
            }
        }

        List<string> GetDefaultFileExtensions()
        {
            return new List<string> { ".zip", ".xml", ".csv" };
        }
        List<string> GetMailFileExtensions()
        {
            return new List<string> { ".zip", ".xml", ".csv" };
        }
        List<string> GetDriveFileExtensions()
        {
            return new List<string> { ".zip", ".xml" };
        }

        bool IsDesiredExportFile(List<CloudStorageFile> files, List<string> desiredFileExtensions)
        {
            // True only when every required extension ends at least one object name, ignoring
            // case. For example, files "a.zip" and "b.XML" pass the drive list {".zip", ".xml"}
            // but fail the mail list, which also needs ".csv". An empty extension list always
            // returns true.
            return desiredFileExtensions.All(
                requiredExt => files.Exists(
                    f => f.ObjectName.EndsWith(requiredExt, StringComparison.OrdinalIgnoreCase)));
        }

        #endregion
        
        #region Private

        void ThrowError(string errorMessage)
        {
            // The message is logged as a warning before the throw, so it is recorded even if a
            // caller catches the exception.
            logger.Warn(errorMessage);
            throw new GoogleExporterException(errorMessage);
        }
        #endregion
    }
}
