// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: list items and their field values. A value is kept with its type (converted to the type of the
// list's field where the list has one), so that it reads back as it was written; the values SharePoint computes
// (ID, FileRef, Created, Author, versions…) come from the item's record and its file.
using System.Globalization;

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        File = 0,
        Folder = 1,
    }

    /// <summary>
    /// The real ListItemCreationInformation carries FolderUrl, LeafName and UnderlyingObjectType,
    /// but this one is empty and AddItem ignores it. So an added item is always a plain item at the
    /// list's root, never a folder or an item in a subfolder.
    /// </summary>
    public class ListItemCreationInformation
    {
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }

        /// <summary>
        /// The real FieldLookupValue exposes LookupValue publicly. Here it is internal, so code
        /// outside this assembly can only read LookupId, even from values returned in FieldValues.
        /// </summary>
        internal string LookupValue { get; set; }
    }

    /// <summary>
    /// The real FieldUserValue also has a static FromUser factory that takes a login name. This
    /// stub has none, so callers must set LookupId or pass an int or login string as the field
    /// value.
    /// </summary>
    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; set; }
    }

    public class FieldStringValues : ClientObject
    {
        private readonly ListItem _item;

        internal FieldStringValues(ClientRuntimeContext context, ListItem item) : base(context)
        {
            _item = item;
        }

        public Dictionary<string, string> FieldValues => _item.FieldValues.ToDictionary(v => v.Key, v => SpItems.Text(v.Value));

        public string this[string fieldName] => FieldValues.TryGetValue(fieldName, out var value) ? value : null;
    }

    public class ListItem : ClientObject
    {
        private readonly List _list;
        private readonly Dictionary<string, object> _pending = new Dictionary<string, object>();
        private Func<ItemSnapshot> _locate;
        private ItemSnapshot _snapshot;
        private Dictionary<string, object> _values;
        private File _file;
        private Folder _folder;
        private FieldStringValues _text;
        private RoleAssignmentCollection _roleAssignments;

        internal ListItem(ClientRuntimeContext context, Func<ItemSnapshot> locate, List list) : base(context)
        {
            _locate = locate;
            _list = list;
        }

        public int Id => Snapshot.Item.Id;

        public FileSystemObjectType FileSystemObjectType => Snapshot.Item.IsFolder ? FileSystemObjectType.Folder : FileSystemObjectType.File;

        public Dictionary<string, object> FieldValues
        {
            get
            {
                ThrowIfNull();
                return _values;
            }
        }

        public FieldStringValues FieldValuesAsText => Child(ref _text, () => new FieldStringValues(Context, this));

        public bool HasUniqueRoleAssignments => Snapshot.Item.HasUniqueRoleAssignments;

        public File File => Child(ref _file, () => new File(Context, () => Snapshot is { Item.IsFolder: false } file ? file : null, this));

        public Folder Folder => Child(ref _folder, () => new Folder(Context, () => Snapshot is { Item.IsFolder: true } folder ? FolderSnapshot.OfItem(folder) : null, this));

        public RoleAssignmentCollection RoleAssignments => Child(ref _roleAssignments, () => new RoleAssignmentCollection(Context,
            () => (Snapshot.Location.Web, SpSites.EffectiveAssignments(Snapshot.Location, Snapshot.List, Snapshot.Item))));

        public object this[string fieldName]
        {
            get => FieldValues.TryGetValue(fieldName, out var value) ? value : null;
            set
            {
                _pending[fieldName] = value;
                if (_values != null)
                {
                    _values[fieldName] = value;
                }
            }
        }

        internal ItemSnapshot Snapshot
        {
            get
            {
                ThrowIfNull();
                return _snapshot;
            }
        }

        /// <summary>Writes the values set since the last update, at the next ExecuteQuery.</summary>
        public void Update()
        {
            var changes = new Dictionary<string, object>(_pending);
            _pending.Clear();
            Context.Enqueue(() => Write(changes));
        }

        public void DeleteObject()
        {
            Context.Enqueue(() =>
            {
                var snapshot = Located();
                _list?.ThrowIfReadOnly();
                snapshot.Location.Mutate(list =>
                {
                    var item = list.Items.FirstOrDefault(i => i.Id == snapshot.Item.Id) ?? throw SpStore.ItemNotFound();
                    var path = Path.Combine(snapshot.Location.Dir, item.Path);
                    if (list.BaseType == 1 && item.IsFolder && Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else if (list.BaseType == 1 && System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }

                    list.Items.RemoveAll(i => i.Id == item.Id || i.Path.StartsWith(item.Path + "/", StringComparison.Ordinal));
                    list.LastItemModifiedDate = DateTime.UtcNow;
                    return 0;
                });
            });
        }

        /// <summary>Makes the item inherit its permissions again, dropping its own.</summary>
        public void ResetRoleInheritance()
        {
            Context.Enqueue(() =>
            {
                var snapshot = Located();
                snapshot.Location.Mutate(list =>
                {
                    var item = list.Items.FirstOrDefault(i => i.Id == snapshot.Item.Id) ?? throw SpStore.ItemNotFound();
                    item.HasUniqueRoleAssignments = false;
                    item.RoleAssignments.Clear();
                    return 0;
                });
                Invalidate();
            });
        }

        internal void Bind(Func<ItemSnapshot> locate)
        {
            _locate = locate;
            Invalidate();
        }

        internal void Preset(ItemSnapshot snapshot)
        {
            SetSnapshot(snapshot);
            MarkFetched();
        }

        internal override void Fetch()
        {
            if (_locate == null)
            {
                // Added but not yet sent: only what was set on it so far.
                _values = new Dictionary<string, object>(_pending);
                ServerObjectIsNull = null;
                return;
            }

            SetSnapshot(_locate());
        }

        private void SetSnapshot(ItemSnapshot snapshot)
        {
            _snapshot = snapshot;
            // A library's root folder has no item of its own; its fields are only the count of its files.
            ServerObjectIsNull = snapshot?.Item == null && snapshot?.List?.BaseType != 1;
            _values = snapshot?.Item != null ? SpItems.Values(snapshot)
                : ServerObjectIsNull == false ? new Dictionary<string, object> { ["SMTotalFileCount"] = SpItems.FileCount(snapshot.List, null) } : null;
            if (_values != null)
            {
                foreach (var change in _pending)
                {
                    _values[change.Key] = change.Value;
                }
            }
        }

        private ItemSnapshot Located() => (_locate ?? throw SpStore.ItemNotFound())() ?? throw SpStore.ItemNotFound();

        private void Write(Dictionary<string, object> changes)
        {
            var snapshot = Located();
            _list?.ThrowIfReadOnly();
            var userId = SpSites.CurrentUserId(Context, snapshot.Location.Web);
            var site = snapshot.Location.Web.Site();
            snapshot.Location.Mutate(list =>
            {
                var item = list.Items.FirstOrDefault(i => i.Id == snapshot.Item.Id) ?? throw SpStore.ItemNotFound();
                SpItems.Apply(list, item, changes, userId, site);
                return 0;
            });
            Invalidate();
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private readonly List _list;
        private readonly CamlQuery _query;

        internal ListItemCollection(ClientRuntimeContext context, List list, CamlQuery query) : base(context)
        {
            _list = list;
            _query = query;
        }

        public ListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        internal override IEnumerable<ListItem> FetchItems()
        {
            _list.Reload();
            var location = _list.Location;
            var list = _list.Record;
            var (items, next) = SpLists.Query(list, _query);
            ListItemCollectionPosition = next == null ? null : new ListItemCollectionPosition(Context, "Paged=TRUE&Offset=" + next.Value.ToString(CultureInfo.InvariantCulture));
            var site = new Lazy<SiteRecord>(() => location.Web.Site());
            var result = new List<ListItem>();
            foreach (var record in items)
            {
                var id = record.Id;
                var item = new ListItem(Context, () => SpLists.FindItem(location, i => i.Id == id, l => SpLists.Read(l, false), l => SpLists.Read(l, true)), _list);
                item.Preset(new ItemSnapshot(location, list, record, site));
                result.Add(item);
            }

            return result;
        }
    }

    internal static class SpItems
    {
        private static readonly HashSet<string> ReadOnlyFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ID", "UniqueId", "FileRef", "FileDirRef", "FSObjType", "_UIVersionString", "SMTotalFileStreamSize",
        };

        /// <summary>All of an item's values: what SharePoint computes, then what was written to it.</summary>
        internal static Dictionary<string, object> Values(ItemSnapshot snapshot)
        {
            var item = snapshot.Item;
            var list = snapshot.List;
            var url = snapshot.Location.ItemUrl(item);
            var values = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["ID"] = item.Id,
                ["UniqueId"] = item.UniqueId,
                ["ParentUniqueId"] = (item.Path.Contains('/') ? list.Items.FirstOrDefault(i => i.Path == item.Path.Substring(0, item.Path.LastIndexOf('/')))?.UniqueId : null) ?? list.RootFolderId,
                ["FileRef"] = url,
                ["FileDirRef"] = SpSites.ParentUrl(url),
                ["FileLeafRef"] = SpSites.LeafName(url),
                ["FSObjType"] = item.IsFolder ? "1" : "0",
                ["Created"] = item.Created,
                ["Modified"] = item.Modified,
                ["Author"] = User(snapshot, item.AuthorId),
                ["Editor"] = User(snapshot, item.EditorId),
                ["ContentType"] = item.IsFolder ? "Folder" : list.BaseType == 1 ? "Document" : "Item",
                ["_UIVersionString"] = item.UIVersionLabel,
            };
            if (list.BaseType == 1)
            {
                values["_CheckinComment"] = item.CheckInComment;
                if (!item.IsFolder)
                {
                    values["SMTotalFileStreamSize"] = item.Size;
                }
                else
                {
                    values["SMTotalFileCount"] = FileCount(list, item.Path);
                }
            }

            foreach (var stored in item.Values)
            {
                var value = stored.Value?.ToValue();
                values[stored.Key] = value is FieldUserValue user ? User(snapshot, user.LookupId) ?? user : value;
            }

            return values;
        }

        /// <summary>The number of files in a library's folder and its subfolders (the root's when the path is null).</summary>
        internal static FieldLookupValue FileCount(ListRecord list, string path) =>
            new FieldLookupValue { LookupId = list.Items.Count(i => !i.IsFolder && (path == null || i.Path.StartsWith(path + "/", StringComparison.Ordinal))) };

        /// <summary>One value of an item, as a query orders by it.</summary>
        internal static object Value(ListRecord list, ItemRecord item, string name) => name switch
        {
            "ID" => item.Id,
            "Created" => item.Created,
            "Modified" => item.Modified,
            "FileLeafRef" => item.Path.Substring(item.Path.LastIndexOf('/') + 1),
            "FileRef" => item.Path,
            "UniqueId" => item.UniqueId,
            _ => item.Values.TryGetValue(name, out var stored) ? stored?.ToValue() : null,
        };

        private static FieldUserValue User(ItemSnapshot snapshot, int principalId)
        {
            var principal = snapshot.Site.Value.Principals.FirstOrDefault(p => p.Id == principalId);
            return principal == null ? null : new FieldUserValue { LookupId = principal.Id, LookupValue = principal.Title, Email = principal.Email };
        }

        internal static string Text(object value) => value switch
        {
            null => null,
            FieldLookupValue lookup => lookup.LookupValue,
            bool flag => flag ? "Yes" : "No",
            DateTime date => date.ToString(CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            string[] many => string.Join(";", many),
            _ => value.ToString(),
        };

        /// <summary>Writes values to an item as an update does: it is modified now, by the user, as a new version.</summary>
        internal static void Apply(ListRecord list, ItemRecord item, Dictionary<string, object> changes, int userId, SiteRecord site)
        {
            if (list.EnableVersioning && !item.IsFolder)
            {
                item.Versions.Add(new VersionRecord { Id = item.UIVersion, VersionLabel = item.UIVersionLabel, CheckInComment = item.CheckInComment, Created = item.Modified, Size = item.Size, CreatedById = item.EditorId });
                item.UIVersion += 512;
            }

            var modified = DateTime.UtcNow;
            var editorId = userId;
            foreach (var (name, value) in changes)
            {
                if (ReadOnlyFields.Contains(name))
                {
                    throw new ServerException("Invalid data has been used to update the list item. The field you are trying to update may be read only.", "Microsoft.SharePoint.SPException", -2147352571);
                }

                var field = list.Fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.Ordinal));
                object converted;
                try
                {
                    converted = Convert(field?.TypeAsString, value, site);
                }
                catch (Exception exception) when (exception is FormatException or InvalidCastException or OverflowException)
                {
                    throw new ServerException("Invalid data has been used to update the list item. The field '" + name + "' cannot take the value " + value + ".", "Microsoft.SharePoint.SPException", -2147352571);
                }

                switch (name)
                {
                    case "Created" when converted is DateTime created:
                        item.Created = created;
                        break;
                    case "Modified" when converted is DateTime time:
                        modified = time;
                        break;
                    case "Author" when converted is FieldLookupValue author:
                        item.AuthorId = author.LookupId;
                        break;
                    case "Editor" when converted is FieldLookupValue editor:
                        editorId = editor.LookupId;
                        break;
                    case "_CheckinComment":
                        item.CheckInComment = value?.ToString();
                        break;
                    default:
                        if (converted == null)
                        {
                            item.Values.Remove(name);
                        }
                        else
                        {
                            item.Values[name] = StoredValue.From(converted);
                        }

                        break;
                }
            }

            item.Modified = modified;
            item.EditorId = editorId;
            list.LastItemModifiedDate = DateTime.UtcNow;
        }

        /// <summary>A value in the type of the field it goes to.</summary>
        private static object Convert(string fieldType, object value, SiteRecord site)
        {
            if (value == null || (value is string empty && empty.Length == 0 && fieldType is not (null or "Text" or "Note" or "Choice")))
            {
                return null;
            }

            var invariant = CultureInfo.InvariantCulture;
            switch (fieldType)
            {
                case "Text":
                case "Note":
                case "Choice":
                case "URL":
                    return value is string[] ? value : System.Convert.ToString(value, invariant);
                case "Number":
                case "Currency":
                    return System.Convert.ToDouble(value, invariant);
                case "Integer":
                case "Counter":
                    return System.Convert.ToInt32(value, invariant);
                case "Boolean":
                    return value is string text
                        ? text.Trim().ToLowerInvariant() switch { "1" or "true" or "yes" => true, "0" or "false" or "no" => false, _ => throw new FormatException() }
                        : System.Convert.ToBoolean(value, invariant);
                case "DateTime":
                {
                    var time = value is string date
                        ? DateTime.Parse(date, invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
                        : System.Convert.ToDateTime(value, invariant);
                    return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
                }

                case "User":
                    return value switch
                    {
                        FieldLookupValue lookup => lookup,
                        int id => new FieldUserValue { LookupId = id },
                        string login => SpSites.FindPrincipal(site, login) is { } principal ? new FieldUserValue { LookupId = principal.Id } : throw new FormatException(),
                        _ => throw new InvalidCastException(),
                    };
                case "Lookup":
                    return value switch
                    {
                        FieldLookupValue lookup => lookup,
                        int id => new FieldLookupValue { LookupId = id },
                        string id => new FieldLookupValue { LookupId = int.Parse(id, invariant) },
                        _ => throw new InvalidCastException(),
                    };
                default:
                    return value;
            }
        }
    }
}
