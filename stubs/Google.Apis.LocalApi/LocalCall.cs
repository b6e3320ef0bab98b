// Shared by the Google API stand-ins (see LocalApiService.cs): one REST call as LocalApi sees it.
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public sealed class LocalCall(string method, string[] segments, Dictionary<string, List<string>> query, LocalStore store,
    string contentType, byte[] body, byte[] media, string mediaType)
{
    public string Method { get; } = method;

    /// <summary>The path below the API's prefix, split at '/'; a trailing ":verb" stays on the last segment.</summary>
    public string[] Segments { get; } = segments;

    public Dictionary<string, List<string>> Query { get; } = query;

    public LocalStore Store { get; } = store;

    public byte[] Media { get; } = media;

    public string MediaType { get; } = mediaType;

    public (long from, long? to)? Range { get; init; }

    /// <summary>The scheme and host that the call was sent to.</summary>
    public Uri Origin { get; init; }

    /// <summary>The user whose token the call carries (LocalStore.UserOf), or null.</summary>
    public string User { get; init; }

    public string Path => string.Join("/", Segments);

    public string this[string name] => First(Query, name);

    /// <summary>The JSON body, parsed once, so that what a handler sets on it stays for the rest of the call.</summary>
    public JObject Body => _body ??= body.Length == 0 || contentType?.Contains("json") == false && body[0] != (byte)'{'
        ? null
        : JObject.Parse(Encoding.UTF8.GetString(body));

    private JObject _body;

    public byte[] RawBody => body;

    public static string First(Dictionary<string, List<string>> query, string name) =>
        query.TryGetValue(name, out var values) ? values[0] : null;

    public static Dictionary<string, List<string>> ParseQuery(string query)
    {
        var result = new Dictionary<string, List<string>>();
        foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            var key = Uri.UnescapeDataString(parts[0].Replace('+', ' '));
            var value = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            if (!result.TryGetValue(key, out var list))
            {
                result[key] = list = new List<string>();
            }
            list.Add(value);
        }
        return result;
    }

    public static (long from, long? to)? ParseRange(Dictionary<string, string> headers)
    {
        if (!headers.TryGetValue("Range", out var value))
        {
            return null;
        }
        var range = RangeHeaderValue.Parse(value).Ranges.First();
        return (range.From ?? 0, range.To);
    }

    /// <summary>The same call on other path segments (an API that keeps a resource elsewhere than its path says).</summary>
    public LocalCall With(string[] path) => new(Method, path, Query, Store, contentType, body, Media, MediaType) { Range = Range, Origin = Origin, User = User };

    public LocalApiException NotFound() => new(HttpStatusCode.NotFound, "Not found: " + Path);
}

/// <summary>Media content that a call answers with (alt=media).</summary>
public sealed class LocalMedia(byte[] content, string contentType) : JValue(string.Empty)
{
    public byte[] Content { get; } = content;

    public string ContentType { get; } = contentType;
}

public sealed class LocalApiException(HttpStatusCode status, string message) : Exception(message)
{
    public HttpStatusCode Status { get; } = status;
}
