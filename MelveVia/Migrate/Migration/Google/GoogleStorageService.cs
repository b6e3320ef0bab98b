/*
 * Wraps a Google Cloud Storage client for creating buckets, downloading objects into caller
 * streams and uploading streams as objects. The constructor picks the underlying storage service
 * by migration platform, and every other method goes through the single client built there.
 * Downloads can report progress through a callback, and one overload turns those reports into
 * trace log lines.
 */
using System;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google;
using Google.Apis.Download;
using Google.Apis.Storage.v1;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Cloud.Storage.V1;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
  public class GoogleStorageService : IGoogleStorageService
  {
    private readonly StorageClient      _storageClient;
    private static readonly Logger      _logger = LogManager.GetLogger("GoogleStorageService");

    /// <summary>
    /// The service account email is required even on the Takeout platform, where the service is
    /// built from userId instead; userId may stay null on other platforms.
    /// </summary>
    public GoogleStorageService(Configuration configuration, string serviceAccountEmail, bool isExport, string userId = null)
    {
      ThrowIf.Argument.IsNull(configuration, nameof (configuration));
      ThrowIf.Argument.IsEmpty(serviceAccountEmail, nameof (serviceAccountEmail));

      var serviceFactory = new GoogleServiceFactory(configuration);
      StorageService service;
      if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleTakeout)
      {
        service = serviceFactory.TakeoutStorage(userId, isExport);
      }
      else
      {
        service = serviceFactory.Storage(serviceAccountEmail, isExport);
      }

      _storageClient = new StorageClientImpl(service);
    }

    /// <summary>
    /// Returns true when the bucket was created or already exists (HTTP 409), and false after
    /// logging any other failure, so the API call itself never throws to the caller; only empty
    /// arguments do.
    /// </summary>
    public bool CreateBucket(string projectId, string bucketName)
    {
      ThrowIf.Argument.IsEmpty(projectId, nameof (projectId));
      ThrowIf.Argument.IsEmpty(bucketName, nameof (bucketName));

      bool result = false;
      try
      {
        _storageClient.CreateBucket(projectId, bucketName);
        result = true;
      }
      catch (GoogleApiException ex) when (ex.Error.Code == 409) // Bucket already exists
      {
        return true;
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Cant create bucket '{BucketName}'", bucketName);
      }

      return result;
    }

    public void DownloadFile(string bucketName, string objectName, Stream downloadStream)
    {
      _logger.Trace("Downloading File - BucketName: {BucketName}, ObjectName: {ObjectName}", bucketName, objectName);
      _storageClient.DownloadObject(bucketName, objectName, downloadStream);
    }

    public void DownloadFile(string bucketName, string objectName, Stream downloadStream, Action<IDownloadProgress> progressAction)
    {
      _logger.Trace("Downloading File - BucketName: {BucketName}, ObjectName: {ObjectName}", bucketName, objectName);
      // Progress<T> invokes the callback through the synchronization context captured here, or on
      // the thread pool when there is none, so reports may arrive on another thread.
      var progress = new Progress<IDownloadProgress>(progressAction);
      _storageClient.DownloadObject(bucketName, objectName, downloadStream, null, progress);
    }

    /// <summary>
    /// Downloads the object and logs how far the download has come at each progress report.
    /// </summary>
    public void DownloadFileAndLogProgress(string bucketName, string objectName, Stream downloadStream)
    {
      DownloadFile(bucketName, objectName, downloadStream, progress =>
        _logger.Trace("Downloading File - ObjectName: {ObjectName}, Status: {Status}, Bytes: {BytesDownloaded}", objectName, progress.Status, progress.BytesDownloaded));
    }

    public bool UploadFile(string bucketName, string objectName, string mimeType, Stream uploadStream)
    {
      var insertRequest = _storageClient.Service.Objects.Insert(new global::Google.Apis.Storage.v1.Data.Object
      {
        Bucket = bucketName,
        Name = objectName,
        ContentType = mimeType
     
      }, bucketName, uploadStream, mimeType);
      // Uses the smallest chunk size the resumable upload accepts, so the stream is sent as a
      // series of minimum-size chunks.
      insertRequest.ChunkSize = ResumableUpload.MinimumChunkSize;

      // Resume runs the whole resumable upload; a failed status rethrows its stored exception, so
      // the method either returns true or throws and never returns false.
      var result = insertRequest.Resume();
      if (result.Status == global::Google.Apis.Upload.UploadStatus.Failed)
        throw result.Exception;
      return true;
    }
  }
}
