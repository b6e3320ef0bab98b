/*
 * Declares raw REST access: a GET and a POST that return strings, and a stream read over a from/to
 * range written against a temp file.
 */
using System.IO;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface IOneDriveRest
{
    /// <summary>
    /// Here retryCount has no default; logResponse and modernAuthUseCachedToken both default to
    /// true.
    /// </summary>
    string GetRequest(string resourceUrl, int retryCount, bool logResponse = true, bool modernAuthUseCachedToken = true);
    
    Stream GetStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);

    string PostRequest(string resourceUrl, string payLoad, int retryCount = 0);
}
