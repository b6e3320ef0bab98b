using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Domain.LargeFileUpload;

/// <summary>
/// Uploads a large file of this machine to a batch's Google Cloud Storage bucket and hands out a
/// signed link to it.
/// </summary>
public interface ILargeFileUploadManager
{
    /// <summary>
    /// Starts the upload and returns its id (InProgress); its end is published to the web API.
    /// </summary>
    UploadLargeFileStatus Upload(UploadLargeFileRequest request);
}
