// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: lists, their fields and queries. The items of a document library follow the files and folders in
// its folder: new ones get an item when the list is read, vanished ones lose theirs, and a changed file gets a new
// version when versioning is on.
using System.Globalization;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only DocumentLibrary is defined here, while the real enum has many more, such as GenericList
    /// at 100.
    /// </summary>
    public enum ListTemplateType
    {
        DocumentLibrary = 101,
    }

    /// <summary>
    /// The real BaseType has more members, such as DiscussionBoard and Survey. This stub only knows
    /// the two kinds the list records use here.
    /// </summary>
    public enum BaseType
    {
        GenericList = 0,
        DocumentLibrary = 1,
    }

    /// <summary>
    /// Only AddFieldInternalNameHint is defined, while the real flags also include
    /// AddFieldToDefaultView and the content type options.
    /// </summary>
    [Flags]
    public enum AddFieldOptions
    {
        AddFieldInternalNameHint = 8,
    }

    /// <summary>
    /// The real ListCreationInformation also has Description, Url and other settings. This stub
    /// keeps only Title and TemplateType, so a new list's address comes from how the store names
    /// it, not from the caller.
    /// </summary>
    public class ListCreationInformation
    {
        public string Title { get; set; }

        public int TemplateType { get; set; }
    }

    public class List : ClientObject
    {
        private readonly Func<ListLocation> _locate;
        private readonly Func<ListLocation, ListRecord> _read;
        private readonly Func<ListLocation, ListRecord> _peek;
        private FieldCollection _fields;
        private Folder _rootFolder;
        private RoleAssignmentCollection _roleAssignments;
        private ListLocation _location;
        private ListRecord _record;
        private bool? _hidden;

        internal List(ClientRuntimeContext context, Func<ListLocation> locate, Func<ListLocation, ListRecord> read = null) : base(context)
        {
            _locate = locate;
            _read = read ?? (location => SpLists.Read(location, true));
            _peek = read ?? (location => SpLists.Read(location, false));
        }

        public Guid Id => Record.Id;

        public string Title => Record.Title;

        public DateTime Created => Record.Created;

        public int BaseTemplate => Record.BaseTemplate;

        public BaseType BaseType => (BaseType)Record.BaseType;

        public string EntityTypeName
        {
            get
            {
                var name = System.Xml.XmlConvert.EncodeName(Location.Reference.Url.Split('/').Last().Replace(" ", "_x0020_"));
                return Record.BaseType == 1 ? name : name + "List";
            }
        }

        public int ItemCount => Record.Items.Count;

        /// <summary>A value set here is written at the list's next Update.</summary>
        public bool Hidden
        {
            get => Record.Hidden;
            set => _hidden = value;
        }

        public DateTime LastItemModifiedDate => Record.Items.Select(i => i.Modified).Append(Record.LastItemModifiedDate).Max();

        public bool EnableVersioning => Record.EnableVersioning;

        public bool IsCatalog => Record.IsCatalog;

        public string SchemaXml => new XElement("List",
            new XAttribute("ID", "{" + Record.Id + "}"),
            new XAttribute("Title", Record.Title),
            new XAttribute("BaseType", Record.BaseType),
            new XAttribute("ServerTemplate", Record.BaseTemplate),
            new XElement("Fields", Record.Fields.Select(f => XElement.Parse(f.SchemaXml)))).ToString(SaveOptions.DisableFormatting);

        public FieldCollection Fields => Child(ref _fields, () => new FieldCollection(Context, () => Record.Fields, this));

        public Folder RootFolder => Child(ref _rootFolder, () => new Folder(Context, () => FolderSnapshot.OfList(Location, SpLists.Read(Location, false))));

        public RoleAssignmentCollection RoleAssignments => Child(ref _roleAssignments, () => new RoleAssignmentCollection(Context,
            () => (Location.Web, Record.HasUniqueRoleAssignments ? Record.RoleAssignments : SpSites.EffectiveAssignments(Location.Web))));

        internal ListLocation Location
        {
            get
            {
                Touch();
                return _location;
            }
        }

        internal ListRecord Record
        {
            get
            {
                Touch();
                return _record;
            }
        }

        internal bool IsUserInformationList { get; init; }

        public ListItem GetItemById(int id) => new ListItem(Context, () => SpLists.FindItem(Location, i => i.Id == id, _peek, _read), this);

        public ListItem GetItemById(string id) => GetItemById(int.Parse(id, CultureInfo.InvariantCulture));

        public ListItem GetItemByUniqueId(Guid uniqueId) => new ListItem(Context, () => SpLists.FindItem(Location, i => i.UniqueId == uniqueId, _peek, _read), this);

        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(Context, this, query);

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            var item = new ListItem(Context, null, this);
            var userId = 0;
            Context.Enqueue(() =>
            {
                ThrowIfReadOnly();
                userId = SpSites.CurrentUserId(Context, Location.Web);
                var id = Location.Mutate(list =>
                {
                    if (list.BaseType == 1)
                    {
                        throw new ServerException("To add an item to a document library, use SPFileCollection.Add()", "Microsoft.SharePoint.SPException", -2130575163);
                    }

                    var now = DateTime.UtcNow;
                    var record = new ItemRecord { Id = list.NextItemId++, UniqueId = Guid.NewGuid(), Created = now, Modified = now, AuthorId = userId, EditorId = userId };
                    record.Path = record.Id + "_.000";
                    list.Items.Add(record);
                    list.LastItemModifiedDate = now;
                    return record.Id;
                });
                item.Bind(() => SpLists.FindItem(Location, i => i.Id == id, _peek, _read));
            });
            return item;
        }

        public void Update()
        {
            var hidden = _hidden;
            _hidden = null;
            Context.Enqueue(() =>
            {
                ThrowIfReadOnly();
                Location.Mutate(list =>
                {
                    if (hidden.HasValue)
                    {
                        list.Hidden = hidden.Value;
                    }

                    return list.Id;
                });
                Reload();
            });
        }

        internal void ThrowIfReadOnly()
        {
            if (IsUserInformationList)
            {
                throw new ServerException("The user information list is kept from the site's users and is not written directly.", "System.NotSupportedException", -2146233067);
            }
        }

        internal override void Fetch()
        {
            _location = _locate();
            _record = _read(_location);
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web _web;

        internal ListCollection(ClientRuntimeContext context, Web web) : base(context)
        {
            _web = web;
        }

        public List GetById(Guid id) => new List(Context, () => SpLists.FindList(_web.Location, r => r.Id == id) ?? throw SpStore.ListNotFound(id.ToString(), _web.Location.AbsoluteUrl));

        public List GetByTitle(string title) => new List(Context, () =>
            SpLists.FindList(_web.Location, r => string.Equals(r.Title, title, StringComparison.OrdinalIgnoreCase)) ?? throw SpStore.ListNotFound(title, _web.Location.AbsoluteUrl));

        public List Add(ListCreationInformation parameters)
        {
            ListLocation created = null;
            var list = new List(Context, () => created ?? throw SpStore.ListNotFound(parameters.Title, _web.Location.AbsoluteUrl));
            Context.Enqueue(() => created = SpSites.CreateList(_web.Location, parameters.Title, parameters.TemplateType));
            return list;
        }

        internal override IEnumerable<List> FetchItems()
        {
            var web = _web.Location;
            foreach (var reference in web.Web().Lists)
            {
                var location = new ListLocation(web, reference);
                yield return new List(Context, () => location);
            }
        }
    }

    public class Field : ClientObject
    {
        private readonly Func<FieldRecord> _locate;
        private FieldRecord _record;

        internal Field(ClientRuntimeContext context, Func<FieldRecord> locate) : base(context)
        {
            _locate = locate;
        }

        public Guid Id => Record.Id;

        public string InternalName => Record.InternalName;

        /// <summary>
        /// In the real client object model StaticName is a field property of its own that can
        /// differ from InternalName. This stub always returns the internal name for both.
        /// </summary>
        public string StaticName => Record.InternalName;

        public string Title => Record.Title;

        private FieldRecord Record
        {
            get
            {
                Touch();
                return _record;
            }
        }

        internal override void Fetch() => _record = _locate();
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        private readonly Func<IEnumerable<FieldRecord>> _records;
        private readonly List _list;

        internal FieldCollection(ClientRuntimeContext context, Func<IEnumerable<FieldRecord>> records, List list) : base(context)
        {
            _records = records;
            _list = list;
        }

        /// <summary>
        /// The real method adds the field to the list's default view when addToDefaultView is true.
        /// This stub ignores that argument, and of the options it reads only the internal name
        /// hint.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            FieldRecord added = null;
            var field = new Field(Context, () => added ?? throw SpStore.NotFound("The field"));
            Context.Enqueue(() =>
            {
                _list.ThrowIfReadOnly();
                added = _list.Location.Mutate(list =>
                {
                    var record = SpSites.FieldFromXml(list.Id, schemaXml, options.HasFlag(AddFieldOptions.AddFieldInternalNameHint));
                    if (list.Fields.Any(f => f.Id == record.Id || string.Equals(f.InternalName, record.InternalName, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new ServerException("A duplicate field name \"" + record.InternalName + "\" was found.", "Microsoft.SharePoint.SPException", -2130575245);
                    }

                    list.Fields.Add(record);
                    return record;
                });
            });
            return field;
        }

        public Field GetByInternalNameOrTitle(string strName) => new Field(Context, () =>
            Records().FirstOrDefault(f => string.Equals(f.InternalName, strName, StringComparison.Ordinal))
            ?? Records().FirstOrDefault(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase))
            ?? throw new ServerException("Column '" + strName + "' does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809));

        internal override IEnumerable<Field> FetchItems() => Records().Select(r => new Field(Context, () => r)).ToList();

        private IEnumerable<FieldRecord> Records()
        {
            _list?.Invalidate();
            return _records();
        }
    }

    /// <summary>
    /// The real CamlQuery also has FolderServerRelativeUrl, DatesInUtc and the static
    /// CreateAllItemsQuery. This stub has none of them, so a query can't be scoped to a subfolder
    /// except through the View's Scope attribute.
    /// </summary>
    public class CamlQuery : ClientObject
    {
        public CamlQuery() : base(null)
        {
        }

        public string ViewXml { get; set; }

        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public class ListItemCollectionPosition : ClientObject
    {
        /// <summary>
        /// The real ListItemCollectionPosition has a public constructor and a public, settable
        /// PagingInfo. Here a position can only come from a query result, and its paging string
        /// can't be read or built by the caller.
        /// </summary>
        internal ListItemCollectionPosition(ClientRuntimeContext context, string pagingInfo) : base(context)
        {
            PagingInfo = pagingInfo;
        }

        internal string PagingInfo { get; }
    }

    /// <summary>A list and one of its items, as read from the store.</summary>
    internal sealed class ItemSnapshot
    {
        internal ItemSnapshot(ListLocation location, ListRecord list, ItemRecord item, Lazy<SiteRecord> site = null)
        {
            Location = location;
            List = list;
            Item = item;
            Site = site ?? new Lazy<SiteRecord>(() => location.Web.Site());
        }

        internal ListLocation Location { get; }

        internal ListRecord List { get; }

        internal ItemRecord Item { get; }

        /// <summary>The site's users and groups, read when an item's people are wanted.</summary>
        internal Lazy<SiteRecord> Site { get; }

        internal string Url => Item == null ? Location.RootUrl : Location.ItemUrl(Item);
    }

    internal static class SpLists
    {
        internal static ListLocation FindList(WebLocation web, Func<ListRef, bool> match)
        {
            var reference = web.Web().Lists.FirstOrDefault(match);
            return reference == null ? null : new ListLocation(web, reference);
        }

        /// <summary>Reads a list; for a document library, after taking in what changed in its folder.</summary>
        internal static ListRecord Read(ListLocation location, bool sync)
        {
            var list = SpStore.Read<ListRecord>(location.File) ?? throw SpStore.ListNotFound(location.Reference.Title, location.Web.AbsoluteUrl);
            if (!sync || list.BaseType != 1)
            {
                return list;
            }

            return SpStore.Locked(location.Dir, () =>
            {
                list = SpStore.Read<ListRecord>(location.File);
                if (Sync(location, list))
                {
                    SpStore.Write(location.File, list);
                }

                return list;
            });
        }

        /// <summary>The item that matches, looked for again after taking in the folder when it is missing or gone.</summary>
        internal static ItemSnapshot FindItem(ListLocation location, Func<ItemRecord, bool> match, Func<ListLocation, ListRecord> peek, Func<ListLocation, ListRecord> read)
        {
            var list = peek(location);
            var item = list.Items.FirstOrDefault(match);
            if (list.BaseType == 1 && (item == null || !Exists(location, item)))
            {
                list = read(location);
                item = list.Items.FirstOrDefault(match);
            }

            return new ItemSnapshot(location, list, item ?? throw SpStore.ItemNotFound());
        }

        private static bool Exists(ListLocation location, ItemRecord item)
        {
            var path = Path.Combine(location.Dir, item.Path);
            return item.IsFolder ? Directory.Exists(path) : System.IO.File.Exists(path);
        }

        private static bool Sync(ListLocation location, ListRecord list)
        {
            var changed = false;
            var byPath = list.Items.ToDictionary(i => i.Path, StringComparer.Ordinal);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var authorId = 0;
            var pending = new Stack<string>();
            pending.Push(location.Dir);
            while (pending.Count > 0)
            {
                var dir = pending.Pop();
                foreach (var entry in Directory.EnumerateFileSystemEntries(dir).OrderBy(e => e, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(entry);
                    var isFolder = Directory.Exists(entry);
                    if (SpStore.IsStoreName(name) || (isFolder && (System.IO.File.Exists(Path.Combine(entry, SpStore.WebFile)) || System.IO.File.Exists(Path.Combine(entry, SpStore.ListFile)))))
                    {
                        continue;
                    }

                    var relative = Path.GetRelativePath(location.Dir, entry).Replace('\\', '/');
                    seen.Add(relative);
                    var written = isFolder ? Directory.GetLastWriteTimeUtc(entry) : System.IO.File.GetLastWriteTimeUtc(entry);
                    var size = isFolder ? 0 : new FileInfo(entry).Length;
                    if (!byPath.TryGetValue(relative, out var item))
                    {
                        if (authorId == 0)
                        {
                            authorId = SpSites.FindPrincipal(location.Web.Site(), SpSites.SystemLogin)?.Id ?? 0;
                        }

                        item = new ItemRecord
                        {
                            Id = list.NextItemId++,
                            UniqueId = Guid.NewGuid(),
                            Path = relative,
                            IsFolder = isFolder,
                            Created = isFolder ? Directory.GetCreationTimeUtc(entry) : System.IO.File.GetCreationTimeUtc(entry),
                            Modified = written,
                            FileTime = written,
                            AuthorId = authorId,
                            EditorId = authorId,
                            Size = size,
                        };
                        list.Items.Add(item);
                        byPath[relative] = item;
                        changed = true;
                    }
                    else if (!isFolder && (item.Size != size || item.FileTime != written))
                    {
                        if (list.EnableVersioning)
                        {
                            item.Versions.Add(new VersionRecord { Id = item.UIVersion, VersionLabel = item.UIVersionLabel, CheckInComment = item.CheckInComment, Created = item.Modified, Size = item.Size, CreatedById = item.EditorId });
                            item.UIVersion += 512;
                        }

                        item.Size = size;
                        item.Modified = item.FileTime = written;
                        changed = true;
                    }

                    if (isFolder)
                    {
                        pending.Push(entry);
                    }
                }
            }

            changed |= list.Items.RemoveAll(i => !seen.Contains(i.Path)) > 0;
            return changed;
        }

        /// <summary>The list's user information: one item a user or group of the site.</summary>
        internal static ListRecord UserInformation(ListLocation location)
        {
            var site = location.Web.Site();
            var list = new ListRecord
            {
                Id = location.Reference.Id,
                RootFolderId = SpStore.StableId(site.Id + "/users/root"),
                Title = location.Reference.Title,
                BaseTemplate = 112,
                Hidden = true,
                IsCatalog = true,
                Created = site.Created,
                LastItemModifiedDate = site.Created,
            };
            foreach (var name in new[] { "ID", "Title", "Name", "EMail", "UserName", "IsSiteAdmin", "ContentType" })
            {
                list.Fields.Add(new FieldRecord { Id = SpStore.StableId("field:" + name), InternalName = name, Title = name, TypeAsString = name == "IsSiteAdmin" ? "Boolean" : "Text", BuiltIn = true, SchemaXml = new XElement("Field", new XAttribute("Name", name), new XAttribute("Type", "Text")).ToString() });
            }

            foreach (var principal in site.Principals)
            {
                var isGroup = principal.PrincipalType == (int)Utilities.PrincipalType.SharePointGroup;
                var item = new ItemRecord
                {
                    Id = principal.Id,
                    UniqueId = SpStore.StableId(site.Id + "/users/" + principal.Id),
                    Path = principal.Id + "_.000",
                    Created = site.Created,
                    Modified = site.Created,
                    AuthorId = site.OwnerId,
                    EditorId = site.OwnerId,
                };
                item.Values["Name"] = StoredValue.From(principal.LoginName);
                item.Values["Title"] = StoredValue.From(principal.Title);
                item.Values["EMail"] = StoredValue.From(principal.Email);
                item.Values["UserName"] = StoredValue.From(principal.Email);
                item.Values["IsSiteAdmin"] = StoredValue.From(principal.IsSiteAdmin);
                item.Values["ContentType"] = StoredValue.From(isGroup ? "SharePointGroup" : "Person");
                list.Items.Add(item);
            }

            return list;
        }

        /// <summary>Which items a query returns, in its order, and from where the next page starts.</summary>
        internal static (List<ItemRecord> Items, int? Next) Query(ListRecord list, CamlQuery query)
        {
            var view = string.IsNullOrWhiteSpace(query?.ViewXml) ? new XElement("View") : XElement.Parse(query.ViewXml);
            var scope = (string)view.Attribute("Scope") ?? string.Empty;
            var queryElement = view.Element("Query");
            if (queryElement?.Element("Where") != null)
            {
                throw new NotSupportedException("CAML <Where> conditions are not supported by this stand-in.");
            }

            IEnumerable<ItemRecord> items = list.Items;
            items = scope switch
            {
                "Recursive" => items.Where(i => !i.IsFolder),
                "RecursiveAll" => items,
                "FilesOnly" => items.Where(i => !i.IsFolder && !i.Path.Contains('/')),
                _ => items.Where(i => !i.Path.Contains('/')),
            };

            var ordered = items.OrderBy(i => 0);
            foreach (var fieldRef in queryElement?.Element("OrderBy")?.Elements("FieldRef") ?? Enumerable.Empty<XElement>())
            {
                var name = (string)fieldRef.Attribute("Name");
                var descending = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                Func<ItemRecord, object> key = i => SpItems.Value(list, i, name);
                ordered = descending ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
            }

            var all = ordered.ThenBy(i => i.Id).ToList();
            var offset = 0;
            if (query?.ListItemCollectionPosition?.PagingInfo is { } paging)
            {
                var part = paging.Split('&').FirstOrDefault(p => p.StartsWith("Offset=", StringComparison.Ordinal));
                offset = part == null ? 0 : int.Parse(part.Substring(7), CultureInfo.InvariantCulture);
            }

            var limit = int.TryParse((string)view.Element("RowLimit"), out var rows) && rows > 0 ? rows : int.MaxValue;
            var page = all.Skip(offset).Take(limit).ToList();
            int? next = offset + page.Count < all.Count ? offset + page.Count : null;
            return (page, next);
        }

        private sealed class ValueComparer : IComparer<object>
        {
            internal static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                if (x.GetType() == y.GetType() && x is IComparable comparable)
                {
                    return comparable.CompareTo(y);
                }

                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.Ordinal);
            }
        }
    }
}
