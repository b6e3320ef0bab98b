namespace MelveVia.Migrate.Migration.Google.Vault
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using MelveVia.Migrate.Common;
    using global::Google.Apis.Vault.v1.Data;
    using Export = global::Google.Apis.Vault.v1.Data.Export;

    /// <summary>
    /// The file half of the common processor: which files an export holds, and the encrypted local
    /// file each one is downloaded into.
    /// </summary>
    public sealed partial class GoogleVaultExportFileProcessorCommon
    {
        /// <summary>
        /// Hands every file of a finished export to processFile, once the export holds a file of
        /// each wanted extension.
        /// </summary>
        private ProcessedExportInfo BuildExportInfo(Export export, List<string> desiredFileExtensions,
            Action<Export, ProcessedExportInfo, CloudStorageFile> processFile)
        {
            var files = export.CloudStorageSink?.Files?.ToList() ?? new List<CloudStorageFile>();
            if (!IsDesiredExportFile(files, desiredFileExtensions))
            {
                ThrowError($"Matter: {export.MatterId}, Export: {export.Id} does not hold the files expected ({string.Join(", ", desiredFileExtensions)})");
            }

            var exportInfo = new ProcessedExportInfo { Name = export.Name };
            foreach (var file in files)
            {
                processFile(export, exportInfo, file);
            }

            return exportInfo;
        }

        /// <summary>
        /// A new encrypted temp file for a download, hashing what is written (MD5) so the download can
        /// be checked against the bucket's hash.
        /// </summary>
        private VaultEncryptedExportFile CreateVaultExportFileEntry(Export export, CloudStorageFile file)
        {
            var backingFilePath = configuration.StorageContext.GetTempFileName(configuration.ApplicationName);
            Aes aes = ResettableCryptoStream.GetAes();
            int storeRandomValue = SafeRandom.Next(0, 4096);

            var exportFile = new VaultEncryptedExportFile
            {
                Name = file.ObjectName,
                BackingFilePath = backingFilePath,
                StoreKeyBytes = aes.Key,
                StoreIVBytes = aes.IV,
                StoreRandomValue = storeRandomValue,
                Stream = new ResettableCryptoStream(backingFilePath, aes, storeRandomValue, FileHashType.Md5, FileHashType.None, BackingFileOperation.Persist)
            };

            if (file.Size.HasValue && exportFile.Stream.CanSeek && exportFile.Stream.CanWrite)
            {
                exportFile.Stream.SetLength(file.Size.Value);
            }

            return exportFile;
        }

        private void LogFileDownload(Export export, CloudStorageFile file, VaultEncryptedExportFile exportFile)
        {
            string hash = exportFile.Stream.GetSourceHash(HashConversion.Base64);
            logger.Debug("Matter: {MatterId}, Export: {Id}. Downloaded {ObjectName} ({Size} bytes) to {BackingFilePath}",
                export.MatterId, export.Id, file.ObjectName, file.Size, exportFile.BackingFilePath);
            if (!string.IsNullOrEmpty(file.Md5Hash) && !file.Md5Hash.Equals(hash, StringComparison.OrdinalIgnoreCase))
            {
                logger.Warn("MD5 mismatch for {ObjectName}: {SourceHash} != {DownloadedHash}", file.ObjectName, file.Md5Hash, hash);
            }
        }
    }
}
