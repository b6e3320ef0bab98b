/*
 * Uploads named objects, generates signed URLs valid for a given time span, and deletes objects
 * asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google.LargeFileUpload
{
    public interface ILargeFileStorageService
    {
        bool UploadFile(string objectName, string contentType, Stream stream);
        Task<string> GenerateSignedUrl(string objectName, System.TimeSpan validFor);
        Task DeleteFile(string objectName);
    }
}
