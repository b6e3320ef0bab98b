/*
 * Sends GET, ranged download and POST requests to SharePoint through HttpWebRequest, and all three
 * follow the same pattern. Each sets the throttling user agent, then authenticates with a bearer
 * token for SharePoint Online or with NTLM on premises, sends the request, and calls
 * UpdateThrottlingState(false) once it succeeds. Any exception, including a missing token, is
 * retried by a recursive call with retryCount raised by one. WebExceptions are first passed to
 * HandleWebException. Once RetryCount is reached, the exception returned by
 * CheckSuccessfulForbiddenException is thrown instead.
 */
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Text;

#pragma warning disable SYSLIB0014 // Type or member is obsolete
/// <summary>
/// Subclass of ThrottlingRetryHandler that provides OneDrive specific functionality for API requests to SharePoint site
/// </summary>
internal sealed class OneDriveRestClient : ThrottlingRetryHandler, IOneDriveRest
{
    private static Logger Logger = LogManager.GetLogger(nameof(OneDriveRestClient));

    /// <inheritdoc/>
    public OneDriveRestClient(IConfigurationResolver configurationResolver) : base(configurationResolver)
    {
        // DefaultConnectionLimit is process-wide, so creating this client raises the per-host
        // concurrent connection limit for every later request in the process, not only for its own
        // requests.
        ServicePointManager.DefaultConnectionLimit = 1000;
        Logger = LogManager.GetLogger(nameof(OneDriveRestClient));
    }

    /// <inheritdoc/>
    public string GetRequest(string url, int retryCount, bool logOutput = true, bool jsonmedia = true)
    {
        if (Logger.IsTraceEnabled)
            Logger.Trace("GetRequest: {0} retryCount {1}", url, retryCount);
        try
        {
            var webRequest = WebRequest.Create(url) as HttpWebRequest;
            webRequest.UserAgent = VersionHelper.SharePointThrottleUserAgent();

            string body;

            if (!ConfigurationResolver.IsSharePointOnPremise)
            {
                // The token is fetched for each request URL; an empty one throws
                // ObtainTokenAccessException, which the catch below retries like any other
                // failure.
                var accessToken = AuthenticationManager.GetSharePointAccessToken(url)?.AccessToken;
                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new ObtainTokenAccessException(
                        @"An error has occurred when attempting to obtain SharePoint Online token for the request");
                }
                webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
                webRequest.KeepAlive = false;
            }
            else
            {
                // On premises, NTLM credentials are applied and the Prefer header is added;
                // GetStream applies only the credentials.
                WebRequestHelper.ConfigureNtlmAuthentication(webRequest, url, Credentials);
                webRequest.Headers.Add("Prefer", "binding=CrossSiteIfRequired");
            }

            webRequest.Method = "GET";
            // Responses are requested as verbose OData JSON, and the GET carries an empty body.
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.ContentLength = 0;

            webRequest.Timeout = ConfigurationResolver.Timeout;

            // The whole response is read into one string before the response is disposed.
            using (var httpResponse = webRequest.GetResponse())
            {
                using var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException());
                body = streamReader.ReadToEnd();
            }

            if (Logger.IsTraceEnabled && logOutput)
                Logger.Trace("Response: {0}", body);

            UpdateThrottlingState(false);

            return body;
        }
        catch (Exception e)
        {
            // With RetryCount 3, a first call at 0 that keeps failing recurses with 1, 2 and 3;
            // the call at 3 then throws, which makes four attempts in all.
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;
                if (e is WebException webException) HandleWebException(url, retryCount, webException, null, null, null);
                // Retries always pass true for logOutput, whatever the caller passed.
                return GetRequest(url, retryCount, true, true);
            }

            throw CheckSuccessfulForbiddenException(e);
        }
    }

    /// <inheritdoc/>
    public Stream GetStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
    {
        // The file is read at its own address (the tenant's URL plus the document's server-relative
        // location); a range is asked for only when to lies past from. Without a temp file the bytes
        // are held in memory.
        var url = new Uri(new Uri(ConfigurationResolver.SharePointUrl), document.StreamLocation).AbsoluteUri;
        if (Logger.IsTraceEnabled)
            Logger.Trace("GetStream: {0} {1}-{2} retryCount {3}", url, from, to, retryCount);
        try
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.UserAgent = VersionHelper.SharePointThrottleUserAgent();

            if (!ConfigurationResolver.IsSharePointOnPremise)
            {
                var accessToken = AuthenticationManager.GetSharePointAccessToken(url)?.AccessToken;
                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new ObtainTokenAccessException(
                        @"An error has occurred when attempting to obtain SharePoint Online token for the request");
                }
                webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
                webRequest.KeepAlive = false;
            }
            else
            {
                WebRequestHelper.ConfigureNtlmAuthentication(webRequest, url, Credentials);
            }

            webRequest.Method = "GET";
            webRequest.Timeout = ConfigurationResolver.Timeout;
            // A Range header is added only when to is greater than from; AddRange bounds are
            // inclusive, so 0 and 1023 ask for 1,024 bytes, while equal values download the whole
            // file.
            if (to > from)
            {
                webRequest.AddRange(from, to);
            }

            // File.Create creates or truncates the temp file, so each retry starts writing it
            // afresh.
            Stream target = string.IsNullOrEmpty(tempFile) ? new MemoryStream() : File.Create(tempFile);
            try
            {
                using (var httpResponse = webRequest.GetResponse())
                using (var body = httpResponse.GetResponseStream() ?? throw new InvalidOperationException())
                {
                    body.CopyTo(target);
                }
            }
            catch
            {
                // On failure the target is disposed to release the file handle before the outer
                // catch decides whether to retry; the temp file itself stays on disk.
                target.Dispose();
                throw;
            }

            // Rewound so the caller reads from the start; the caller owns the returned stream and
            // must dispose it.
            target.Position = 0;
            UpdateThrottlingState(false);
            return target;
        }
        catch (Exception e)
        {
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;
                if (e is WebException webException) HandleWebException(url, retryCount, webException, null, null, null);
                return GetStream(document, from, to, tempFile, retryCount);
            }

            throw CheckSuccessfulForbiddenException(e);
        }
    }

    /// <inheritdoc/>
    public string PostRequest(string url, string json, int retryCount)
    {
        // A null body is sent as empty, and retries reuse this normalized value.
        json ??= string.Empty;
        if (Logger.IsTraceEnabled)
            Logger.Trace("PostRequest: {0}  - Body {1} - retryCount {2}", url, json, retryCount);

        WebResponse res = null;
        try
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);

            webRequest.UserAgent = VersionHelper.SharePointThrottleUserAgent();

            if (!ConfigurationResolver.IsSharePointOnPremise)
            {
                var accessToken = AuthenticationManager.GetSharePointAccessToken(url)?.AccessToken;
                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new ObtainTokenAccessException(
                        @"An error has occurred when attempting to obtain SharePoint Online token for the request");
                }
                webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
                webRequest.KeepAlive = false;
            }
            else
            {
                WebRequestHelper.ConfigureNtlmAuthentication(webRequest, url, Credentials);
                webRequest.Headers.Add("Prefer", "binding=CrossSiteIfRequired");
            }

            webRequest.ContentType = "application/json;odata=verbose";
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.Method = "POST";
            webRequest.Timeout = ConfigurationResolver.Timeout;
            var data = Encoding.UTF8.GetBytes(json);

            // ContentLength counts UTF-8 bytes, not characters, so "é" gives 2.
            webRequest.ContentLength = data.Length;
            // An empty body writes nothing and is sent with ContentLength 0.
            if (json.Length > 0)
            {
                // Disposing the writer closes the request stream, which must happen before
                // GetResponse sends the request.
                using var dataStream = new BinaryWriter(webRequest.GetRequestStream());
                dataStream.Write(data);
                dataStream.Flush();
            }

            // res is declared outside the using blocks so that the finally closes it whether this
            // attempt returns, retries or throws.
            res = webRequest.GetResponse();

            using var responseStream = res.GetResponseStream();
            using var reader = new StreamReader(responseStream ?? throw new InvalidOperationException());
            var result = reader.ReadToEnd();

            if (Logger.IsTraceEnabled)
                Logger.Trace("Response Json: {0}", result);

            UpdateThrottlingState(false);

            return result;
        }
        catch (Exception e)
        {
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;
                if (e is WebException webException) HandleWebException(url, retryCount, webException, null, null, null);
                return PostRequest(url, json, retryCount);
            }

            throw CheckSuccessfulForbiddenException(e);
        }
        finally
        {
            res?.Close();
        }
    }
}

#pragma warning restore SYSLIB0014 // Type or member is obsolete
