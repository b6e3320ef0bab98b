/*
 * Moves mail between this tool and Google: group messages are POSTed as RFC 822 bodies to a groups
 * migration URL, user messages are imported into Gmail (with an existence check and an Insert
 * fallback in deprovisioning mode), and exported messages are downloaded in raw form and decoded
 * straight into a target stream. Each hand-built HTTP path first renews a service-account OAuth
 * token kept in a per-service OAuth2Parameters object when it is empty or expired. Failures retry
 * by recursive calls with an incremented counter until GMailRetryCount is exceeded. Label lists
 * are cut down to system names or Label_<digits> ids before import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.MaaS;
using Google.Apis.Gmail.v1;
using Google.GData.Apps.Migration;
using Google.GData.Client;
using Google.GData.Extensions.Apps;
using Newtonsoft.Json;
using NLog;
using Message = Google.Apis.Gmail.v1.Data.Message;

namespace MelveVia.Migrate.Migration.Google;

public partial class GoogleMailService : ServiceBase, IGMailService
{
    // GMail
    public const string GMailApiImportApiName = "/gmail/v1/users/{0}/messages/import";
    /// <summary>
    /// Import URL; {0} is the user's email. SendIndividualMail formats it, then GetMailMessage may
    /// append "&amp;deleted=true" to the formatted string.
    /// </summary>
    public const string GMailApiImportPostTemplate = "https://www.googleapis.com/upload/gmail/v1/users/{0}/messages/import?uploadType=multipart";
    public const string GMailApiInsertApiName = "/gmail/v1/users/{0}/messages";
    /// <summary>
    /// Insert URL, used only as the deprovisioning fallback when an import is rejected with
    /// invalidArgument and no copy of the message is found.
    /// </summary>
    public const string GMailApiInsertPostTemplate = "https://www.googleapis.com/upload/gmail/v1/users/{0}/messages?uploadType=multipart";
    public const string GMailApiGetApiName = "/gmail/v1/users/{0}/messages/{1}";
    /// <summary>
    /// format=raw&amp;fields=raw limits the JSON reply to the single raw field, which is what
    /// ParseGmailResponseStream scans for.
    /// </summary>
    public const string GMailApiGetTemplate = "https://www.googleapis.com/gmail/v1/users/{0}/messages/{1}?format=raw&fields=raw";

    /// <summary>
    /// Hides the base class logger so entries from this class are written under the
    /// "GoogleMailService" logger name.
    /// </summary>
    private static new readonly Logger _logger = LogManager.GetLogger("GoogleMailService");

    /// <summary>
    /// Token state for group posts, built for the admin account with the groups migration scope;
    /// refreshed in place by SendMailToGroup.
    /// </summary>
    private readonly OAuth2Parameters _groupsOAuthParameters;
    /// <summary>
    /// Token state for mail downloads, built for the user account with the scopes from
    /// GetMailScopes; refreshed in place by GetEmailMessage.
    /// </summary>
    private readonly OAuth2Parameters _mailOAuthParameters;
    private readonly string _userId;
    private readonly bool _isExport;
    private readonly Direction _direction;
    private Service _service;
    private readonly string _userEmail;
    /// <summary>
    /// Backs the Timeout property; the HTTP requests built in this class take their timeouts from
    /// _configuration.GMailTimeout instead.
    /// </summary>
    private int _timeout;
    /// <summary>
    /// Sets only the user identity; direction and both OAuth parameter sets stay at their defaults,
    /// as they are built only by the other constructor.
    /// </summary>
    public GoogleMailService(Configuration configuration, string userEmail, string userId) : base(configuration)
    {
        _userId = userId;
        _userEmail = userEmail;
    }

    public GoogleMailService(Configuration configuration, string adminEmail, string userEmail, string userId, Direction direction) : base(configuration)
    {
        _userId = userId;
        _userEmail = userEmail;
        _direction = direction;
        // Export direction also selects which credentials BuildOAuth2Parameters and GetMailScopes
        // use for both token sets.
        _isExport = direction == Direction.Export;
        _groupsOAuthParameters = BuildOAuth2Parameters(_configuration, adminEmail, _isExport, "https://www.googleapis.com/auth/apps.groups.migration", Purpose.Migration);
        _mailOAuthParameters = BuildOAuth2Parameters(_configuration, userEmail, _isExport, GetMailScopes(configuration, _isExport), Purpose.Migration);
    }

    public Service Service
    {
        get => _service;
        set => _service = value;
    }

    public int Timeout
    {
        get => _timeout;
        set => _timeout = value;
    }

    // Matches custom user labels (Label_123)
    private static readonly Regex _userLabelPattern = new Regex(@"^Label_\d+$", RegexOptions.Compiled);

    /// <summary>
    /// Case-insensitive, so "inbox" is accepted as well as "INBOX"; the label keeps the casing it
    /// came with.
    /// </summary>
    private static readonly HashSet<string> _systemLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "INBOX",
        "SENT",
        "DRAFT",
        "TRASH",
        "SPAM",
        "STARRED",
        "UNREAD",
        "IMPORTANT",
        "CATEGORY_PERSONAL",
        "CATEGORY_SOCIAL",
        "CATEGORY_PROMOTIONS",
        "CATEGORY_UPDATES",
        "CATEGORY_FORUMS",
        "CHAT"
    };

    /// <summary>
    /// Lists the user's labels through the retrying executor and discards the result, so the call
    /// works only as a check that a Gmail client for this user and direction can run a request.
    /// </summary>
    public void TestGMailApi(bool export)
    {
        var fromSvc = new GoogleServiceFactory(_configuration).Gmail(_userEmail, export);
        var apiClient = fromSvc.Users.Labels.List(_userEmail);
        GoogleExtensions.ExecuteWithRetry(apiClient, _configuration, null, ReturnBehaviour.Default, null, -1, export, ScopeMessageType.Mail);
    }

    /// <summary>
    /// Posts one message to a groups migration URL and returns its outcome. With GMailRetryCount 2
    /// and a first call at retryCount 0, attempts run at 0, 1, 2 and 3, so up to four tries before
    /// a failure result is returned.
    /// </summary>
    public BatchResult SendMailToGroup(string id, string url, Stream dataStream, int retryCount, FailedItemRetry failedItemRetry)
    {
        BatchResult ret;
        try
        {
            _logger.Debug("Sending Groups v1 message: {Id}, Retry: {RetryCount}", id, retryCount);
            // Rewinds the body so that each recursive retry sends the whole message again, not the
            // remainder left by a failed attempt.
            dataStream.Seek(0, SeekOrigin.Begin);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = VersionHelper.GetUserAgent();
            request.ContentType = "message/rfc822";
            request.ContentLength = dataStream.Length;

            request.Method = "POST";
            request.KeepAlive = false;
            request.AllowAutoRedirect = true;
            request.Timeout = _configuration.GMailTimeout;
            request.ReadWriteTimeout = _configuration.GMailTimeout;
            // With write buffering off, the ContentLength set above must match the bytes copied
            // into the request stream.
            request.AllowWriteStreamBuffering = false;
            var tokenHelper = new GoogleTokenHelper(_configuration, _direction);

            // Renews the admin token only when it has never been obtained or its expiry has
            // passed; otherwise the cached token is reused across calls.
            if (string.IsNullOrEmpty(_groupsOAuthParameters.AccessToken) || DateTime.UtcNow >= _groupsOAuthParameters.TokenExpiry)
            {
                OAuthUtil.GetServiceAccountAccessToken(_groupsOAuthParameters, tokenHelper.OAuth2TokenIssued);
            }

            request.Headers.Set("Authorization", $"{_groupsOAuthParameters.TokenType} {_groupsOAuthParameters.AccessToken}");
            request.Headers.Add("Accept-Encoding", "gzip");
            GoogleExtensions.ApiStats.IncrementApiLogCount("API/Import/groups/v1/groups/{0}");
            using (var dataWriter = request.GetRequestStream())
            {
                dataStream.CopyTo(dataWriter);
            }

            using (var webResponse = (HttpWebResponse)request.GetResponse())
            {
                ret = new BatchResult
                {
                    Id = id,
                    Code = (int)webResponse.StatusCode,
                    Reason = "Created"
                };
            }
        }
        catch (WebException ex)
        {
            // HandleWebException may return null or a result; a result marked Fatal stops retries
            // at once, while null or non-fatal results keep retrying within the limit.
            var result = HandleWebException(id, retryCount, ex, _groupsOAuthParameters, _userId, _isExport);
            if (retryCount <= _configuration.GMailRetryCount && result is not { Fatal: true })
            {
                ret = SendMailToGroup(id, url, dataStream, retryCount + 1, failedItemRetry);
            }
            else
            {
                // Past the retry limit, the handler's result is returned if there is one;
                // otherwise a 500 result carries the exception text and the item for a later
                // retry.
                ret = result ??
                      new BatchResult
                      {
                          Id = id,
                          Code = 500,
                          Reason = ex.Message,
                          FailedItem = failedItemRetry
                      };
            }
        }
        catch (Exception ex)
        {
            _logger.Debug("Unable to send message: {Id}, Message: {ExMessage}", id, ex.Message);

            // Non-web failures retry on the count alone, since no handler decides whether they are
            // fatal.
            if (retryCount <= _configuration.GMailRetryCount)
            {
                ret = SendMailToGroup(id, url, dataStream, retryCount + 1, failedItemRetry);
            }
            else
            {
                ret = new BatchResult
                {
                    Id = id,
                    Code = (int)HttpStatusCode.InternalServerError,
                    Reason = ex.Message,
                    FailedItem = failedItemRetry
                };
            }
        }

        return ret;
    }

    /// <summary>
    /// Imports one message into the user's mailbox. Outside deprovisioning mode the import result
    /// is returned as is; in that mode a 400 whose reason mentions invalidArgument triggers a
    /// lookup and then either an "exists" success or a second try through the Insert endpoint.
    /// </summary>
    public BatchResult SendIndividualMail(GMailMessage message, GmailService gmailService, FailedItemRetry failedItemRetry)
    {
        var answer = string.Format(GMailApiImportPostTemplate, _userEmail);
        // Passed by ref so a vault item can add "&deleted=true" to the import URL; the same
        // message metadata is reused for the Insert fallback.
        var messageObject = GetMailMessage(ref answer, message.MailItem);

        var batchResult = SendGmailRequest(message, answer, message.DataStream, messageObject, 0, gmailService, failedItemRetry, GMailApiImportApiName);

        if (!_configuration.IsDeprovisioningMode)
        {
            return batchResult;
        }

        if (batchResult.Code.Equals(400) && !string.IsNullOrEmpty(batchResult.Reason) && batchResult.Reason.Contains("invalidArgument"))
        {
            _logger.Debug("Message with ID: {MessageGuid} and Message-ID: {MessageRfc822MessageId} failed to import with reason: {ResultReason}", message.Guid, message.Rfc822MessageId, batchResult.Reason);
            // don't retry if the message already exists
            if (GmailMessageAlreadyExists(message, gmailService))
            {
                _logger.Debug("Message with ID: {MessageGuid} and Message-ID: {MessageRfc822MessageId} already exists in Gmail, marking as succeeded", message.Guid, message.Rfc822MessageId);
                return new BatchResult(message.Guid, ItemResult.RESULT_SUCCESS_EXISTS, "Already Exists");
            }

            _logger.Debug("Message with ID: {MessageGuid} and Message-ID: {MessageRfc822MessageId} does not already exist in Gmail, retrying with Insert method", message.Guid, message.Rfc822MessageId);
            // The Insert URL is formatted fresh from its template rather than derived from the
            // import URL.
            answer = string.Format(GMailApiInsertPostTemplate, _userEmail);
            return SendGmailRequest(message, answer, message.DataStream, messageObject, 0, gmailService, failedItemRetry, GMailApiInsertApiName);
        }

        return batchResult;
    }
    /// <summary>
    /// Searches the user's mailbox for the RFC 822 Message-ID; one hit is enough, so at most one
    /// result is requested. A null message list counts as not found.
    /// </summary>
    private bool GmailMessageAlreadyExists(GMailMessage mailMessage, GmailService gmailService)
    {
        var request = gmailService.Users.Messages.List(_userEmail);
        request.Q = $"rfc822msgid:{mailMessage.Rfc822MessageId}";
        request.MaxResults = 1;

        var response = GoogleExtensions.ExecuteWithRetry(request, _configuration);
        return response.Messages?.Count > 0;
    }

    /// <summary>
    /// Builds the Gmail metadata sent with the raw message. Vault items get no labels and only
    /// change the URL; other items keep their valid labels and gain one system label per mail item
    /// property.
    /// </summary>
    private static Message GetMailMessage(ref string answer, MailItemEntry mailItemEntry)
    {
        var entry = new Message
        {
            LabelIds = new List<string>()
        };
        if (mailItemEntry.MailItemProperties.Contains(MailItemPropertyElement.VAULT))
        {
            answer += "&deleted=true";
        }
        else
        {
            // Example: labels "INBOX", "Label_42" and "Work" keep the first two and log "Work" as
            // filtered out.
            var labels = mailItemEntry.Labels.Select(m => m.LabelName).ToList();

            // Lists to track valid and invalid labels
            var validLabels = new List<string>();
            var invalidLabels = new List<string>();

            // Process each label, filtering out invalid ones to prevent INVALID_LABEL errors
            foreach (var labelId in labels)
            {
                if (IsValidGmailLabel(labelId))
                {
                    validLabels.Add(labelId);
                }
                else
                {
                    invalidLabels.Add(labelId);
                    _logger.Error("INVALID_LABEL_DETECTION: Label '{LabelId}' is not a valid Gmail label ID. Valid formats are system labels (INBOX, SENT, etc.) or user labels (Label_123). This label will be filtered out to prevent Gmail creating INVALID_LABEL.", labelId);
                }
            }

            // Log warning if invalid labels were found
            if (invalidLabels.Any())
            {
                _logger.Warn("INVALID_LABEL_DETECTION: Filtered {InvalidCount} invalid labels from message. Invalid labels: [{InvalidLabels}]. Valid labels: [{ValidLabels}]",
                    invalidLabels.Count,
                    string.Join(", ", invalidLabels),
                    string.Join(", ", validLabels));
            }

            // Property-derived labels are appended after filtering, so they are never checked
            // against IsValidGmailLabel.
            entry.LabelIds = validLabels;
            foreach (var property in mailItemEntry.MailItemProperties)
            {
                switch (property.Value)
                {
                    case MailItemPropertyElement.MailItemProperty.IS_DRAFT:
                        entry.LabelIds.Add("DRAFT");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_INBOX:
                        entry.LabelIds.Add("INBOX");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_SENT:
                        entry.LabelIds.Add("SENT");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_STARRED:
                        entry.LabelIds.Add("STARRED");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_TRASHED:
                        entry.LabelIds.Add("TRASH");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_UNREAD:
                        entry.LabelIds.Add("UNREAD");
                        break;
                    default:
                        // A property outside the six handled values stops the whole message build
                        // with an exception.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        return entry;
    }

    /// <summary>
    /// Determines if a label ID is a valid Gmail label format
    /// </summary>
    /// <param name="labelId">The label ID to validate</param>
    /// <returns>True if the label is valid, false otherwise</returns>
    private static bool IsValidGmailLabel(string labelId)
    {
        // Check for null or empty
        if (string.IsNullOrEmpty(labelId))
        {
            return false;
        }

        // Check against known system labels
        if (_systemLabels.Contains(labelId))
        {
            return true;
        }

        // Check if it matches the user label pattern
        if (_userLabelPattern.IsMatch(labelId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Downloads one message from a URL built from GMailApiGetTemplate and writes its decoded raw
    /// bytes to toStream. Retries recurse until retryCount exceeds GMailRetryCount, after which the
    /// last exception is rethrown to the caller.
    /// </summary>
    public void GetEmailMessage(string id, string url, ResettableCryptoStream toStream, int retryCount = 0)
    {
        var tokenHelper = new GoogleTokenHelper(_configuration, _direction);
        try
        {
            _logger.Debug("Getting Email message: {Id}, Retry: {RetryCount}", id, retryCount);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = VersionHelper.GetUserAgent();
            request.Method = "GET";
            request.KeepAlive = false;
            request.AllowAutoRedirect = true;
            request.Timeout = _configuration.GMailTimeout;
            request.ReadWriteTimeout = _configuration.GMailTimeout;


            // Same lazy token renewal as the group path, but against the user's mail token.
            if (string.IsNullOrEmpty(_mailOAuthParameters.AccessToken) || DateTime.UtcNow >= _mailOAuthParameters.TokenExpiry)
            {
                OAuthUtil.GetServiceAccountAccessToken(_mailOAuthParameters, tokenHelper.OAuth2TokenIssued);
            }

            request.Headers.Set("Authorization", $"{_mailOAuthParameters.TokenType} {_mailOAuthParameters.AccessToken}");
            GoogleExtensions.ApiStats.IncrementApiLogCount("API/Export/gmail/v1/users/{0}/messages/{1}");
            using (var response = request.GetResponse())
            {
                if (retryCount > 0)
                    _logger.Trace("Got response for message {MessageId}", id);

                using (var respStream = response.GetResponseStream())
                {
                    if (retryCount > 0)
                        _logger.Trace("Processing response stream for message {MessageId}", id);

                    // Extra trace lines are written only on retries, to follow downloads that
                    // needed more than one attempt.
                    ParseGmailResponseStream(respStream, toStream, id, retryCount > 0);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Debug("Unable to get message: {Id}, Message: {ExMessage}", id, ex.Message);
            if (retryCount > _configuration.GMailRetryCount)
            {
                throw;
            }

            // Reset stream position before retry to avoid partial content errors
            toStream?.Reset();

            // A 401 forces a new token even when the cached expiry has not yet passed, since the
            // normal check before each request would reuse it.
            if (ex is WebException { Response: not null } wex &&
                ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.Unauthorized)
            {
                OAuthUtil.GetServiceAccountAccessToken(_mailOAuthParameters, tokenHelper.OAuth2TokenIssued);
            }

            GetEmailMessage(id, url, toStream, retryCount + 1);
        }
    }

    /// <summary>
    /// Marks where the base64 body starts in the JSON reply; the body ends at the next double
    /// quote.
    /// </summary>
    private static readonly byte[] _rawFieldMarker = Encoding.ASCII.GetBytes("\"raw\": \"");

    /// <summary>
    /// Scans the JSON reply in 3 KB chunks without parsing it as a whole. Chunks before the marker
    /// are discarded; once it is found, every later chunk is decoded until a closing quote is met.
    /// </summary>
    public static void ParseGmailResponseStream(Stream respStream, Stream toStream, string messageId = null, bool logForRetry = false)
    {
        var buffer = new byte[3 * 1024];
        var found = false;
        // 3 KB is a multiple of four, so a full chunk holds whole base64 groups and this buffer
        // fits the decoded output of one chunk.
        var avatarBytes = new byte[EncodeBase.CalculateDecodedLength(3 * 1024)];

        found = false;
        var logFirstRead = true;
        var logIndex = true;
        var logFirstFind = true;
        var logFirstContinue = true;
        while (respStream.FillBufferFromStream(buffer, 0) != 0)  // Don't rely on the first read to give us all the content, especially on large files (> 500kb)
        {
            // Logging first read for DoubleTapped messages
            if (logForRetry && !string.IsNullOrEmpty(messageId) && logFirstRead)
            {
                _logger.Trace("Parse gmail response stream started for message {MessageId}", messageId);
                logFirstRead = false;
            }

            var index = -1;
            if (!found)
            {
                // Logging initialize index
                if (logForRetry && !string.IsNullOrEmpty(messageId) && logIndex)
                {
                    _logger.Trace("Initialize index for message {MessageId}", messageId);
                    logIndex = false;
                }

                // Searched only until the marker is found; afterwards index stays -1 and the loop
                // takes the found branch.
                index = buffer.IndexOf(_rawFieldMarker);
            }

            if (index != -1)
            {
                // Logging first find
                if (logForRetry && !string.IsNullOrEmpty(messageId) && logFirstFind)
                {
                    _logger.Trace("Starting reading stream for message {MessageId}", messageId);
                    logFirstFind = false;
                }

                // Example: a marker at offset 10 moves index to 18 (the marker is 8 bytes),
                // leaving 3054 body bytes to carry over.
                index += _rawFieldMarker.Length;
                var remainingBytesCount = buffer.Length - index;

                var remainingBytes = new byte[3 * 1024];
                Buffer.BlockCopy(buffer, index, remainingBytes, 0, remainingBytesCount);
                // Tops up the copied tail from the stream starting at remainingBytesCount, so the
                // first decoded chunk starts at the body and is full length.
                respStream.FillBufferFromStream(remainingBytes, remainingBytesCount);

                if (WriteMessageFromStream(toStream, remainingBytes, avatarBytes))
                {
                    break;
                }

                // Set after the first write so later chunks skip the marker search.
                found = true;
            }
            else if (found)
            {
                // Logging first continue
                if (logForRetry && !string.IsNullOrEmpty(messageId) && logFirstContinue)
                {
                    _logger.Trace("Reading stream for message {MessageId}", messageId);
                    logFirstContinue = false;
                }

                if (WriteMessageFromStream(toStream, buffer, avatarBytes))
                {
                    break;
                }
            }
        }

        if (logForRetry && !string.IsNullOrEmpty(messageId))
            _logger.Trace("Parse gmail response stream completed for message {MessageId}", messageId);
    }

    /// <summary>
    /// Decodes URL-safe base64 up to the first double quote in the buffer and writes the bytes. It
    /// returns true when that quote was found, which tells the caller the body has ended.
    /// </summary>
    private static bool WriteMessageFromStream(Stream outStream, byte[] buffer, byte[] avatarBytes)
    {
        var index = buffer.IndexOf((byte)'"');
        var avatarLength = Base64.DecodeUrlSafeAsciiBytes(buffer, avatarBytes, index);
        outStream.Write(avatarBytes, 0, avatarLength);

        return index != -1;
    }

    /// <summary>
    /// Builds the opening of a multipart body: a JSON part with the serialized metadata (nulls left
    /// out), then the header of the message/rfc822 part. The raw message and closing boundary must
    /// be written after these bytes.
    /// </summary>
    private static byte[] WritePostHead(object value, string boundary)
    {
        byte[] ret;
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                writer.WriteLine($"--{boundary}");
                writer.WriteLine("Content-Type: application/json; charset=UTF-8");
                writer.WriteLine();
                writer.WriteLine(JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                writer.WriteLine();
                writer.WriteLine($"--{boundary}");
                writer.WriteLine("Content-Type: message/rfc822");
                writer.WriteLine();
                // Read before the writer is disposed so the array includes everything written
                // above.
                ret = ms.ToArray();
            }
        }

        return ret;
    }
}
