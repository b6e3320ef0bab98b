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
        var contentType = request.Content?.Headers.ContentType;
        if (contentType?.MediaType == "multipart/mixed")
        {
            return Batch(request.RequestUri, contentType, body);
        }
        return Send(request.Method.Method, request.RequestUri, request.Headers, contentType?.ToString(), body);
    }

    private HttpResponseMessage Send(string method, Uri uri, HttpHeaders headers, string contentType, byte[] body)
    {
        var store = LocalStore.For(uri);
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
                return ContinueUpload(store, uploadIds[0], headers, body);
            }
            if (isUpload && LocalCall.First(query, "uploadType") == "resumable")
            {
                var id = store.NewId();
                store.WriteUpload(id, new JObject
                {
                    ["method"] = method,
                    ["uri"] = uri.ToString(),
                    ["body"] = body.Length == 0 ? null : Encoding.UTF8.GetString(body),
                    ["contentType"] = headers.TryGetValues("X-Upload-Content-Type", out var types) ? types.First() : null,
                });
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Headers.Location = new Uri(uri + (uri.Query.Length > 0 ? "&" : "?") + "upload_id=" + id);
                return response;
            }
            var call = new LocalCall(method, api.Route(path), query, store, contentType, body, null, null)
            {
                Range = LocalCall.ParseRange(headers),
            };
            return Respond(call);
        }
        catch (LocalApiException e)
        {
            return Error(e.Status, e.Message);
        }
    }

    private HttpResponseMessage ContinueUpload(LocalStore store, string id, HttpHeaders headers, byte[] chunk)
    {
        var session = store.ReadUpload(id) ?? throw new LocalApiException(HttpStatusCode.NotFound, "No upload session " + id);
        var received = store.AppendUpload(id, chunk);
        long? total = null;
        if (headers.TryGetValues("Content-Range", out var ranges))
        {
            var range = ranges.First();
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
            "application/json", bodyText == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(bodyText), media, (string)session["contentType"]);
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
    private HttpResponseMessage Batch(Uri uri, MediaTypeHeaderValue contentType, byte[] body)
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
            var sections = part.Split("\r\n\r\n", 3);
            if (sections.Length < 2)
            {
                continue;
            }
            var contentId = sections[0].Split("\r\n").Select(l => l.Split(':', 2)).Where(l => l.Length == 2 && l[0].Trim().Equals("Content-ID", StringComparison.OrdinalIgnoreCase)).Select(l => l[1].Trim()).FirstOrDefault();
            var requestLines = sections[1].Split("\r\n");
            var start = requestLines[0].Split(' ');
            var inner = new HttpRequestMessage(new HttpMethod(start[0]), new Uri(uri, start[1]));
            string innerType = null;
            foreach (var header in requestLines.Skip(1).Select(l => l.Split(':', 2)).Where(l => l.Length == 2))
            {
                if (header[0].Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    innerType = header[1].Trim();
                }
                else
                {
                    inner.Headers.TryAddWithoutValidation(header[0].Trim(), header[1].Trim());
                }
            }
            var innerBody = sections.Length > 2 ? Encoding.UTF8.GetBytes(sections[2].TrimEnd('\r', '\n')) : Array.Empty<byte>();
            var response = Send(inner.Method.Method, inner.RequestUri, inner.Headers, innerType, innerBody);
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
