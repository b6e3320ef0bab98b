using System.Net.Http;
using System.Net.Http.Headers;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    public partial class GraphItemVersionStreamService
    {
        /// <summary>
        /// Tries of one range before the download fails.
        /// </summary>
        private const int MaxChunkRetry = 3;

        /// <summary>
        /// Fetches the bytes start..end (inclusive) of the version from its download link and
        /// appends them to the stream. A failed range is tried again, up to MaxChunkRetry times.
        /// Returns the link the next range is fetched from.
        /// </summary>
        private async Task<string> GetChunk(InternalDocument document, string downloadUrl, long start, long end,
            HashedResettableCryptoStreamWrapper hashedCryptoStream, int retryCount)
        {
            StreamServiceHelper.LogStreamFlow(_logger, document.Id, $"GetChunk {start}-{end}");
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
                request.Headers.Range = new RangeHeaderValue(start, end);
                using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                await using var content = await response.Content.ReadAsStreamAsync();
                await content.CopyToAsync(hashedCryptoStream.Stream);
                return downloadUrl;
            }
            catch (Exception ex) when (retryCount < MaxChunkRetry)
            {
                _logger.Warn(ex, "Range {0}-{1} of document {2} failed, try {3}", start, end, document.Id, retryCount + 1);
                return await GetChunk(document, downloadUrl, start, end, hashedCryptoStream, retryCount + 1);
            }
            catch (Exception ex)
            {
                throw new GraphItemStreamServiceException(
                    $"SharePoint Document Library {document.Title} version {document.Version?.Version} range {start}-{end} failed", ex);
            }
        }
    }
}
