using System.Net;

namespace ObbeNo.Domain.Utils;

public static class EncodeUtil
{
    /// <summary>
    /// Makes stored text safe to show in a page: null becomes empty, markup is HTML-encoded.
    /// </summary>
    public static string Normalize(string value)
    {
        return WebUtility.HtmlEncode(value ?? string.Empty);
    }
}
