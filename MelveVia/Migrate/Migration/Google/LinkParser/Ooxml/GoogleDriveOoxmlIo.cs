/*
 * Reads and writes whole OOXML file contents in Google Drive through the Drive v2 API. Download
 * streams a file's bytes into the caller's stream and throws unless Drive reports the transfer
 * complete. Upload replaces a file's content from a seekable stream, hashes the bytes while Drive
 * reads them, and then compares that MD5 with the md5Checksum Drive reports, asking Drive for file
 * metadata when the upload response lacks it. The constructor's team-drive flag goes on every
 * request.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.MaaS;
using Google.Apis.Download;
using Google.Apis.Drive.v2;
using Google.Apis.Upload;
using NLog;
using static MelveVia.Migrate.Migration.Google.GoogleExtensions;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// <see cref="IOoxmlDriveIo"/> backed by the Google Drive v2 API. Downloads the file bytes and
/// uploads rewritten content to the same file id, then verifies the MD5 checksum that Drive reports
/// for the uploaded content. <c>supportsTeamDrives</c> is passed to Drive as <c>supportsAllDrives</c>.
/// </summary>
public sealed class GoogleDriveOoxmlIo : IOoxmlDriveIo
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(GoogleDriveOoxmlIo));
    private readonly GoogleServiceFactory serviceFactory;
    private readonly bool supportsTeamDrives;
    private readonly Core.Configuration configuration;

    public GoogleDriveOoxmlIo(GoogleServiceFactory serviceFactory, bool supportsTeamDrives, Core.Configuration configuration)
    {
        ThrowIf.Argument.IsNull(serviceFactory);
        ThrowIf.Argument.IsNull(configuration);

        this.serviceFactory = serviceFactory;
        this.supportsTeamDrives = supportsTeamDrives;
        this.configuration = configuration;
    }

    public void Download(string fileId, string serviceEmail, Stream destination)
    {
        ThrowIf.Argument.IsNull(destination);

        var service = serviceFactory.Drive(serviceEmail, false, AdminPermissionType.ReadWrite);
        var get = service.Files.Get(fileId);
        get.SupportsAllDrives = supportsTeamDrives;
        var progress = get.DownloadWithStatus(destination);
        // Any status other than Completed throws, so a partial transfer surfaces as an exception
        // rather than a normal return; the message includes the library's exception text when
        // there is one.
        if (progress.Status != DownloadStatus.Completed)
        {
            throw new InvalidOperationException($"Drive download did not complete (status={progress.Status}): {progress.Exception?.Message}");
        }
    }

    public void Upload(string fileId, string serviceEmail, Stream source, string mimeType)
    {
        ThrowIf.Argument.IsNull(source);
        // The stream must be seekable because the fallback path rewinds it to the recorded start
        // and reads it again to hash it.
        if (!source.CanSeek)
        {
            throw new ArgumentException("Upload requires a seekable stream so the content hash can be verified.", nameof(source));
        }

        var service = serviceFactory.Drive(serviceEmail, false, AdminPermissionType.ReadWrite);
        // Recorded before wrapping, so a fallback hash covers exactly the bytes offered to Drive,
        // from here to the end.
        var uploadStartPosition = source.Position;
        using var hashingSource = new ReadHashingStream(source);
        // An empty File object is sent as metadata, so this update sets no metadata fields; only
        // the content stream and mimeType are supplied.
        var update = service.Files.Update(new global::Google.Apis.Drive.v2.Data.File(), fileId, hashingSource, mimeType);
        update.SupportsAllDrives = supportsTeamDrives;
        var progress = update.Upload();
        if (progress.Status != UploadStatus.Completed)
        {
            throw new InvalidOperationException($"Drive upload did not complete (status={progress.Status}): {progress.Exception?.Message}");
        }

        // When the wrapper yields no hash, source is rewound and hashed in full; ComputeMd5Hex
        // restores the position afterwards.
        var expectedHash = hashingSource.GetHashOrNull();
        if (expectedHash is null)
        {
            logger.Debug("Upload stream was not read sequentially for {FileId}; hashing explicitly", fileId);
            source.Position = uploadStartPosition;
            expectedHash = ComputeMd5Hex(source);
        }

        VerifyUploadedHash(service, update.ResponseBody, fileId, expectedHash);
    }

    /// <summary>
    /// Returns the MD5 from the current position to the end as 32 lowercase hex characters, two for
    /// each of the 16 bytes, and restores the position even if hashing throws.
    /// </summary>
    private static string ComputeMd5Hex(Stream s)
    {
        var startPosition = s.Position;
        try
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            var hash = md5.ComputeHash(s);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
        finally
        {
            s.Position = startPosition;
        }
    }

    private void VerifyUploadedHash(
        DriveService service,
        global::Google.Apis.Drive.v2.Data.File? responseBody,
        string fileId,
        string expectedHash)
    {
        // Each poll calls Backoff with the attempt index 0 to 4 and then requests only
        // md5Checksum, so at most five requests are made. A failed request is logged and still
        // uses up its attempt, because the counter was already incremented.
        var actualHash = responseBody?.Md5Checksum;
        var metadataPolls = 0;
        while (string.IsNullOrEmpty(actualHash) && metadataPolls < 5)
        {
            try
            {
                RetryHelper.Backoff(metadataPolls++, 500, 20000);
                var get = service.Files.Get(fileId);
                get.SupportsAllDrives = supportsTeamDrives;
                get.Fields = "md5Checksum";
                actualHash = get.ExecuteWithRetry(configuration).Md5Checksum;
            }
            catch (Exception ex)
            {
                logger.Warn("Unable to obtain uploaded file hash for {FileId}: {Message}", fileId, ex.Message);
            }
        }

        // If Drive never reports a checksum, the upload is accepted with a warning rather than
        // failed.
        if (string.IsNullOrEmpty(actualHash))
        {
            logger.Warn("No md5Checksum available for {FileId} after upload; skipping integrity check", fileId);
            return;
        }

        if (IsUploadedHashAcceptable(actualHash, expectedHash))
        {
            logger.Debug("Verified uploaded content hash for {FileId}", fileId);
            return;
        }

        throw new InvalidOperationException($"Drive upload hash mismatch for {fileId}: expected {expectedHash}, Drive reports {actualHash}");
    }

    /// <summary>
    /// Returns true when either hash is null or empty, so a missing value never counts as a
    /// mismatch; otherwise the comparison ignores case, so "AB12" matches "ab12".
    /// </summary>
    public static bool IsUploadedHashAcceptable(string? actualHash, string? expectedHash)
    {
        if (string.IsNullOrEmpty(actualHash) || string.IsNullOrEmpty(expectedHash))
        {
            return true;
        }

        return string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase);
    }
}
