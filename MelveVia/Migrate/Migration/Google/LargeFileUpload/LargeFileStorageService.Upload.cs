/*
 * Uploads one stream as a storage object with the storage client's resumable uploader, running
 * each attempt through the retry executer and turning the outcome into a boolean rather than an
 * exception.
 */
using System;
using System.IO;
using Google.Apis.Upload;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace MelveVia.Migrate.Migration.Google.LargeFileUpload;

/// <summary>
/// The upload half of the large file storage: a resumable upload in chunks, retried as a whole.
/// </summary>
public partial class LargeFileStorageService
{
    private bool UploadLargeFile(string bucketName, string objectName, string contentType, Stream stream)
    {
        try
        {
            _retryExecuter.Execute(() =>
            {
                // Each attempt starts from the first byte; a stream that cannot seek is sent from
                // wherever it stands.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                var uploader = _storageClient.CreateObjectUploader(
                    new Object { Bucket = bucketName, Name = objectName, ContentType = contentType }, stream);
                IUploadProgress progress = uploader.Upload();
                // Upload reports failure in its status instead of throwing, so the exception is
                // rethrown for the executer to see.
                if (progress.Status == UploadStatus.Failed)
                {
                    throw progress.Exception;
                }

                _logger.Trace("Uploaded {ObjectName}: {BytesSent} bytes", objectName, progress.BytesSent);
            }, nameof(UploadLargeFile));
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to upload large file {ObjectName}", objectName);
            return false;
        }
    }
}
