/*
 * Declares the Vault export file contract: processing a Cloud Storage file of an export,
 * extracting mail content from a zip entry, and passing that content to a mail archive exporter.
 */
using ICSharpCode.SharpZipLib.Zip;
using Google.Apis.Vault.v1.Data;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public interface IGoogleVaultExportFileProcessor
{
    /// <summary>
    /// The isChat flag marks the content as chat rather than mail.
    /// </summary>
    void ProcessMailContentZipStream(IUserStatistics userStatistics, IMailArchiveExporter mailArchiveExporter,
        ProcessedExportInfo exportInfo, VaultEncryptedExportFile encryptedExportFile,
        bool isChat);

    void ProcessFile(Export export, ProcessedExportInfo processedExportInfo, CloudStorageFile file);

    VaultEncryptedExportFile ExtractMailContentZipStream(ZipFile zipFile, ZipEntry entry,
        BackingFileOperation backingFileOperation);
}
