/*
 * Declares operations that produce TakeoutEncryptedExportFile results from a bucket manifest item,
 * a zip entry or a local file name, and that wrap an existing encrypted export file.
 */
using ICSharpCode.SharpZipLib.Zip;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.Takeout;

public interface IGoogleTakeoutExportFileProcessorCommon
{
    /// <summary>
    /// The dispose flag defaults to false, so a caller gets that behaviour only by passing true.
    /// </summary>
    TakeoutEncryptedExportFile DownloadTakeoutExportFile(
        GoogleTakeoutUserBucketFilesManifestItem bucketItem, bool disposeStreamOnDownloadCompletion = false);

    TakeoutEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry,
        BackingFileOperation backingFileOperation);

    TakeoutEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(
        TakeoutEncryptedExportFile encryptedExportFile);

    TakeoutEncryptedExportFile GetEncryptedExtractedFileStream(string localFileName);
}
