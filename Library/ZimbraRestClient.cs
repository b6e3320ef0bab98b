/*
 * Fetches text or raw bytes from a Zimbra REST service with HTTP GET, adding the shared delegate
 * auth token to the query string of every request. When a request fails with a WebException, the
 * call is retried recursively. A 401 response refreshes the token before the next try, and a 503
 * response waits a configured time before the next try. Because the token object is shared, a
 * refresh also affects later calls. Static helpers build the bare service URL and a user's mailbox
 * endpoint.
 */
using System;
using System.Net;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;

internal sealed class ZimbraRestClient
{
    /// <summary>
    /// Counts retries after the first request, not total requests: tryNbr starts at 0 and the
    /// exception is rethrown only when tryNbr reaches 5, so up to six requests are made.
    /// </summary>
    private const int MAX_ATTEMPTS = 5;

    private readonly ZimbraToken _token;
    private readonly Configuration _configuration;
    private readonly WebRequestHelper _requestHelper;

    public ZimbraRestClient(ZimbraToken token, Configuration configuration)
    {
        _token = token;
        _configuration = configuration;
        _requestHelper = new WebRequestHelper (_configuration);
    }

    public static string BuildServiceUrl(Configuration configuration, string server)
    {
        return string.Format("{0}://{1}:{2}",
            configuration.ZimbraConnectionProtocol.Equals (ConnectionProtocol.Https) ? "https" : "http",
            server,
            configuration.ZimbraRESTPort);
    }

    /// <summary>
    /// The REST address of a user's mailbox, ending in a slash so that folder paths can follow:
    /// for example https://mail.example.com:443/home/user@example.com/.
    /// </summary>
    public static string GetZimbraRestEndpoint(bool https, string server, int port, string userName)
    {
        // A null user name becomes an empty segment, and EscapeDataString percent-encodes reserved
        // characters, so "@" is sent as "%40".
        return string.Format("{0}://{1}:{2}/home/{3}/", https ? "https" : "http", server, port, Uri.EscapeDataString(userName ?? string.Empty));
    }

    public string GetText(string url)
    {
        return MakeWebCall (url, false, 0);
    }

    public byte[] GetBytes(string url)
    {
        return MakeByteArrayWebCall (url, false, 0);
    }

    /// <summary>
    /// The URL and token are rebuilt on every attempt, so a refreshed token is used at once. That
    /// step sits outside the try block, so a malformed URL or a failing token refresh is thrown
    /// without any retry.
    /// </summary>
    private byte[] MakeByteArrayWebCall(string url, bool renewToken, int tryNbr)
    {
        var fullUrl = WebUrlWithParams (url, renewToken);
        try
        {
            return _requestHelper.MakeGetRequestBytes (fullUrl, null, null, null, true, Int32.MaxValue);
        }
        catch (System.Net.WebException exc)
        {
            if (tryNbr < MAX_ATTEMPTS)
            {
                // With no response, as with a connection failure, the call is retried at once with
                // the token unchanged.
                if (exc.Response != null)
                {
                    HttpStatusCode status = ((HttpWebResponse)exc.Response).StatusCode;
                    // The error response is closed before recursing so its connection is released
                    // and not held across the retries.
                    exc.Response.Close ();
                    if (status.Equals (HttpStatusCode.Unauthorized))
                    {
                        return MakeByteArrayWebCall (url, true, tryNbr + 1);
                    }
                    if (status.Equals (HttpStatusCode.ServiceUnavailable))
                    {
                        // Joining the current thread with a timeout blocks it for
                        // ZimbraUnavailableWait, because a thread never finishes joining itself.
                        Thread.CurrentThread.Join (_configuration.ZimbraUnavailableWait);
                    }
                }
                // Every status other than 401 also ends up here and is retried with the same
                // token.
                return MakeByteArrayWebCall (url, false, tryNbr + 1);
            }
            else
                throw;

        }
    }

    /// <summary>
    /// Follows the same retry rules as MakeByteArrayWebCall, but returns the response as a string.
    /// </summary>
    private string MakeWebCall(string url, bool renewToken, int tryNbr)
    {
        var fullUrl = WebUrlWithParams (url, renewToken);
        try
        {
            return _requestHelper.MakeGetRequest (fullUrl, null, null, null, true, Int32.MaxValue, null);
        }
        catch (System.Net.WebException exc)
        {
            if (tryNbr < MAX_ATTEMPTS)
            {
                if (exc.Response != null)
                {
                    HttpStatusCode status = ((HttpWebResponse)exc.Response).StatusCode;
                    exc.Response.Close ();
                    if (status.Equals (HttpStatusCode.Unauthorized))
                    {
                        return MakeWebCall (url, true, tryNbr + 1);
                    }
                    if (status.Equals (HttpStatusCode.ServiceUnavailable))
                    {
                        Thread.CurrentThread.Join (_configuration.ZimbraUnavailableWait);
                    }
                }
                return MakeWebCall (url, false, tryNbr + 1);
            }
            else
                throw;

        }
    }

    /// <summary>
    /// Picks "?" or "&amp;" from whether the URL already has a query. For example,
    /// ".../home/u/Inbox" becomes ".../home/u/Inbox?auth=qp&amp;zauthtoken=&lt;token&gt;", and
    /// ".../Inbox?fmt=json" gets "&amp;auth=qp&amp;zauthtoken=..." appended.
    /// </summary>
    private string WebUrlWithParams(string url, bool renewToken)
    {
        Uri baseUrl = new Uri (url);

        string result = url;
        if (string.IsNullOrEmpty (baseUrl.Query))
        {
            result += '?';
        }
        else
        {
            result += '&';
        }

        if (renewToken)
        {
            // need to renew the token
            _token.RefreshDelegateAuthToken();
        }           
        
        result += "auth=qp&zauthtoken=" + _token.GetDelegateAuthToken();

        return result;
    }
}
