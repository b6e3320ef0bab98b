using System;
using IO = System.IO;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// The upload half of the logging storage service: a log file goes to the bucket with retries.
    /// </summary>
    public partial class GoogleLoggerStorageService
    {
        private bool UploadFile(string bucketName, string fileName, string contentType, IO.Stream stream)
        {
            try
            {
                _retryExecuter.Execute(() =>
                {
                    // Each attempt sends the whole file again.
                    if (stream.CanSeek)
                    {
                        stream.Position = 0;
                    }

                    _storageClient.UploadObject(bucketName, fileName, contentType, stream);
                }, nameof(UploadFile));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Upload of '{FileName}' to bucket '{BucketName}' failed.", fileName, bucketName);
                return false;
            }
        }
    }
}
