// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves. In place of a SharePoint server, every site lives in a folder on this machine: a site URL
// `file:///path` (or an absolute path) names that folder, and an http(s) URL names the folder
// `$SHAREPOINT_LOCAL_ROOT/<host>/<path>` (else `~/.local/share/SharePointLocal/<host>/<path>`). A site collection
// keeps its users, groups and jobs in `.spsite.json`, each web its lists in `.spweb.json`, each list its fields and
// items in `.splist.json` in the list's folder; the files and folders of a document library are the real files and
// folders under that folder, so that what one process writes another reads back.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>One server: the authority that absolute URLs start with, and the folder its paths live in.</summary>
    internal sealed class SpServer
    {
        private SpServer(string authority, string localRoot)
        {
            Authority = authority;
            LocalRoot = localRoot;
        }

        internal string Authority { get; }

        internal string LocalRoot { get; }

        internal bool IsFile => Authority == "file://";

        internal static string DataRoot => Environment.GetEnvironmentVariable("SHAREPOINT_LOCAL_ROOT") is { Length: > 0 } root
            ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "SharePointLocal");

        /// <summary>Splits an absolute URL (or a local absolute path) into its server and server-relative URL.</summary>
        internal static SpServer Parse(string url, out string serverRelativeUrl)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("A site URL is required.", nameof(url));
            }

            if (url.StartsWith("/", StringComparison.Ordinal))
            {
                serverRelativeUrl = Normalize(url);
                return new SpServer("file://", string.Empty);
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                throw new ArgumentException("Invalid URL: " + url, nameof(url));
            }

            if (uri.IsFile)
            {
                serverRelativeUrl = Normalize(uri.LocalPath);
                return new SpServer("file://", string.Empty);
            }

            serverRelativeUrl = Normalize(Uri.UnescapeDataString(uri.AbsolutePath));
            var host = uri.IsDefaultPort ? uri.Host.ToLowerInvariant() : uri.Host.ToLowerInvariant() + "_" + uri.Port;
            var authority = uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
            return new SpServer(authority, Path.Combine(DataRoot, host));
        }

        /// <summary>The server of a host folder under the data root ("host" or "host_port").</summary>
        internal static SpServer ForHost(string scheme, string hostFolder)
        {
            var separator = hostFolder.LastIndexOf('_');
            var authority = separator > 0 && int.TryParse(hostFolder.Substring(separator + 1), out _)
                ? hostFolder.Substring(0, separator) + ":" + hostFolder.Substring(separator + 1)
                : hostFolder;
            return new SpServer(scheme + "://" + authority, Path.Combine(DataRoot, hostFolder));
        }

        /// <summary>"/a/b" with no trailing slash, unescaped; "/" for the root.</summary>
        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "/";
            }

            path = Uri.UnescapeDataString(path).Replace('\\', '/');
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return "/" + string.Join("/", parts);
        }

        internal string ToLocal(string serverRelativeUrl)
        {
            var relative = Normalize(serverRelativeUrl);
            return IsFile ? relative : (relative == "/" ? LocalRoot : LocalRoot + relative);
        }

        internal string ToServerRelative(string localPath)
        {
            var full = Path.GetFullPath(localPath);
            if (IsFile)
            {
                return Normalize(full);
            }

            var root = Path.GetFullPath(LocalRoot);
            return full.Length <= root.Length ? "/" : Normalize(full.Substring(root.Length));
        }

        internal string ToAbsoluteUrl(string serverRelativeUrl)
        {
            var relative = Normalize(serverRelativeUrl);
            if (IsFile)
            {
                return new Uri("file://" + relative).AbsoluteUri;
            }

            return Authority + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
        }

        internal bool SameServer(SpServer other) => string.Equals(Authority, other.Authority, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A value kept in a list item, with its type, so that it reads back as what was written.</summary>
    internal sealed class StoredValue
    {
        public string Type { get; set; }

        public JToken Value { get; set; }

        internal static StoredValue From(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case FieldUserValue user:
                    return new StoredValue { Type = "User", Value = JObject.FromObject(new { user.LookupId, user.LookupValue, user.Email }) };
                case FieldLookupValue lookup:
                    return new StoredValue { Type = "Lookup", Value = JObject.FromObject(new { lookup.LookupId, lookup.LookupValue }) };
                case DateTime date:
                    return new StoredValue { Type = "DateTime", Value = new JValue(date.Kind == DateTimeKind.Unspecified ? date : date.ToUniversalTime()) };
                case Guid guid:
                    return new StoredValue { Type = "Guid", Value = new JValue(guid.ToString()) };
                case int or long or double or bool or string or float or decimal:
                    return new StoredValue { Type = value.GetType().Name, Value = new JValue(value) };
                case string[] many:
                    return new StoredValue { Type = "String[]", Value = new JArray(many) };
                default:
                    return new StoredValue { Type = "String", Value = new JValue(value.ToString()) };
            }
        }

        internal object ToValue()
        {
            switch (Type)
            {
                case "User":
                    return new FieldUserValue
                    {
                        LookupId = Value.Value<int>("LookupId"),
                        LookupValue = Value.Value<string>("LookupValue"),
                        Email = Value.Value<string>("Email"),
                    };
                case "Lookup":
                    return new FieldLookupValue { LookupId = Value.Value<int>("LookupId"), LookupValue = Value.Value<string>("LookupValue") };
                case "DateTime":
                    return Value.ToObject<DateTime>();
                case "Guid":
                    return Guid.Parse(Value.ToObject<string>());
                case "Int32":
                    return Value.ToObject<int>();
                case "Int64":
                    return Value.ToObject<long>();
                case "Double":
                case "Single":
                case "Decimal":
                    return Value.ToObject<double>();
                case "Boolean":
                    return Value.ToObject<bool>();
                case "String[]":
                    return Value.ToObject<string[]>();
                default:
                    return Value?.ToObject<string>();
            }
        }
    }

    internal sealed class PrincipalRecord
    {
        public int Id { get; set; }

        public string LoginName { get; set; }

        public string Title { get; set; }

        public string Email { get; set; }

        public int PrincipalType { get; set; }

        public bool IsSiteAdmin { get; set; }

        public List<int> Members { get; set; } = new();
    }

    internal sealed class RoleDefinitionRecord
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int RoleTypeKind { get; set; }
    }

    internal sealed class RoleAssignmentRecord
    {
        public int PrincipalId { get; set; }

        public List<int> RoleDefinitionIds { get; set; } = new();
    }

    internal sealed class JobRecord
    {
        public Guid Id { get; set; }

        public string Kind { get; set; }

        public DateTime Created { get; set; }

        public List<string> Sources { get; set; } = new();

        public string DataContainerUri { get; set; }

        public string ManifestContainerUri { get; set; }

        public string QueueUri { get; set; }

        public bool Encrypted { get; set; }

        public List<string> Logs { get; set; } = new();
    }

    internal sealed class SiteRecord
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Template { get; set; }

        public int OwnerId { get; set; }

        public DateTime Created { get; set; }

        public uint MaxItemsPerThrottledOperation { get; set; } = 5000;

        public int NextPrincipalId { get; set; } = 1;

        public List<PrincipalRecord> Principals { get; set; } = new();

        public List<RoleDefinitionRecord> RoleDefinitions { get; set; } = new();

        public List<JobRecord> Jobs { get; set; } = new();
    }

    internal sealed class ListRef
    {
        public Guid Id { get; set; }

        /// <summary>The list's folder, relative to its web ("Shared Documents", "Lists/Tasks").</summary>
        public string Url { get; set; }

        public string Title { get; set; }
    }

    internal sealed class WebRecord
    {
        public Guid Id { get; set; }

        public Guid RootFolderId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string WebTemplate { get; set; }

        public DateTime Created { get; set; }

        public bool HasUniqueRoleAssignments { get; set; }

        public List<RoleAssignmentRecord> RoleAssignments { get; set; } = new();

        public List<ListRef> Lists { get; set; } = new();
    }

    internal sealed class FieldRecord
    {
        public Guid Id { get; set; }

        public string InternalName { get; set; }

        public string Title { get; set; }

        public string TypeAsString { get; set; }

        public string SchemaXml { get; set; }

        public bool BuiltIn { get; set; }
    }

    internal sealed class VersionRecord
    {
        public int Id { get; set; }

        public string VersionLabel { get; set; }

        public string CheckInComment { get; set; }

        public DateTime Created { get; set; }

        public long Size { get; set; }

        public int CreatedById { get; set; }
    }

    internal sealed class SharingLinkRecord
    {
        public Guid ShareId { get; set; }

        public int LinkKind { get; set; }

        public string Url { get; set; }

        public bool IsEditLink { get; set; }

        public bool AllowsAnonymousAccess { get; set; }

        public bool RequiresPassword { get; set; }

        public bool RestrictedShareMembership { get; set; }

        public bool HasExternalGuestInvitees { get; set; }

        public bool IsFormsLink { get; set; }

        public bool IsUnhealthy { get; set; }

        public string TypeId { get; set; }

        public string Created { get; set; }

        public string LastModified { get; set; }

        public string Expiration { get; set; }
    }

    internal sealed class ItemRecord
    {
        public int Id { get; set; }

        public Guid UniqueId { get; set; }

        /// <summary>Relative to the list's folder, "/"-separated.</summary>
        public string Path { get; set; }

        public bool IsFolder { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public int AuthorId { get; set; }

        public int EditorId { get; set; }

        public long Size { get; set; }

        /// <summary>The file's last write time when last looked at, to see when its content changes.</summary>
        public DateTime FileTime { get; set; }

        public int UIVersion { get; set; } = 512;

        public string CheckInComment { get; set; }

        public bool HasUniqueRoleAssignments { get; set; }

        public List<RoleAssignmentRecord> RoleAssignments { get; set; } = new();

        public Dictionary<string, StoredValue> Values { get; set; } = new();

        public List<VersionRecord> Versions { get; set; } = new();

        public List<SharingLinkRecord> SharingLinks { get; set; } = new();

        internal string UIVersionLabel => (UIVersion / 512) + "." + (UIVersion % 512);
    }

    internal sealed class ListRecord
    {
        public Guid Id { get; set; }

        public Guid RootFolderId { get; set; }

        public string Title { get; set; }

        public int BaseTemplate { get; set; }

        public int BaseType { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastItemModifiedDate { get; set; }

        public bool Hidden { get; set; }

        public bool EnableVersioning { get; set; }

        public bool IsCatalog { get; set; }

        public bool HasUniqueRoleAssignments { get; set; }

        public List<RoleAssignmentRecord> RoleAssignments { get; set; } = new();

        public List<FieldRecord> Fields { get; set; } = new();

        public Dictionary<string, StoredValue> RootFolderProperties { get; set; } = new();

        public int NextItemId { get; set; } = 1;

        public List<ItemRecord> Items { get; set; } = new();
    }

    /// <summary>Reading and writing the records, one lock file per folder against other processes.</summary>
    internal static class SpStore
    {
        internal const string SiteFile = ".spsite.json";
        internal const string WebFile = ".spweb.json";
        internal const string ListFile = ".splist.json";
        private const string LockFile = ".splock";

        private static readonly object Sync = new object();

        [ThreadStatic]
        private static HashSet<string> _held;

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            DateParseHandling = DateParseHandling.None,
        };

        internal static bool IsStoreName(string name) =>
            name == SiteFile || name == WebFile || name == ListFile || name == LockFile || name.EndsWith(".sptmp", StringComparison.Ordinal);

        internal static T Read<T>(string path) where T : class
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(path), JsonSettings);
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        internal static void Write<T>(string path, T record)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".sptmp";
            System.IO.File.WriteAllText(temp, JsonConvert.SerializeObject(record, JsonSettings));
            System.IO.File.Move(temp, path, true);
        }

        /// <summary>Runs an action while holding the folder's lock, in this process and against others.</summary>
        internal static TResult Locked<TResult>(string folder, Func<TResult> action)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(folder);
                var lockPath = Path.GetFullPath(Path.Combine(folder, LockFile));
                _held ??= new HashSet<string>();
                if (_held.Contains(lockPath))
                {
                    return action();
                }

                FileStream handle = null;
                for (var attempt = 0; handle == null; attempt++)
                {
                    try
                    {
                        handle = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                    }
                    catch (IOException) when (attempt < 600)
                    {
                        Thread.Sleep(50);
                    }
                }

                using (handle)
                {
                    _held.Add(lockPath);
                    try
                    {
                        return action();
                    }
                    finally
                    {
                        _held.Remove(lockPath);
                    }
                }
            }
        }

        /// <summary>Reads a record, lets the action change it and writes it back, all under the folder's lock.</summary>
        internal static TResult Mutate<T, TResult>(string path, Func<T, TResult> action) where T : class
        {
            return Locked(Path.GetDirectoryName(path), () =>
            {
                var record = Read<T>(path) ?? throw new ServerException("The object at " + Path.GetDirectoryName(path) + " does not exist.", "System.IO.FileNotFoundException", -2147024894);
                var result = action(record);
                Write(path, record);
                return result;
            });
        }

        /// <summary>A fixed id for something that has no record of its own (a plain folder, a built-in field).</summary>
        internal static Guid StableId(string key)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(key.ToLowerInvariant()));
            return new Guid(hash);
        }

        internal static ServerException NotFound(string what) =>
            new ServerException(what + " does not exist.", "System.IO.FileNotFoundException", -2147024894);

        internal static ServerException ListNotFound(string title, string webUrl) =>
            new ServerException("List '" + title + "' does not exist at site with URL '" + webUrl + "'.", "System.ArgumentException", -2147024809);

        internal static ServerException ItemNotFound() =>
            new ServerException("Item does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
    }
}
