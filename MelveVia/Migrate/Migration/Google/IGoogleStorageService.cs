/*
 * Creates buckets and moves objects between a bucket and caller-owned streams; bucket creation and
 * upload return a bool, and downloads write into the given stream.
 */
using System.IO;

namespace MelveVia.Migrate.Migration.Google;


public interface IGoogleStorageService
{
    bool CreateBucket(string projectId, string bucketName);
    void DownloadFile(string bucketName, string objectName, Stream stream);
    void DownloadFileAndLogProgress(string bucketName, string objectName, Stream stream);
    bool UploadFile(string bucketName, string bucketFileName, string contentType, Stream stream);
}
