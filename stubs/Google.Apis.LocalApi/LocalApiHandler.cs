// Shared by the Google API stand-ins (see LocalApiService.cs): the innermost HTTP handler of their clients.
// It answers each REST call from the local folder of the API's host (see LocalStore), so that nothing leaves
// the machine: plain JSON calls, the served library's resumable uploads, media downloads and batches.
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Google.Apis.Http;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public sealed class LocalApiHttpClientFactory(LocalApi api) : HttpClientFactory
{
    protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) => new LocalApiHandler(api);
}

public sealed class LocalApiHandler(LocalApi api) : HttpMessageHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? Array.Empty<byte>() : await request.Content.ReadAsByteArrayAsync(cancellationToken);
        if (request.Content?.Headers.ContentEncoding.Contains("gzip") == true)
        {
            using var unzipped = new MemoryStream();
            await new System.IO.Compression.GZipStream(new MemoryStream(body), System.IO.Compression.CompressionMode.Decompress).CopyToAsync(unzipped, cancellationToken);
            body = unzipped.ToArray();
        }
        var contentType = request.Content?.Headers.ContentType;
        if (contentType?.MediaType == "multipart/mixed")
        {
            return Batch(request.RequestUri, contentType, body, request.Headers.Authorization?.ToString());
        }
        var headers = request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
            .ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase);
        return Send(request.Method.Method, request.RequestUri, headers, contentType?.ToString(), body);
    }

    private HttpResponseMessage Send(string method, Uri uri, Dictionary<string, string> headers, string contentType, byte[] body)
    {
        // Unlike the real services, which answer 401 to a missing or invalid token, this handler
        // turns no token away itself: the Authorization value only goes to LocalStore.UserOf to
        // name the user, and that user's folder is used only where the API keeps users apart.
        var user = LocalStore.UserOf(headers.GetValueOrDefault("Authorization"));
        var store = LocalStore.For(uri, api.Name, api.KeepsUsersApart ? user : null);
        try
        {
            var query = LocalCall.ParseQuery(uri.Query);
            var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            var isUpload = path.StartsWith("upload/", StringComparison.Ordinal);
            if (isUpload)
            {
                path = path.Substring("upload/".Length);
            }
            if (query.TryGetValue("upload_id", out var uploadIds))
            {
                return ContinueUpload(store, user, uploadIds[0], headers, body);
            }
            if (isUpload && LocalCall.First(query, "uploadType") == "resumable")
            {
                var id = store.NewId();
                store.WriteUpload(id, new JObject
                {
                    ["method"] = method,
                    ["uri"] = uri.ToString(),
                    ["body"] = body.Length == 0 ? null : Encoding.UTF8.GetString(body),
                    ["contentType"] = headers.GetValueOrDefault("X-Upload-Content-Type"),
                });
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Headers.Location = new Uri(uri + (uri.Query.Length > 0 ? "&" : "?") + "upload_id=" + id);
                return response;
            }
            byte[] media = null;
            string mediaType = null;
            if (contentType?.StartsWith("multipart/related", StringComparison.OrdinalIgnoreCase) == true)
            {
                (contentType, body, mediaType, media) = SplitRelated(contentType, body);
            }
            var call = new LocalCall(method, api.Route(path), query, store, contentType, body, media, mediaType)
            {
                Range = LocalCall.ParseRange(headers),
                Origin = new Uri(uri.GetLeftPart(UriPartial.Authority)),
                User = user,
            };
            return Respond(call);
        }
        catch (LocalApiException e)
        {
            return Error(e.Status, e.Message);
        }
    }

    /// <summary>A multipart/related upload: its first part is the JSON metadata, its second the media.</summary>
    private static (string, byte[], string, byte[]) SplitRelated(string contentType, byte[] body)
    {
        var boundary = MediaTypeHeaderValue.Parse(contentType).Parameters.First(p => p.Name == "boundary").Value.Trim('"');
        var latin = Encoding.Latin1.GetString(body);
        var parts = latin.Split("--" + boundary).Skip(1).TakeWhile(p => !p.StartsWith("--")).Select(p =>
        {
            var split = p.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var head = p.Substring(0, split);
            var type = head.Split("\r\n").Select(l => l.Split(':', 2)).Where(l => l.Length == 2 && l[0].Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                .Select(l => l[1].Trim()).FirstOrDefault();
            var content = p.Substring(split + 4);
            content = content.EndsWith("\r\n") ? content[..^2] : content;
            return (type, Encoding.Latin1.GetBytes(content));
        }).ToList();
        return (parts[0].type, parts[0].Item2, parts.Count > 1 ? parts[1].type : null, parts.Count > 1 ? parts[1].Item2 : null);
    }

    private HttpResponseMessage ContinueUpload(LocalStore store, string user, string id, Dictionary<string, string> headers, byte[] chunk)
    {
        var session = store.ReadUpload(id) ?? throw new LocalApiException(HttpStatusCode.NotFound, "No upload session " + id);
        var received = store.AppendUpload(id, chunk);
        long? total = null;
        if (headers.TryGetValue("Content-Range", out var range))
        {
            var slash = range.LastIndexOf('/');
            if (slash >= 0 && long.TryParse(range.Substring(slash + 1), out var t))
            {
                total = t;
            }
        }
        if (total == null || received < total)
        {
            var partial = new HttpResponseMessage((HttpStatusCode)308);
            if (received > 0)
            {
                partial.Headers.TryAddWithoutValidation("Range", "bytes=0-" + (received - 1));
            }
            return partial;
        }
        var media = store.TakeUpload(id);
        var uri = new Uri((string)session["uri"]);
        var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Substring("upload/".Length);
        var bodyText = (string)session["body"];
        var call = new LocalCall((string)session["method"], api.Route(path), LocalCall.ParseQuery(uri.Query), store,
            "application/json", bodyText == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(bodyText), media, (string)session["contentType"])
        {
            Origin = new Uri(uri.GetLeftPart(UriPartial.Authority)),
            User = user,
        };
        try
        {
            return Respond(call);
        }
        catch (LocalApiException e)
        {
            return Error(e.Status, e.Message);
        }
    }

    private HttpResponseMessage Respond(LocalCall call)
    {
        var result = api.Handle(call);
        if (result is LocalMedia media)
        {
            return MediaResponse(call, media);
        }
        if (result == null)
        {
            return new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new ByteArrayContent(Array.Empty<byte>()) };
        }
        return new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(result.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json"),
        };
    }

    private static HttpResponseMessage MediaResponse(LocalCall call, LocalMedia media)
    {
        var bytes = media.Content;
        var response = new HttpResponseMessage(HttpStatusCode.OK);
        long from = 0, to = bytes.Length - 1;
        if (call.Range is { } range && bytes.Length > 0)
        {
            // A range that starts past the end is clamped to the last byte and still answered with
            // 206, where an HTTP server would answer 416 Range Not Satisfiable; an empty media
            // ignores the range and answers 200 with no bytes.
            from = Math.Min(range.from, bytes.Length - 1);
            to = Math.Min(range.to ?? to, bytes.Length - 1);
            response.StatusCode = HttpStatusCode.PartialContent;
        }
        var slice = bytes.Length == 0 ? bytes : bytes.AsSpan((int)from, (int)(to - from + 1)).ToArray();
        response.Content = new ByteArrayContent(slice);
        response.Content.Headers.ContentType = new MediaTypeHeaderValue(media.ContentType ?? "application/octet-stream");
        if (response.StatusCode == HttpStatusCode.PartialContent)
        {
            response.Content.Headers.ContentRange = new ContentRangeHeaderValue(from, to, bytes.Length);
        }
        return response;
    }

    private static HttpResponseMessage Error(HttpStatusCode status, string message)
    {
        var error = new JObject
        {
            ["error"] = new JObject
            {
                ["code"] = (int)status,
                ["message"] = message,
                ["errors"] = new JArray(new JObject { ["message"] = message, ["reason"] = status.ToString() }),
            },
        };
        return new HttpResponseMessage(status) { Content = new StringContent(error.ToString(), Encoding.UTF8, "application/json") };
    }

    /// <summary>Answers a multipart/mixed batch: each part is one embedded HTTP request, answered in the same order.</summary>
    private HttpResponseMessage Batch(Uri uri, MediaTypeHeaderValue contentType, byte[] body, string authorization)
    {
        var boundary = contentType.Parameters.First(p => p.Name == "boundary").Value.Trim('"');
        var text = Encoding.UTF8.GetString(body);
        var answer = new StringBuilder();
        var responseBoundary = "batch_" + Guid.NewGuid().ToString("N");
        foreach (var part in text.Split("--" + boundary).Skip(1))
        {
            if (part.StartsWith("--"))
            {
                break;
            }
            // A part: its own headers, a blank line, then the embedded request (request line, headers, blank line, body).
            var lines = part.Replace("\r\n", "\n").Split('\n').ToList();
            var blank = lines.FindIndex(1, l => l.Length == 0);
            if (blank < 0 || blank + 1 >= lines.Count)
            {
                continue;
            }
            var contentId = lines.Take(blank).Select(l => l.Split(':', 2)).Where(l => l.Length == 2 && l[0].Trim().Equals("Content-ID", StringComparison.OrdinalIgnoreCase))
                .Select(l => l[1].Trim()).FirstOrDefault();
            var start = lines[blank + 1].Split(' ');
            var innerUri = new Uri(uri, start[1]);
            var innerHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Authorization"] = authorization };
            string innerType = null;
            var at = blank + 2;
            for (; at < lines.Count && lines[at].Length > 0; at++)
            {
                var header = lines[at].Split(':', 2);
                if (header.Length < 2)
                {
                    continue;
                }
                if (header[0].Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    innerType = header[1].Trim();
                }
                else
                {
                    innerHeaders[header[0].Trim()] = header[1].Trim();
                }
            }
            var innerBody = Encoding.UTF8.GetBytes(string.Join("\n", lines.Skip(at + 1)).Trim());
            var response = Send(start[0], innerUri, innerHeaders, innerType, innerBody);
            var responseText = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult() ?? "";
            answer.Append("--").Append(responseBoundary).Append("\r\n")
                .Append("Content-Type: application/http\r\n");
            if (contentId != null)
            {
                answer.Append("Content-ID: response-").Append(contentId.Trim('<', '>')).Append("\r\n");
            }
            answer.Append("\r\n")
                .Append("HTTP/1.1 ").Append((int)response.StatusCode).Append(' ').Append(response.ReasonPhrase).Append("\r\n")
                .Append("Content-Type: application/json; charset=UTF-8\r\n\r\n")
                .Append(responseText).Append("\r\n");
        }
        answer.Append("--").Append(responseBoundary).Append("--\r\n");
        var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer.ToString(), Encoding.UTF8) };
        result.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/mixed; boundary=" + responseBoundary);
        return result;
    }
}
