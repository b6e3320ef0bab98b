/*
 * Declares plain REST access: a GET that returns the body as a string, a POST with a string
 * payload, and a ranged document download between from and to.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface IOneDriveRest
    {
        string GetRequest(string resourceUrl, int retryCount, bool logResponse = true, bool modernAuthUseCachedToken = true);
        Stream GetStream(InternalDocument document, long from, long to, string tempFile,
            int retryCount = 0);

        string PostRequest(string resourceUrl, string payLoad, int retryCount = 0);
    }
}
