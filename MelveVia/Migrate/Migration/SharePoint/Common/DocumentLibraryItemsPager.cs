using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Shared pagination guardrails for the SharePoint document library items REST endpoint.
///
/// When a page response arrives as truncated JSON, the request is repeated with a lowered
/// $top hint until the page parses or the minimum page size is reached.
/// </summary>
public static class DocumentLibraryItemsPager
{
    /// <summary>Initial page size hint sent to SharePoint.</summary>
    public const int InitialPageSize = 5000;

    /// <summary>Minimum page size before a truncation is considered unrecoverable.</summary>
    public const int MinPageSize = 250;

    /// <summary>
    /// Matches the OData "$top=N" (case-insensitive) query parameter for rewrite purposes.
    /// </summary>
    private static readonly Regex TopParameterRegex =
        new(StringDecoder.GetString(556609673), RegexOptions.IgnoreCase);

    /// <summary>
    /// Rewrite the <c>$top=N</c> parameter in a resource URL to the specified page size,
    /// or append it if absent.
    /// </summary>
    public static string RewriteTopParameter(string url, int newTop)
    {
        if (TopParameterRegex.IsMatch(url))
        {
            // Group 1 keeps the matched prefix, so only the numeric value is replaced.
            return TopParameterRegex.Replace(url, match => match.Groups[1].Value + newTop);
        }

        // Append with '&' when the URL already has a query string, otherwise start one with '?'.
        var separator = url.IndexOf('?') >= 0 ? '&' : '?';
        return url + separator + StringDecoder.GetString(556609763) + newTop;
    }

    /// <summary>
    /// Heuristic for a truncated JSON payload: the body starts with '{' and the reader
    /// error message matches one of the known truncation messages.
    /// </summary>
    public static bool IsTruncatedJsonResponse(string response, JsonReaderException ex)
    {
        // Without both a response and an exception message there is nothing to judge, so the
        // response counts as not truncated.
        if (response == null || ex is not { Message: not null })
        {
            return false;
        }

        // Leading whitespace is ignored; only bodies that begin as a JSON object qualify.
        var firstChar = response.TrimStart();
        if (firstChar.Length == 0 || firstChar[0] != '{')
        {
            return false;
        }

        if (ex.Message.IndexOf(StringDecoder.GetString(556609775),
                System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            ex.Message.IndexOf(StringDecoder.GetString(556609737),
                System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            ex.Message.IndexOf(StringDecoder.GetString(556609577),
                System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Execute a page request, retrying with a halved $top each time the body is truncated JSON.
    /// Throws when the response is empty or the truncation cannot be recovered.
    /// </summary>
    /// <param name="request">Delegate that runs the HTTP GET and returns its raw body.</param>
    /// <param name="resourceUrl">
    /// Resource URL considered the "next page" cursor. Rewritten in place with the smaller
    /// <c>$top</c> on retry so the caller can use it unchanged on the next page.
    /// </param>
    /// <param name="pageSize">Mutable page-size carried by the caller; adjusted in place on retry.</param>
    /// <param name="onRetry">Optional log hook invoked on each retry with (exception, response length, old size, new size).</param>
    public static T GetPage<T>(System.Func<string, string> request, ref string resourceUrl,
        ref int pageSize, System.Action<JsonReaderException, int, int, int> onRetry = null)
    {
        while (true)
        {
            var response = request(resourceUrl);
            // A null or empty body is treated as a failure and is never retried.
            if (string.IsNullOrEmpty(response))
            {
                throw new SharePointImporterException(StringDecoder.GetString(556609547));
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(response);
            }
            catch (JsonReaderException deserializeException) when
                (IsTruncatedJsonResponse(response, deserializeException) && pageSize > MinPageSize)
            {
                // Halve the size but never go below MinPageSize, e.g. 5000 becomes 2500, then
                // 1250, 625, 312 and finally 250.
                var smallerPageSize = System.Math.Max(MinPageSize, pageSize / 2);
                onRetry?.Invoke(deserializeException, response.Length, pageSize, smallerPageSize);
                // Rewrite the caller's URL as well as pageSize, so the next page request keeps the
                // reduced size.
                resourceUrl = RewriteTopParameter(resourceUrl, smallerPageSize);
                pageSize = smallerPageSize;
            }
        }
    }
}
