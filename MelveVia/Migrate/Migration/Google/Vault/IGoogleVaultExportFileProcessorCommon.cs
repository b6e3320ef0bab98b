/*
 * Declares helpers shared by Vault export file processors: building ProcessedExportInfo for a
 * corpus, downloading and wrapping encrypted export files, parsing CSV streams into typed lists,
 * and caching key-value objects in bulk.
 */
using ICSharpCode.SharpZipLib.Zip;
using Google.Apis.Vault.v1.Data;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public interface IGoogleVaultExportFileProcessorCommon
{
    ProcessedExportInfo BuildExportInfo(string corpus, Export export,
        IGoogleVaultExportFileProcessor vaultProcessor);

    void BulkInsertCachedObjects(List<InternalObjectCache> objectsToCache);
    string CleanLabels(string tagValue);
    /// <summary>
    /// Builds one cache entry from a key and a value, the unit that BulkInsertCachedObjects takes
    /// in lists.
    /// </summary>
    InternalObjectCache CreateObjectCache(string key, string value);

    /// <summary>
    /// The action receives the export info and a List&lt;T&gt;; hasHeader defaults to true and
    /// isError to false.
    /// </summary>
    void CSVFileToObjects<T>(Stream stream, ProcessedExportInfo exportInfo, Action<ProcessedExportInfo, List<T>> action,
        bool hasHeader = true, bool isError = false);

    VaultEncryptedExportFile DownloadVaultExportFile(Export export, CloudStorageFile file,
        bool disposeStreamOnDownloadCompletion = false);

    VaultEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(
        VaultEncryptedExportFile encryptedExportFile);

    bool IsDesiredFileExtension(string extension);
    VaultEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry,
        BackingFileOperation backingFileOperation);
}
