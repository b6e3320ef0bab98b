// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: files and folders, found through their list item or by their server-relative URL. A library's
// files and folders are the real ones in the list's folder on this machine.
namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Folders and files are found lazily: a snapshot lookup resolves a server-relative URL to its
    /// web, list and item, and each change is queued on the context to run at ExecuteQuery. Only
    /// None is defined in this stub, while the library's CheckOutType also has Online and Offline.
    /// </summary>
    public enum CheckOutType
    {
        None = 2,
    }

    public class ResourcePath
    {
        private ResourcePath(string decodedUrl)
        {
            DecodedUrl = decodedUrl;
        }

        public string DecodedUrl { get; }

        public static ResourcePath FromDecodedUrl(string decodedUrl) => new ResourcePath(decodedUrl);
    }

    public class PropertyValues : ClientObject
    {
        private readonly Func<Dictionary<string, object>> _read;
        private Dictionary<string, object> _values;

        internal PropertyValues(ClientRuntimeContext context, Func<Dictionary<string, object>> read) : base(context)
        {
            _read = read;
        }

        public Dictionary<string, object> FieldValues
        {
            get
            {
                Touch();
                return _values;
            }
        }

        /// <summary>A value set here is written at the folder's next Update.</summary>
        public object this[string name]
        {
            get => FieldValues.TryGetValue(name, out var value) ? value : null;
            set
            {
                Pending[name] = value;
                if (_values != null)
                {
                    _values[name] = value;
                }
            }
        }

        internal Dictionary<string, object> Pending { get; } = new Dictionary<string, object>();

        internal override void Fetch() => _values = _read();
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }

        public byte[] Content { get; set; }

        public Stream ContentStream { get; set; }

        public bool Overwrite { get; set; }
    }

    /// <summary>The folders of a web: adding one makes its folder (and those above it) on this machine.</summary>
    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientRuntimeContext context) : base(context)
        {
        }

        public Folder Add(string url)
        {
            var serverRelative = SpServer.Normalize(url);
            Context.Enqueue(() =>
            {
                if (SpSites.FindWebContaining(Context.Server, serverRelative) == null)
                {
                    throw SpStore.NotFound("File Not Found. The folder " + serverRelative);
                }

                Directory.CreateDirectory(Context.Server.ToLocal(serverRelative));
            });
            return new Folder(Context, () => FolderSnapshot.ByUrl(Context, serverRelative));
        }
    }

    /// <summary>The files of a folder: adding one writes its content into the folder on this machine.</summary>
    public class FileCollection : ClientObjectCollection<File>
    {
        private readonly Folder _folder;

        internal FileCollection(ClientRuntimeContext context, Folder folder) : base(context)
        {
            _folder = folder;
        }

        public File Add(FileCreationInformation parameters)
        {
            string url = null;
            Context.Enqueue(() =>
            {
                url = parameters.Url.StartsWith("/", StringComparison.Ordinal)
                    ? SpServer.Normalize(parameters.Url)
                    : SpServer.Normalize(_folder.ServerRelativeUrl + "/" + parameters.Url);
                var path = Context.Server.ToLocal(url);
                if (!parameters.Overwrite && System.IO.File.Exists(path))
                {
                    throw new ServerException("A file with the name " + url + " already exists.", "Microsoft.SharePoint.SPException", -2130575257);
                }

                using var target = System.IO.File.Create(path);
                if (parameters.ContentStream != null)
                {
                    parameters.ContentStream.CopyTo(target);
                }
                else
                {
                    target.Write(parameters.Content ?? Array.Empty<byte>());
                }
            });
            return new File(Context, () => SpPaths.Resolve(Context.Server, url).Item is { Item.IsFolder: false } item
                ? item
                : throw SpStore.NotFound("File Not Found. The file " + url));
        }
    }

    /// <summary>A folder as read from the store: a list's root folder, a folder item, or a plain folder of a web.</summary>
    internal sealed class FolderSnapshot
    {
        internal string Url { get; init; }

        internal Guid UniqueId { get; init; }

        internal ItemSnapshot Item { get; init; }

        /// <summary>A list's root folder: the list, with no item.</summary>
        internal ItemSnapshot Root { get; init; }

        internal SpServer Server { get; init; }

        internal Dictionary<string, object> Properties { get; init; } = new Dictionary<string, object>();

        internal static FolderSnapshot OfList(ListLocation location, ListRecord list) => new FolderSnapshot
        {
            Url = location.RootUrl,
            UniqueId = list.RootFolderId,
            Root = new ItemSnapshot(location, list, null),
            Server = location.Web.Server,
            Properties = list.RootFolderProperties.ToDictionary(p => p.Key, p => p.Value?.ToValue()),
        };

        internal static FolderSnapshot OfItem(ItemSnapshot item) => new FolderSnapshot
        {
            Url = item.Url,
            UniqueId = item.Item.UniqueId,
            Item = item,
            Server = item.Location.Web.Server,
        };

        /// <summary>The folder at a server-relative URL, or a "not found" error.</summary>
        internal static FolderSnapshot ByUrl(ClientRuntimeContext context, string url)
        {
            url = SpServer.Normalize(url);
            var found = SpPaths.Resolve(context.Server, url);
            if (found.Item != null)
            {
                return found.Item.Item.IsFolder ? OfItem(found.Item) : throw SpStore.NotFound("File Not Found. The folder " + url);
            }

            if (found.List != null)
            {
                return OfList(found.List, SpLists.Read(found.List, false));
            }

            if (found.Web != null && found.Web.Url == url)
            {
                return new FolderSnapshot { Url = url, UniqueId = found.Web.Web().RootFolderId, Server = context.Server };
            }

            if (found.Web != null && Directory.Exists(context.Server.ToLocal(url)))
            {
                return new FolderSnapshot { Url = url, UniqueId = SpStore.StableId(context.Server.Authority + url), Server = context.Server };
            }

            throw SpStore.NotFound("File Not Found. The folder " + url);
        }
    }

    internal static class SpPaths
    {
        /// <summary>The web, the list and the item a server-relative URL falls in (each null where there is none).</summary>
        internal static (WebLocation Web, ListLocation List, ItemSnapshot Item) Resolve(SpServer server, string url)
        {
            url = SpServer.Normalize(url);
            var web = SpSites.FindWebContaining(server, url);
            if (web == null)
            {
                return (null, null, null);
            }

            var list = web.Web().Lists
                .Select(r => new ListLocation(web, r))
                .Where(l => url == l.RootUrl || url.StartsWith(l.RootUrl + "/", StringComparison.Ordinal))
                .OrderByDescending(l => l.RootUrl.Length)
                .FirstOrDefault();
            if (list == null || url == list.RootUrl)
            {
                return (web, list, null);
            }

            var relative = url.Substring(list.RootUrl.Length + 1);
            var item = SpLists.FindItem(list, i => i.Path == relative, l => SpLists.Read(l, false), l => SpLists.Read(l, true));
            return (web, list, item);
        }
    }

    public class Folder : ClientObject
    {
        private readonly Func<FolderSnapshot> _locate;
        private readonly ListItem _item;
        private FolderSnapshot _snapshot;
        private ListItem _listItemAllFields;
        private Folder _parentFolder;
        private PropertyValues _properties;
        private FileCollection _files;

        internal Folder(ClientRuntimeContext context, Func<FolderSnapshot> locate, ListItem item = null) : base(context)
        {
            _locate = locate;
            _item = item;
        }

        public Guid UniqueId => Snapshot.UniqueId;

        public string ServerRelativeUrl => Snapshot.Url;

        public ResourcePath ServerRelativePath => ResourcePath.FromDecodedUrl(Snapshot.Url);

        public string Name => SpSites.LeafName(Snapshot.Url);

        public ListItem ListItemAllFields => _item ?? Child(ref _listItemAllFields, () => new ListItem(Context, () => Snapshot.Item ?? Snapshot.Root, null));

        public Folder ParentFolder => Child(ref _parentFolder, () => new Folder(Context, () => FolderSnapshot.ByUrl(Context, SpSites.ParentUrl(Snapshot.Url))));

        public PropertyValues Properties => Child(ref _properties, () => new PropertyValues(Context, () => Snapshot.Properties));

        public FileCollection Files => Child(ref _files, () => new FileCollection(Context, this));

        private FolderSnapshot Snapshot
        {
            get
            {
                ThrowIfNull();
                return _snapshot;
            }
        }

        /// <summary>
        /// Sends the property values set since the last update, which only a list's root folder keeps here; with none,
        /// this checks the folder is there.
        /// </summary>
        public void Update()
        {
            var changes = new Dictionary<string, object>(_properties?.Pending ?? new Dictionary<string, object>());
            _properties?.Pending.Clear();
            Context.Enqueue(() =>
            {
                Reload();
                if (changes.Count == 0)
                {
                    return;
                }

                var found = SpPaths.Resolve(Context.Server, Snapshot.Url);
                // This stub refuses any folder other than a list's root folder with a
                // ServerException, whereas the library's Folder.Update also saves property values
                // set on other folders.
                if (found.List == null || found.Item != null)
                {
                    throw new ServerException("Only a list's root folder keeps properties.", "System.NotSupportedException", -2146233067);
                }

                found.List.Mutate(list =>
                {
                    foreach (var change in changes)
                    {
                        list.RootFolderProperties[change.Key] = StoredValue.From(change.Value);
                    }

                    return list.Id;
                });
                Reload();
            });
        }

        internal override void Fetch()
        {
            _snapshot = _locate();
            ServerObjectIsNull = _snapshot == null;
        }
    }

    public class File : ClientObject
    {
        private readonly Func<ItemSnapshot> _locate;
        private readonly ListItem _item;
        private ItemSnapshot _snapshot;
        private ListItem _listItemAllFields;
        private FileVersionCollection _versions;

        internal File(ClientRuntimeContext context, Func<ItemSnapshot> locate, ListItem item = null) : base(context)
        {
            _locate = locate;
            _item = item;
        }

        public Guid UniqueId => Snapshot.Item.UniqueId;

        public string ServerRelativeUrl => Snapshot.Url;

        public ResourcePath ServerRelativePath => ResourcePath.FromDecodedUrl(Snapshot.Url);

        public string Name => SpSites.LeafName(Snapshot.Url);

        public string Title => Snapshot.Item.Values.TryGetValue("Title", out var title) ? title?.ToValue()?.ToString() : null;

        public long Length => Snapshot.Item.Size;

        /// <summary>
        /// This stub always gives None, whatever the file, and only checks that the file exists;
        /// the library reports whether and how the file is checked out.
        /// </summary>
        public CheckOutType CheckOutType => Touched(CheckOutType.None);

        public string LinkingUrl => Touched(string.Empty);

        public string UIVersionLabel => Snapshot.Item.UIVersionLabel;

        public string CheckInComment => Snapshot.Item.CheckInComment ?? string.Empty;

        public ListItem ListItemAllFields => _item ?? Child(ref _listItemAllFields, () => new ListItem(Context, () => Snapshot, null));

        public FileVersionCollection Versions => Child(ref _versions, () => new FileVersionCollection(Context, () => Snapshot));

        private ItemSnapshot Snapshot
        {
            get
            {
                ThrowIfNull();
                return _snapshot;
            }
        }

        /// <summary>Sends the file's changes; the file has none of its own to send, so this checks it is there.</summary>
        public void Update() => Context.Enqueue(Reload);

        /// <summary>The file's content as it is at the next ExecuteQuery.</summary>
        public ClientResult<Stream> OpenBinaryStream()
        {
            var result = new ClientResult<Stream>();
            Context.Enqueue(() => result.Value = new MemoryStream(System.IO.File.ReadAllBytes(Context.Server.ToLocal(Snapshot.Url))));
            return result;
        }

        internal override void Fetch()
        {
            _snapshot = _locate();
            ServerObjectIsNull = _snapshot == null;
        }

        private T Touched<T>(T value)
        {
            ThrowIfNull();
            return value;
        }
    }

    public class FileVersion : ClientObject
    {
        private readonly VersionRecord _record;
        private readonly ItemSnapshot _file;
        private User _createdBy;

        internal FileVersion(ClientRuntimeContext context, ItemSnapshot file, VersionRecord record) : base(context)
        {
            _file = file;
            _record = record;
        }

        public string VersionLabel => _record.VersionLabel;

        public string CheckInComment => _record.CheckInComment;

        public DateTime Created => _record.Created;

        public int Size => (int)Math.Min(_record.Size, int.MaxValue);

        public User CreatedBy => Child(ref _createdBy, () => new User(Context, () => _file.Site.Value.Principals.FirstOrDefault(p => p.Id == _record.CreatedById)));
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        private readonly Func<ItemSnapshot> _file;

        internal FileVersionCollection(ClientRuntimeContext context, Func<ItemSnapshot> file) : base(context)
        {
            _file = file;
        }

        internal override IEnumerable<FileVersion> FetchItems()
        {
            var file = _file();
            return file.Item.Versions.Select(v => new FileVersion(Context, file, v)).ToList();
        }
    }
}
