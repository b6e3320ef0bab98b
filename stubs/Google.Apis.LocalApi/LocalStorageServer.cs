// Stands in for Google Cloud Storage's server, which can't be had here: its JSON API (objects by bucket and name,
// their media, lists and uploads) from the local folder 'storage' (see LocalStore), served over HTTP on this
// machine to the served Google.Apis.Storage.v1 client, whose base URI the STORAGE_EMULATOR_HOST setting points here
// (011 GoogleServices). The Vault stand-in writes its exports' files into the same folder.
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public sealed class LocalStorageApi() : LocalApi("storage/v1/", "storage")
{
    protected override string IdField(string[] collection) => "name";

    protected override string ItemsField(string[] collection) => "items";

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["b", _, "o"] && call.Method == "POST" && call.Body != null)
        {
            call.Body["name"] ??= call["name"];
        }
        // An object's name is one segment, slashes and all (b/{bucket}/o/{name}).
        return Rest(s.Length > 4 && s[2] == "o" ? call.With(s[..3].Append(string.Join("/", s[3..])).ToArray()) : call);
    }

    protected override void Stamp(LocalCall call, JObject item, bool created)
    {
        if (call.Media != null)
        {
            item["bucket"] = call.Segments[1];
            item["size"] = call.Media.LongLength.ToString();
            item["md5Hash"] = Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(call.Media));
            item["contentType"] ??= call.MediaType;
        }
    }

    /// <summary>Writes an object into a bucket, as an upload would.</summary>
    public static JObject Put(string bucket, string name, byte[] content, string contentType)
    {
        var store = LocalStore.For(new Uri("https://storage.googleapis.com/"), "storage");
        var item = new JObject
        {
            ["bucket"] = bucket, ["name"] = name, ["contentType"] = contentType, ["size"] = content.LongLength.ToString(),
            ["md5Hash"] = Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(content)),
        };
        store.Write(new[] { "b", bucket, "o", name }, item);
        store.WriteMedia(new[] { "b", bucket, "o", name }, content);
        return item;
    }
}

/// <summary>Serves one API's calls over HTTP on a loopback port, until disposed.</summary>
public sealed class LocalApiServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly HttpMessageInvoker _handler;
    private readonly string _host;

    /// <param name="host">The API's own host, whose folder the calls are served from.</param>
    /// <param name="root">The folder they are served from (else GOOGLE_APIS_LOCAL_ROOT's at each call).</param>
    public LocalApiServer(LocalApi api, string host, int port, string root = null)
    {
        _handler = new HttpMessageInvoker(new LocalApiHandler(api));
        _host = host;
        Address = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Address + "/");
        _listener.Start();
        _ = Task.Run(() =>
        {
            LocalStore.ServerRoot.Value = root;
            return Serve(_listener, Answer);
        });
    }

    public string Address { get; }

    /// <summary>Answers each request the listener takes, until it stops (the sign-in stand-in's server too).</summary>
    internal static async Task Serve(HttpListener listener, Func<HttpListenerContext, Task> answer)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => answer(context));
        }
    }

    private async Task Answer(HttpListenerContext context)
    {
        var incoming = context.Request;
        using var request = new HttpRequestMessage(new HttpMethod(incoming.HttpMethod), "https://" + _host + incoming.RawUrl);
        var body = new MemoryStream();
        await incoming.InputStream.CopyToAsync(body);
        request.Content = new ByteArrayContent(body.ToArray());
        foreach (var name in incoming.Headers.AllKeys)
        {
            if (!request.Headers.TryAddWithoutValidation(name, incoming.Headers[name]))
            {
                request.Content.Headers.TryAddWithoutValidation(name, incoming.Headers[name]);
            }
        }
        using var response = await _handler.SendAsync(request, CancellationToken.None);
        var answer = context.Response;
        answer.StatusCode = (int)response.StatusCode;
        foreach (var header in response.Headers.Concat(response.Content.Headers))
        {
            if (header.Key != "Content-Length")
            {
                answer.Headers[header.Key] = string.Join(",", header.Value).Replace("https://" + _host, Address);
            }
        }
        var content = await response.Content.ReadAsByteArrayAsync();
        answer.ContentLength64 = content.Length;
        await answer.OutputStream.WriteAsync(content);
        answer.Close();
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
        _handler.Dispose();
    }
}
