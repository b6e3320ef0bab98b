/*
 * Uploads one mail message to an Exchange Web Services endpoint as a single HTTP request and
 * returns the item id parsed from the reply. UploadMessage runs a retry loop in which each pass
 * builds a fresh request through CreateRequest and streams the message body between its start and
 * end fragments. On an HTTP 500 it passes the reply to HandleServerError, whose outcome decides
 * between retrying, waiting or failing. The configuration, service settings and token manager are
 * set once in the constructor and shared by every call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Migrate.Migration.ExchangeWS.Utils;

internal sealed class ExchangeItemUploader
{
    private readonly Configuration _conf;
    private readonly AuthenticatedServiceConfiguration _serviceConfiguration;
    private readonly IMicrosoftTokenManager _tokenManager;

    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringResolver.GetString(1588525476));

    public ExchangeItemUploader(Configuration conf)
    {
        // A null configuration fails at once, before any service settings or token manager are
        // built from it.
        _conf = conf ?? throw new ArgumentNullException(StringResolver.GetString(1588525487));
        _serviceConfiguration = new AuthenticatedServiceConfiguration(_conf, false);
        _tokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(conf);
    }

    /// <summary>
    /// Starts from the caller's attempt number and returns the item id from the first reply that
    /// parses. Each failure is rethrown, converted to FailMigrationException or retried, and the
    /// loop ends once attempt reaches ExchangeWsRetryCount. Example with a retry count of 3 and a
    /// start of 0: failures at 0 and 1 retry and a failure at 2 rethrows. A start of 3 gets one
    /// try, and a failure there that is not rethrown falls out of the loop and returns null.
    /// </summary>
    public Independentsoft.Exchange.ItemId UploadMessage(string url, IAuthenticatedService service, MailMessage message, int attempt)
    {
        do
        {
            try
            {
                Logger.Debug(StringResolver.GetString(1588525440), message.Guid, attempt);
                // Rewinds the body so that every pass sends the message data from its first byte.
                message.DataStream.Seek(0L, SeekOrigin.Begin);
                HttpWebRequest request = CreateRequest(url, service, message);
                ExchangeService.ApiStats.IncrementApiLogCount(StringResolver.GetString(1588525636));
                // The body is the start fragment in the service's request encoding, then the
                // message data as ASCII base64, then the end fragment. Closing the request stream
                // before GetResponse ends the body.
                using (Stream requestStream = request.GetRequestStream())
                {
                    byte[] bytes = service.RequestEncoding.GetBytes(message.GetStartMessageFragment());
                    requestStream.Write(bytes, 0, bytes.Length);
                    StreamExtensions.WriteAsAsciiBase64(requestStream, message.DataStream);
                    bytes = service.RequestEncoding.GetBytes(message.GetEndMessageFragment());
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return ExchangeResponseUtil.GetItemIdFromResponse(ExchangeResponseUtil.ParseAndValidate(WebRequestHelper.GetResponseString(response)));
                }
            }
            catch (WebException webException)
            {
                // On the last allowed attempt any web error is rethrown unchanged, before any
                // status check runs.
                if (attempt == _conf.ExchangeWsRetryCount - 1)
                {
                    throw;
                }
                // Errors that carry no response, such as timeouts, skip every check below and
                // retry at once without waiting.
                HttpWebResponse errorResponse = (HttpWebResponse)webException.Response;
                if (errorResponse != null)
                {
                    Logger.Warn(StringResolver.GetString(1588525587), errorResponse.StatusCode, webException.Message);
                    // 507 Insufficient Storage is rethrown on any attempt rather than retried.
                    if (errorResponse.StatusCode == HttpStatusCode.InsufficientStorage)
                    {
                        throw;
                    }
                    // 429 and 503 wait through ExchangeService.Sleep, which is given the value
                    // GetRetryAfter reads from the reply and the configured maximum wait, and then
                    // the loop retries. Other statuses apart from 500 retry without waiting.
                    if (errorResponse.StatusCode == HttpStatusCode.TooManyRequests || errorResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        ExchangeService.Sleep(attempt, errorResponse.StatusCode.ToString(), webException.Message, _conf.ExchangeWsMaxWaitTime, ExchangeService.GetRetryAfter(errorResponse));
                    }
                    if (errorResponse.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        // Importer errors whose message lacks the first marker text but contains
                        // the second become FailMigrationException. Any other importer error
                        // thrown here leaves UploadMessage as it is, because an exception raised
                        // inside a catch block is not caught by the sibling catch below.
                        try
                        {
                            HandleServerError(attempt, webException, errorResponse);
                        }
                        catch (ExchangeWSImporterException importerException) when (!importerException.Message.Contains(StringResolver.GetString(1588525947)) && importerException.Message.Contains(StringResolver.GetString(1588525925)))
                        {
                            Logger.Error(importerException, StringResolver.GetString(1588525766), importerException.Message);
                            throw new FailMigrationException(importerException);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions other than WebException from the try block land here and are logged
                // before any decision is made.
                Logger.Error(exception, StringResolver.GetString(1588525766), exception.Message);
                // Importer errors get the same marker checks as the 500 path, in order: the first
                // marker rethrows as is, otherwise the second marker converts to
                // FailMigrationException.
                if (exception is ExchangeWSImporterException)
                {
                    if (exception.Message.Contains(StringResolver.GetString(1588525947)))
                    {
                        throw;
                    }
                    if (exception.Message.Contains(StringResolver.GetString(1588525925)))
                    {
                        throw new FailMigrationException(exception);
                    }
                }
                // Anything else is rethrown only on the last attempt; on earlier attempts it
                // retries without waiting.
                if (attempt == _conf.ExchangeWsRetryCount - 1)
                {
                    throw;
                }
            }
        } while (attempt++ < _conf.ExchangeWsRetryCount);
        // Reached only when the loop condition fails after a failure that was not rethrown.
        return null;
    }

    /// <summary>
    /// Builds a fresh request for each attempt, since an HttpWebRequest can be sent only once. Both
    /// the overall timeout and the read/write timeout come from ExchangeWsTimeout, and cookies and
    /// credentials come from the service.
    /// </summary>
    private HttpWebRequest CreateRequest(string url, IAuthenticatedService service, MailMessage message)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.UserAgent = VersionHelper.GetUserAgent();
        request.Method = StringResolver.GetString(1588525900);
        request.AllowAutoRedirect = true;
        request.Timeout = _conf.ExchangeWsTimeout;
        request.ReadWriteTimeout = _conf.ExchangeWsTimeout;
        request.CookieContainer = service.CookieContainer;
        request.Credentials = service.Credentials;
        request.PreAuthenticate = true;
        request.ContentType = StringResolver.GetString(1588525881);
        // Chunked mode, forced for Office365 imports, streams the body without buffering it in
        // memory and does not keep the connection alive. The other mode buffers the whole body so
        // its length can be sent up front, and keeps the connection open.
        if (_conf.ExchangeUseChunkedWebRequests || _conf.MigrationPlatformImport == MigrationPlatformImport.Office365)
        {
            request.KeepAlive = false;
            request.SendChunked = true;
            request.AllowWriteStreamBuffering = false;
        }
        else
        {
            request.KeepAlive = true;
            request.SendChunked = false;
            request.AllowWriteStreamBuffering = true;
        }
        // When enabled, every request carries a header with the message's SMTP address.
        if (_conf.ExchangeWsAnchorMailbox)
        {
            request.Headers.Add(StringResolver.GetString(1588525851), message.SmtpAddress);
        }
        // With modern authentication, the shared service settings are pointed at this url before a
        // token is fetched, so each request gets a token for its own endpoint. The token goes into
        // a header, and the PreAuthenticate setting made above is undone.
        if (_serviceConfiguration.UseModernAuthentication)
        {
            _serviceConfiguration.ExchangeUri = new Uri(url);
            string accessToken = _tokenManager.GetExchangeWebServicesAccessToken(_serviceConfiguration, false);
            request.Headers[StringResolver.GetString(1588525837)] = StringResolver.GetString(1588526065) + accessToken;
            request.PreAuthenticate = false;
        }
        return request;
    }

    /// <summary>
    /// Reads the Exchange error code from a 500 reply body and chooses the caller's next step. A
    /// plain return lets UploadMessage retry, some codes wait here first, and a throw ends the
    /// upload through the caller's marker checks.
    /// </summary>
    private void HandleServerError(int attempt, WebException exception, HttpWebResponse response)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(WebRequestHelper.GetResponseString(response));
        }
        catch (XmlException)
        {
            // A reply body that is not XML leaves the caller to retry.
            return;
        }
        // Only the first code element and the first message element in the namespace count. A
        // reply with no code element is treated like one that is not XML and is retried.
        XElement responseCode = document.Descendants(XName.Get(StringResolver.GetString(1588526051), StringResolver.GetString(1588526032))).FirstOrDefault();
        XElement messageText = document.Descendants(XName.Get(StringResolver.GetString(1588525975), StringResolver.GetString(1588526032))).FirstOrDefault();
        if (responseCode == null)
        {
            return;
        }
        Logger.Warn(StringResolver.GetString(1588525953), responseCode.Value, messageText?.Value);
        // Codes not named in the checks below fall through and return without waiting, so the
        // caller retries.
        string code = responseCode.Value;
        if (code == null)
        {
            return;
        }
        // These four codes wait, passing -1 in place of a Retry-After value, and then return so
        // the caller retries.
        if (code == StringResolver.GetString(1588462859)
            || code == StringResolver.GetString(1588463101)
            || code == StringResolver.GetString(1588463076)
            || code == StringResolver.GetString(1588463033))
        {
            ExchangeService.Sleep(attempt, response.StatusCode.ToString(), exception.Message, _conf.ExchangeWsMaxWaitTime, -1L);
            return;
        }
        // These three codes fail at once with the reply's message text, which is null when that
        // element is absent.
        if (code == StringResolver.GetString(1588463220)
            || code == StringResolver.GetString(1588463186)
            || code == StringResolver.GetString(1588463167))
        {
            throw new ExchangeWSImporterException(messageText?.Value);
        }
        // For this code, the message inside a detail element in a second namespace is preferred,
        // and the reply's message text is the fallback.
        if (code == StringResolver.GetString(1588519971))
        {
            XElement detail = document.Descendants(XName.Get(StringResolver.GetString(1588519951), StringResolver.GetString(1588520190))).FirstOrDefault();
            if (detail != null)
            {
                XElement detailMessage = detail.Descendants(XName.Get(StringResolver.GetString(1588520126), StringResolver.GetString(1588520190))).FirstOrDefault();
                if (detailMessage != null)
                {
                    throw new ExchangeWSImporterException(detailMessage.Value);
                }
            }
            throw new ExchangeWSImporterException(messageText?.Value);
        }
    }
}
