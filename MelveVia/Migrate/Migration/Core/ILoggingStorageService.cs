/*
 * Uploads a stream under a file name and content type, and adds or removes a policy.
 */
using System.IO;

namespace MelveVia.Migrate.Migration.Core;

public interface ILoggingStorageService
{
    bool UploadFile(string fileName, string contentType, Stream stream);
    string AddPolicy();
    void RemoveSupportPolicy();
}
