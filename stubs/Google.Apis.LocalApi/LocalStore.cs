// Shared by the Google API stand-ins (see LocalApiService.cs): the local folder that holds one API host's data.
// Its place is the folder named by the GOOGLE_APIS_LOCAL_ROOT environment variable (else the user's local
// application data folder), then the API's name; a BaseUri set in an initializer to a host other than Google's
// picks the folder of that host instead. An API that keeps each user's data apart (Drive, People, Tasks) has a
// folder per user below that, accounts/<user>, the user whose token the call carries (see UserOf).
// Each resource is a JSON file at its REST path; media content sits beside it.
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public sealed class LocalStore
{
    private static readonly object Sync = new();
    private static long _counter;
    private readonly string _folder;

    private LocalStore(string folder, LocalStore domain = null)
    {
        _folder = folder;
        Domain = domain ?? this;
    }

    /// <summary>The API's folder that all its users share (this store where it keeps no users apart).</summary>
    public LocalStore Domain { get; }

    /// <summary>The folder that a LocalApiServer given one serves its calls from.</summary>
    internal static readonly AsyncLocal<string> ServerRoot = new();

    public static string Root => ServerRoot.Value ?? (Environment.GetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT") is { Length: > 0 } root
        ? root
        : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GoogleApisLocal"));

    public static LocalStore For(Uri uri, string api, string user = null)
    {
        var domain = new LocalStore(System.IO.Path.Combine(Root,
            uri.Host.EndsWith(".googleapis.com", StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith(".google.com", StringComparison.OrdinalIgnoreCase)
                ? api
                : uri.IsDefaultPort ? uri.Host : uri.Host + "_" + uri.Port));
        return user == null ? domain : new(System.IO.Path.Combine(domain._folder, "accounts", Uri.EscapeDataString(user.ToLowerInvariant())), domain);
    }

    /// <summary>
    /// The user a bearer token was issued for: the local sign-in (011's LocalGoogleAccessTokenRequester) issues
    /// "local.&lt;user, base64url&gt;.&lt;random&gt;" to a credential that acts as a user; other tokens name none.
    /// </summary>
    public static string UserOf(string authorization)
    {
        var parts = authorization?.Split(' ').Last().Split('.');
        if (parts is not ["local", { Length: > 0 } user, _])
        {
            return null;
        }
        user = user.Replace('-', '+').Replace('_', '/');
        return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(user.PadRight(user.Length + (4 - user.Length % 4) % 4, '=')));
    }

    /// <summary>A new id; ids sort in the order they were made.</summary>
    public string NewId() => $"{DateTime.UtcNow.Ticks:x15}{Interlocked.Increment(ref _counter) % 0x1000:x3}";

    public JObject Read(IEnumerable<string> path)
    {
        var file = FileOf(path, ".json");
        lock (Sync)
        {
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }
    }

    public void Write(IEnumerable<string> path, JObject item)
    {
        var file = FileOf(path, ".json");
        lock (Sync)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
            File.WriteAllText(file, item.ToString());
        }
    }

    public bool Delete(IEnumerable<string> path)
    {
        var file = FileOf(path, ".json");
        lock (Sync)
        {
            var existed = File.Exists(file);
            File.Delete(file);
            File.Delete(FileOf(path, ".media"));
            var children = FileOf(path, "");
            if (Directory.Exists(children))
            {
                Directory.Delete(children, true);
            }
            return existed;
        }
    }

    public List<JObject> List(IEnumerable<string> collection)
    {
        var folder = FileOf(collection, "");
        lock (Sync)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(f => JObject.Parse(File.ReadAllText(f))).ToList()
                : new List<JObject>();
        }
    }

    public byte[] ReadMedia(IEnumerable<string> path)
    {
        var file = FileOf(path, ".media");
        lock (Sync)
        {
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }

    public void WriteMedia(IEnumerable<string> path, byte[] content)
    {
        var file = FileOf(path, ".media");
        lock (Sync)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, content);
        }
    }

    internal void WriteUpload(string id, JObject session) => Write(new[] { ".uploads", id }, session);

    internal JObject ReadUpload(string id) => Read(new[] { ".uploads", id });

    internal long AppendUpload(string id, byte[] chunk)
    {
        var file = FileOf(new[] { ".uploads", id }, ".part");
        lock (Sync)
        {
            using var stream = new FileStream(file, FileMode.Append);
            stream.Write(chunk);
            return stream.Length;
        }
    }

    internal byte[] TakeUpload(string id)
    {
        var file = FileOf(new[] { ".uploads", id }, ".part");
        lock (Sync)
        {
            var content = File.Exists(file) ? File.ReadAllBytes(file) : Array.Empty<byte>();
            File.Delete(file);
            Delete(new[] { ".uploads", id });
            return content;
        }
    }

    private string FileOf(IEnumerable<string> path, string extension)
    {
        var parts = path.Select(p => Uri.EscapeDataString(p).Replace("*", "%2A")).ToArray();
        return System.IO.Path.Combine(_folder, System.IO.Path.Combine(parts)) + extension;
    }
}
