using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Google.Apis.Gmail.v1;
using Google.GData.Client;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using Message = Google.Apis.Gmail.v1.Data.Message;

namespace MelveVia.Migrate.Migration.Google;

// The request half of the mail service: the multipart upload of one message to the Gmail import
// or insert endpoint, through the user's Gmail service, and the handling of a failed request that
// the group upload shares.
public partial class GoogleMailService
{
    private const int MaxBackoffMilliseconds = 64_000;

    /// <summary>
    /// Posts the message as multipart/related: the JSON metadata (labels) first, then the RFC 822
    /// bytes, through the user's Gmail service that the caller hands in, whose client signs the
    /// request as that user. A failed request is retried up to GMailRetryCount times unless
    /// HandleResponse marks it fatal.
    /// </summary>
    private BatchResult SendGmailRequest(GMailMessage message, string url, Stream dataStream, Message messageObject,
        int retryCount, GmailService gmailService, FailedItemRetry failedItemRetry, string apiName)
    {
        var id = message.Guid;
        BatchResult result;
        try
        {
            var boundary = "MelveVia_" + Guid.NewGuid().ToString("N");
            if (dataStream.CanSeek)
            {
                dataStream.Position = 0;
            }

            using var body = new MemoryStream();
            body.Write(WritePostHead(messageObject, boundary));
            dataStream.CopyTo(body);
            body.Write(Encoding.ASCII.GetBytes($"\r\n--{boundary}--\r\n"));
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body.ToArray()) };
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse($"multipart/related; boundary={boundary}");
            request.Headers.TryAddWithoutValidation("User-Agent", VersionHelper.GetUserAgent());
            GoogleExtensions.ApiStats.IncrementApiLogCount("API/Import" + apiName);

            using var response = gmailService.HttpClient.SendAsync(request).GetAwaiter().GetResult();
            if (response.IsSuccessStatusCode)
            {
                return new BatchResult(id, (int)response.StatusCode, "Created", failedItem: failedItemRetry);
            }

            result = HandleResponse(id, retryCount, (int)response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                _mailOAuthParameters, _userId, _isExport);
        }
        catch (Exception ex)
        {
            _logger.Debug("Unable to send message: {Id}, Message: {ExMessage}", id, ex.Message);
            result = new BatchResult(id, (int)HttpStatusCode.InternalServerError, ex.Message);
        }

        if (retryCount <= _configuration.GMailRetryCount && result is not { Fatal: true })
        {
            return SendGmailRequest(message, url, dataStream, messageObject, retryCount + 1, gmailService, failedItemRetry, apiName);
        }

        result ??= new BatchResult(id, (int)HttpStatusCode.InternalServerError, "The request failed without a response");
        result.FailedItem ??= failedItemRetry;
        return result;
    }

    /// <summary>
    /// Reads the failed response and decides what a retry should do. A 401 renews the access token
    /// and gives null (retry). Rate limits (403 with a rate reason, 429) and server errors (5xx)
    /// wait with a doubling delay and give a non-fatal result. Other 4xx answers cannot succeed on
    /// a retry and give a fatal result with the response body as reason. Without a response (a
    /// timeout or a dropped connection) null is returned, so the caller retries.
    /// </summary>
    private BatchResult HandleWebException(string id, int retryCount, WebException exception,
        OAuth2Parameters parameters, string userId, bool isExport)
    {
        if (exception.Response is not HttpWebResponse response)
        {
            _logger.Debug("Request for {Id} of {UserId} failed without a response: {ExMessage}", id, userId, exception.Message);
            return null;
        }

        string body;
        try
        {
            using var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null);
            body = reader.ReadToEnd();
        }
        catch (Exception readException)
        {
            body = readException.Message;
        }

        return HandleResponse(id, retryCount, (int)response.StatusCode, body, parameters, userId, isExport);
    }

    private BatchResult HandleResponse(string id, int retryCount, int code, string body, OAuth2Parameters parameters, string userId, bool isExport)
    {
        _logger.Debug("Request for {Id} of {UserId} ({Direction}) failed with {Code}: {Body}", id, userId,
            isExport ? "export" : "import", code, body);

        if (code == (int)HttpStatusCode.Unauthorized)
        {
            var tokenHelper = new GoogleTokenHelper(_configuration, _direction);
            OAuthUtil.GetServiceAccountAccessToken(parameters, tokenHelper.OAuth2TokenIssued);
            return null;
        }

        var isRateLimit = code == (int)HttpStatusCode.TooManyRequests ||
                          (code == (int)HttpStatusCode.Forbidden &&
                           (body.Contains("rateLimitExceeded", StringComparison.OrdinalIgnoreCase) ||
                            body.Contains("quotaExceeded", StringComparison.OrdinalIgnoreCase)));
        if (isRateLimit || code >= 500)
        {
            var delay = (int)Math.Min(MaxBackoffMilliseconds, 1000 * Math.Pow(2, Math.Max(0, retryCount)));
            Thread.Sleep(delay);
            return new BatchResult(id, code, body);
        }

        return new BatchResult(id, code, body) { Fatal = true };
    }
}
