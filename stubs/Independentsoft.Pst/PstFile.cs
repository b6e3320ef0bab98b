// Stand-in for Independentsoft.Pst (an Outlook .pst reader), which no registry serves. Reading the
// items of a real PST file is beyond any served package, so this is a plain stand-in: PstFile
// checks that the file is a PST file (it starts with "!BDN") and gives the folder tree the product's
// code walks, a root holding the mailbox root, with no items in it. The code then runs over the
// items these folders hold, which are none. Only the members the code uses are here.
using System.Text;

namespace Independentsoft.Pst
{
    public class PstFile : IDisposable
    {
        private readonly Dictionary<long, Folder> _folders = new Dictionary<long, Folder>();

        public PstFile(string path) : this(path, Encoding.UTF8)
        {
        }

        public PstFile(string path, Encoding encoding)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var magic = new byte[4];
                if (stream.Read(magic, 0, 4) != 4 || Encoding.ASCII.GetString(magic) != "!BDN")
                {
                    throw new InvalidDataException("'" + path + "' is not a PST file.");
                }
            }
            Encoding = encoding;
            Root = Add(new Folder(this, 1, 0, string.Empty, null));
            MailboxRoot = Add(new Folder(this, 2, Root.Id, "Top of Personal Folders", "IPF.Note"));
        }

        public Encoding Encoding { get; }

        public Folder Root { get; }

        public Folder MailboxRoot { get; }

        public Folder GetFolder(long id)
        {
            return _folders.TryGetValue(id, out var folder) ? folder : throw new ArgumentException("The PST file has no folder " + id + ".", nameof(id));
        }

        internal IEnumerable<Folder> Children(long parentId) => _folders.Values.Where(f => f.ParentId == parentId && f.Id != parentId);

        private Folder Add(Folder folder)
        {
            _folders[folder.Id] = folder;
            return folder;
        }

        public void Dispose()
        {
        }
    }

    public class Folder
    {
        private readonly PstFile _file;
        private readonly List<Item> _items = new List<Item>();

        internal Folder(PstFile file, long id, long parentId, string displayName, string containerClass)
        {
            _file = file;
            Id = id;
            ParentId = parentId;
            DisplayName = displayName;
            ContainerClass = containerClass;
        }

        public long Id { get; }

        public long ParentId { get; }

        public string DisplayName { get; }

        public string ContainerClass { get; }

        public int ItemCount => _items.Count;

        public int ChildrenCount => _items.Count;

        public bool HasSubFolders => _file.Children(Id).Any();

        public IList<Folder> GetFolders() => GetFolders(false);

        /// <summary>The subfolders, and with recursive their subfolders too.</summary>
        public IList<Folder> GetFolders(bool recursive)
        {
            var result = new List<Folder>();
            foreach (var child in _file.Children(Id))
            {
                result.Add(child);
                if (recursive)
                {
                    result.AddRange(child.GetFolders(true));
                }
            }
            return result;
        }

        public IList<Item> GetItems() => _items.ToList();

        /// <summary>The items from index start up to, not including, end.</summary>
        public IList<Item> GetItems(int start, int end) => _items.Skip(start).Take(Math.Max(0, end - start)).ToList();

        public IList<Item> GetItems(int start, int end, bool loadAttachments) => GetItems(start, end);
    }
}
