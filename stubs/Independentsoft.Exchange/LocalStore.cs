// Part of the stand-in for Independentsoft.Exchange (an Exchange Web Services client), which no
// registry serves. In place of an Exchange server, the Service keeps every mailbox where its Url
// points: a folder on this machine (file:///path or an absolute path). Each mailbox, and the public
// folders, get a folder of their own holding one JSON file per folder and per item, so that what one
// process writes another reads back.
using System.Text;
using Newtonsoft.Json;

namespace Independentsoft.Exchange
{
    internal sealed class LocalStore
    {
        internal const string PublicArea = "public";

        /// <summary>
        /// One process-wide lock shared by every store. It does not reach other processes, which
        /// see a file only once Write has moved it into place.
        /// </summary>
        private static readonly object Sync = new object();

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
        };

        // The well-known folders a new mailbox starts with: folder, parent, display name, folder class.
        private static readonly (StandardFolder Folder, StandardFolder? Parent, string Name, string Class)[] MailboxFolders =
        {
            (StandardFolder.MailboxRoot, null, "Root", null),
            (StandardFolder.IpmSubTree, StandardFolder.MailboxRoot, "Top of Information Store", "IPF.Note"),
            (StandardFolder.Inbox, StandardFolder.IpmSubTree, "Inbox", "IPF.Note"),
            (StandardFolder.Drafts, StandardFolder.IpmSubTree, "Drafts", "IPF.Note"),
            (StandardFolder.SentItems, StandardFolder.IpmSubTree, "Sent Items", "IPF.Note"),
            (StandardFolder.DeletedItems, StandardFolder.IpmSubTree, "Deleted Items", "IPF.Note"),
            (StandardFolder.Outbox, StandardFolder.IpmSubTree, "Outbox", "IPF.Note"),
            (StandardFolder.JunkEmail, StandardFolder.IpmSubTree, "Junk Email", "IPF.Note"),
            (StandardFolder.Archive, StandardFolder.IpmSubTree, "Archive", "IPF.Note"),
            (StandardFolder.Calendar, StandardFolder.IpmSubTree, "Calendar", "IPF.Appointment"),
            (StandardFolder.Contacts, StandardFolder.IpmSubTree, "Contacts", "IPF.Contact"),
            (StandardFolder.Tasks, StandardFolder.IpmSubTree, "Tasks", "IPF.Task"),
            (StandardFolder.Notes, StandardFolder.IpmSubTree, "Notes", "IPF.StickyNote"),
            (StandardFolder.RecoverableItemsRoot, StandardFolder.MailboxRoot, "Recoverable Items", null),
            (StandardFolder.RecoverableItemsDeletions, StandardFolder.RecoverableItemsRoot, "Deletions", null),
            (StandardFolder.ArchiveRoot, null, "Archive Root", null),
            (StandardFolder.ArchiveInbox, StandardFolder.ArchiveRoot, "Inbox", "IPF.Note"),
            (StandardFolder.ArchiveRecoverableItemsRoot, StandardFolder.ArchiveRoot, "Recoverable Items", null),
        };

        private readonly string _root;

        internal LocalStore(string url)
        {
            _root = ResolveRoot(url);
        }

        /// <summary>The folder a service URL names, or a connection failure when it names none on this machine.</summary>
        internal static string ResolveRoot(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
                {
                    return uri.LocalPath;
                }
                if (Path.IsPathRooted(url))
                {
                    return url;
                }
            }
            // Only file: URIs and rooted paths name a store. An empty value fails here, and so
            // does an http or https EWS address, which the library would send its requests to;
            // both give a ConnectFailure.
            throw new System.Net.WebException("The mailbox store '" + url + "' is not a folder on this machine (file:///path or an absolute path).", System.Net.WebExceptionStatus.ConnectFailure);
        }

        internal string Root => _root;

        // ---- ids ----

        internal static string MakeId(string area, string key, int index = 0)
        {
            // The id carries the area and key in readable form rather than being an opaque id from
            // a server. For example, area "x" and key "k" give the Base64 of "x\nk", and index 3
            // appends "\n3". Index 0 appends nothing, and TryParseId reads that back as 0.
            var text = area + "\n" + key + (index > 0 ? "\n" + index : string.Empty);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        internal static bool TryParseId(string id, out string area, out string key, out int index)
        {
            area = key = null;
            index = 0;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            try
            {
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String(id)).Split('\n');
                if (parts.Length < 2)
                {
                    return false;
                }
                area = parts[0];
                key = parts[1];
                if (parts.Length > 2)
                {
                    index = int.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Addresses are trimmed and lower-cased, so " A@X " and "a@x" open the same area.
        /// </summary>
        internal static string AreaOf(string mailbox) => string.IsNullOrEmpty(mailbox) ? null : mailbox.Trim().ToLowerInvariant();

        // ---- records ----

        internal sealed class FolderRecord
        {
            public string Key { get; set; }
            public string ParentKey { get; set; }
            public StandardFolder? WellKnown { get; set; }
            public DateTime Created { get; set; }
            public Folder Folder { get; set; }
        }

        internal sealed class ItemRecord
        {
            public string Key { get; set; }
            public string FolderKey { get; set; }
            public int Version { get; set; }
            public Item Item { get; set; }
        }

        internal T Locked<T>(Func<T> action)
        {
            lock (Sync)
            {
                return action();
            }
        }

        private string AreaPath(string area)
        {
            var name = new string(area.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray());
            return Path.Combine(_root, name);
        }

        internal bool AreaExists(string area) => Directory.Exists(Path.Combine(AreaPath(area), "folders"));

        internal IEnumerable<string> Mailboxes()
        {
            if (!Directory.Exists(_root))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetDirectories(_root)
                .Where(d => File.Exists(Path.Combine(d, "mailbox.txt")))
                .Select(d => File.ReadAllText(Path.Combine(d, "mailbox.txt")).Trim())
                .ToList();
        }

        /// <summary>Opens a mailbox (or the public folders), creating it with its well-known folders on first use.</summary>
        internal void EnsureArea(string area)
        {
            if (AreaExists(area))
            {
                return;
            }
            var path = AreaPath(area);
            Directory.CreateDirectory(Path.Combine(path, "folders"));
            Directory.CreateDirectory(Path.Combine(path, "items"));
            Directory.CreateDirectory(Path.Combine(path, "settings"));
            var created = DateTime.UtcNow;
            // The public folders get only a root and no mailbox.txt, so Mailboxes never lists
            // them.
            if (area == PublicArea)
            {
                Save(area, new FolderRecord { Key = Guid.NewGuid().ToString("N"), WellKnown = StandardFolder.PublicFoldersRoot, Created = created, Folder = new Folder("Public Folders") });
                return;
            }
            File.WriteAllText(Path.Combine(path, "mailbox.txt"), area);
            var keys = new Dictionary<StandardFolder, string>();
            foreach (var (folder, parent, name, folderClass) in MailboxFolders)
            {
                keys[folder] = Guid.NewGuid().ToString("N");
                // Each folder's Created is one tick later than the one before, so Folders, which
                // sorts by Created, returns them in table order. The parent-key lookup also needs
                // every parent's row to come earlier in the table.
                created = created.AddTicks(1);
                Save(area, new FolderRecord
                {
                    Key = keys[folder],
                    ParentKey = parent.HasValue ? keys[parent.Value] : null,
                    WellKnown = folder,
                    Created = created,
                    Folder = new Folder(name, folderClass),
                });
            }
        }

        internal IEnumerable<FolderRecord> Folders(string area)
        {
            var dir = Path.Combine(AreaPath(area), "folders");
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.json").Select(f => Read<FolderRecord>(f)).Where(r => r != null).OrderBy(r => r.Created).ToList()
                : new List<FolderRecord>();
        }

        internal FolderRecord Folder(string area, string key) => Read<FolderRecord>(Path.Combine(AreaPath(area), "folders", key + ".json"));

        internal FolderRecord WellKnown(string area, StandardFolder folder)
        {
            switch (folder)
            {
                case StandardFolder.MsgFolderRoot:
                    folder = StandardFolder.IpmSubTree;
                    break;
                case StandardFolder.Junk:
                    folder = StandardFolder.JunkEmail;
                    break;
                case StandardFolder.ArchiveMailboxRoot:
                    folder = StandardFolder.ArchiveRoot;
                    break;
                case StandardFolder.RootPublicMemoryImages:
                    folder = StandardFolder.MailboxRoot;
                    break;
            }
            return Folders(area).FirstOrDefault(r => r.WellKnown == folder);
        }

        internal IEnumerable<ItemRecord> Items(string area)
        {
            var dir = Path.Combine(AreaPath(area), "items");
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.json").Select(f => Read<ItemRecord>(f)).Where(r => r != null).OrderBy(r => r.Item.CreatedTime).ThenBy(r => r.Key).ToList()
                : new List<ItemRecord>();
        }

        internal ItemRecord Item(string area, string key) => Read<ItemRecord>(Path.Combine(AreaPath(area), "items", key + ".json"));

        internal void Save(string area, FolderRecord record) => Write(Path.Combine(AreaPath(area), "folders", record.Key + ".json"), record);

        internal void Save(string area, ItemRecord record) => Write(Path.Combine(AreaPath(area), "items", record.Key + ".json"), record);

        internal void Delete(string area, ItemRecord record) => File.Delete(Path.Combine(AreaPath(area), "items", record.Key + ".json"));

        /// <summary>A settings object of a mailbox (user configurations, rules, automatic replies, delegates).</summary>
        internal T Setting<T>(string area, string name) where T : class => Read<T>(Path.Combine(AreaPath(area), "settings", SafeName(name) + ".json"));

        internal void SaveSetting<T>(string area, string name, T value) => Write(Path.Combine(AreaPath(area), "settings", SafeName(name) + ".json"), value);

        /// <summary>Room lists: one text file per list under roomlists/, named by the list's address, one room address a line.</summary>
        internal IDictionary<string, List<string>> RoomLists()
        {
            var dir = Path.Combine(_root, "roomlists");
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir))
                {
                    result[Path.GetFileName(file)] = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                }
            }
            return result;
        }

        private static string SafeName(string name) => Convert.ToBase64String(Encoding.UTF8.GetBytes(name)).Replace('/', '_').Replace('+', '-');

        internal static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, typeof(T), JsonSettings), JsonSettings);

        private static T Read<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings) : null;
        }

        private static void Write<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A partly written file only ever exists under the temporary name. The move then
            // replaces any earlier file at the path.
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, JsonSettings));
            File.Move(temp, path, true);
        }
    }
}
