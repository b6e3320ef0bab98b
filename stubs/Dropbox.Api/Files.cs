// Stand-in for the Dropbox.Api package (not served): the file routes of a member client and their results, over
// the team's local folder (see DropboxClient.cs). Paths are "" or "/a/b" under the client's base folder, or
// "id:…" for any item of the team.
using System.Security.Cryptography;
using Dropbox.Api.Stone;

namespace Dropbox.Api.Files;

public class FilesUserRoutes
{
    private readonly DropboxClient _client;

    internal FilesUserRoutes(DropboxClient client)
    {
        _client = client;
    }

    /// <summary>
    /// The argument's flags are ignored here. HasExplicitSharedMembers is set on every file, where
    /// the service sets it only when includeHasExplicitSharedMembers is true. The root path ""
    /// gives folder metadata with an empty name, although the service does not support metadata for
    /// the root.
    /// </summary>
    public Task<Metadata> GetMetadataAsync(GetMetadataArg arg)
    {
        return Task.FromResult(ToMetadata(Resolve(arg.Path, true)));
    }

    public Task<ListFolderResult> ListFolderAsync(ListFolderArg arg)
    {
        var folder = Resolve(arg.Path, true);
        if (!Directory.Exists(folder))
        {
            throw new ApiException<LookupError>(LookupError.NotFolder, "path/not_folder/");
        }

        return Task.FromResult(Page(folder, arg.Recursive, 0, arg.Limit is > 0 ? (int)arg.Limit.Value : 2000));
    }

    public Task<ListFolderResult> ListFolderContinueAsync(ListFolderContinueArg arg)
    {
        // The cursor here is plain text: the recursion flag, the next offset, the page size and
        // the full folder path, separated by "|". Continuing lists the folder again and skips by
        // offset. Unlike the service's cursor, it reports no deletions or later changes, and
        // entries added or removed between pages shift what a page holds.
        var parts = (arg.Cursor ?? string.Empty).Split('|');
        if (parts.Length != 4 || !int.TryParse(parts[1], out var offset) || !int.TryParse(parts[2], out var limit))
        {
            // A bad cursor throws ApiException<string> here, where the SDK's route throws
            // ApiException<ListFolderContinueError>.
            throw new ApiException<string>("reset", "reset: the cursor is not valid");
        }

        return Task.FromResult(Page(parts[3], parts[0] == "r", offset, limit));
    }

    public Task<IDownloadResponse<FileMetadata>> DownloadAsync(DownloadArg arg)
    {
        var file = Resolve(arg.Path, true);
        if (!File.Exists(file))
        {
            throw new ApiException<LookupError>(LookupError.NotFile, "path/not_file/");
        }

        return Task.FromResult<IDownloadResponse<FileMetadata>>(new FileDownload<FileMetadata>((FileMetadata)ToMetadata(file), file));
    }

    /// <summary>Files of a local folder need no conversion: the export is the file itself.</summary>
    public Task<IDownloadResponse<ExportResult>> ExportAsync(ExportArg arg)
    {
        var file = Resolve(arg.Path, true);
        if (!File.Exists(file))
        {
            throw new ApiException<LookupError>(LookupError.NotFile, "path/not_file/");
        }

        var metadata = (FileMetadata)ToMetadata(file);
        // ExportAs is just the file's extension. The service exports only files that can't be
        // downloaded, converting them, and refuses other files as non-exportable.
        metadata.ExportInfo = new ExportInfo(Path.GetExtension(file).TrimStart('.'));
        return Task.FromResult<IDownloadResponse<ExportResult>>(new FileDownload<ExportResult>(new ExportResult(new ExportMetadata(metadata.Name, metadata.Size, metadata.ContentHash), metadata), file));
    }

    /// <summary>The full path of a Dropbox path; a missing item throws the lookup error not_found when mustExist.</summary>
    internal string Resolve(string path, bool mustExist)
    {
        string full;
        if (path != null && path.StartsWith("id:", StringComparison.Ordinal))
        {
            full = _client.Store.FindById(path);
        }
        else
        {
            // Dropbox paths ignore case: each part matches a name of any case.
            full = _client.BaseFolder;
            // Paths without a leading slash, such as "a/b", resolve here too, where the service
            // rejects them as malformed.
            foreach (var part in (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var exact = Path.Combine(full, part);
                full = File.Exists(exact) || Directory.Exists(exact) || !Directory.Exists(full)
                    ? exact
                    : Directory.EnumerateFileSystemEntries(full).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? exact;
            }

            full = Path.GetFullPath(full);
            if (!full.StartsWith(_client.Store.Root, StringComparison.Ordinal))
            {
                full = null;
            }
        }

        if (mustExist && (full == null || (!File.Exists(full) && !Directory.Exists(full))))
        {
            throw new ApiException<GetMetadataError>(new GetMetadataError(LookupError.NotFound), "path/not_found/");
        }

        return full;
    }

    private ListFolderResult Page(string folder, bool recursive, int offset, int limit)
    {
        var entries = Directory.EnumerateFileSystemEntries(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .OrderBy(p => p, StringComparer.Ordinal).ToList();
        var page = entries.Skip(offset).Take(limit).Select(ToMetadata).ToList();
        var next = offset + page.Count;
        return new ListFolderResult(page, $"{(recursive ? "r" : "n")}|{next}|{limit}|{folder}", next < entries.Count);
    }

    internal Metadata ToMetadata(string full)
    {
        var display = "/" + Path.GetRelativePath(_client.BaseFolder, full).Replace('\\', '/');
        if (display == "/.")
        {
            display = string.Empty;
        }

        var name = display.Length == 0 ? string.Empty : Path.GetFileName(full);
        var id = _client.Store.ItemId(full);
        // Team folders and folders with members are shared namespaces; a member's home is not.
        var ns = _client.Store.NamespaceOf(full);
        var parentFolder = Path.GetDirectoryName(full);
        var parent = parentFolder == null ? null : _client.Store.NamespaceOf(parentFolder);
        var parentShared = parent is { IsShared: true } ? parent.Id : null;
        if (Directory.Exists(full))
        {
            var sharedFolderId = ns is { IsShared: true } && ns.Folder == full ? ns.Id : null;
            var folderSharing = sharedFolderId == null && parentShared == null ? null : new FolderSharingInfo(parentShared, sharedFolderId);
            return new FolderMetadata(name, id, display.ToLowerInvariant(), display, sharedFolderId, parentShared) { SharingInfo = folderSharing };
        }

        var info = new FileInfo(full);
        return new FileMetadata(name, id, display.ToLowerInvariant(), display, (ulong)info.Length, info.LastWriteTimeUtc,
            info.LastWriteTimeUtc.Ticks.ToString("x"), ContentHash(full), parentShared)
        {
            SharingInfo = parentShared == null ? null : new FileSharingInfo(parentShared),
            HasExplicitSharedMembers = _client.Store.GrantsOf(full).Count > 0,
        };
    }

    /// <summary>Dropbox's content hash: SHA-256 over the SHA-256 of each 4 MiB block.</summary>
    private static string ContentHash(string file)
    {
        using var stream = File.OpenRead(file);
        using var all = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var block = new byte[4 * 1024 * 1024];
        int read;
        while ((read = ReadBlock(stream, block)) > 0)
        {
            all.AppendData(SHA256.HashData(block.AsSpan(0, read)));
        }

        return Convert.ToHexString(all.GetHashAndReset()).ToLowerInvariant();
    }

    private static int ReadBlock(Stream stream, byte[] block)
    {
        var total = 0;
        int read;
        while (total < block.Length && (read = stream.Read(block, total, block.Length - total)) > 0)
        {
            total += read;
        }

        return total;
    }
}

public abstract class Metadata
{
    protected Metadata(string name, string pathLower, string pathDisplay, string parentSharedFolderId)
    {
        Name = name;
        PathLower = pathLower;
        PathDisplay = pathDisplay;
        ParentSharedFolderId = parentSharedFolderId;
    }

    public string Name { get; }

    public string PathLower { get; }

    public string PathDisplay { get; }

    public string ParentSharedFolderId { get; }

    public bool IsFile => this is FileMetadata;

    public FileMetadata AsFile => this as FileMetadata;

    public bool IsFolder => this is FolderMetadata;

    public FolderMetadata AsFolder => this as FolderMetadata;

    /// <summary>
    /// Always false here, since this stub has no deleted metadata, while the service can return
    /// deleted entries when includeDeleted is true.
    /// </summary>
    public bool IsDeleted => false;
}

public class FileMetadata : Metadata
{
    public FileMetadata(string name, string id, string pathLower, string pathDisplay, ulong size, DateTime modified, string rev, string contentHash, string parentSharedFolderId)
        : base(name, pathLower, pathDisplay, parentSharedFolderId)
    {
        Id = id;
        Size = size;
        // Both times come from the file's last write time, where the service keeps the client's
        // time and its own upload time apart.
        ClientModified = modified;
        ServerModified = modified;
        Rev = rev;
        ContentHash = contentHash;
    }

    public string Id { get; }

    public ulong Size { get; }

    public DateTime ClientModified { get; }

    public DateTime ServerModified { get; }

    public string Rev { get; }

    public string ContentHash { get; }

    public bool IsDownloadable => true;

    /// <summary>True when the store records grants for the file itself.</summary>
    public bool? HasExplicitSharedMembers { get; internal init; }

    /// <summary>Set for a file inside a shared folder.</summary>
    public FileSharingInfo SharingInfo { get; internal init; }

    /// <summary>Set on the metadata of an export: the format it was exported as.</summary>
    public ExportInfo ExportInfo { get; internal set; }
}

public class FileSharingInfo
{
    public FileSharingInfo(string parentSharedFolderId)
    {
        ParentSharedFolderId = parentSharedFolderId;
    }

    public string ParentSharedFolderId { get; }

    public bool ReadOnly => false;
}

public class FolderSharingInfo
{
    public FolderSharingInfo(string parentSharedFolderId, string sharedFolderId)
    {
        ParentSharedFolderId = parentSharedFolderId;
        SharedFolderId = sharedFolderId;
    }

    public string ParentSharedFolderId { get; }

    public string SharedFolderId { get; }

    public bool ReadOnly => false;

    public bool NoAccess => false;
}

public class ExportInfo
{
    public ExportInfo(string exportAs)
    {
        ExportAs = exportAs;
    }

    public string ExportAs { get; }
}

public class FolderMetadata : Metadata
{
    public FolderMetadata(string name, string id, string pathLower, string pathDisplay, string sharedFolderId, string parentSharedFolderId)
        : base(name, pathLower, pathDisplay, parentSharedFolderId)
    {
        Id = id;
        SharedFolderId = sharedFolderId;
    }

    public string Id { get; }

    /// <summary>The namespace id when the folder is the top folder of a team folder or shared folder.</summary>
    public string SharedFolderId { get; }

    /// <summary>Set for a shared folder and the folders inside one.</summary>
    public FolderSharingInfo SharingInfo { get; internal init; }
}

public class GetMetadataArg
{
    public GetMetadataArg(string path, bool includeMediaInfo = false, bool includeDeleted = false, bool includeHasExplicitSharedMembers = false)
    {
        Path = path;
        IncludeMediaInfo = includeMediaInfo;
        IncludeDeleted = includeDeleted;
        IncludeHasExplicitSharedMembers = includeHasExplicitSharedMembers;
    }

    public string Path { get; }

    public bool IncludeMediaInfo { get; }

    public bool IncludeDeleted { get; }

    public bool IncludeHasExplicitSharedMembers { get; }
}

/// <summary>The folder to list; of the flags, only recursive and the page limit change what a local folder lists.</summary>
public class ListFolderArg
{
    public ListFolderArg(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false,
        bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true, uint? limit = null, object sharedLink = null,
        object includePropertyGroups = null, bool includeNonDownloadableFiles = true, bool extraFlag = false)
    {
        Path = path;
        Recursive = recursive;
        Limit = limit;
    }

    public string Path { get; }

    public bool Recursive { get; }

    public uint? Limit { get; }
}

public class ListFolderContinueArg
{
    public ListFolderContinueArg(string cursor)
    {
        Cursor = cursor;
    }

    public string Cursor { get; }
}

public class ListFolderResult
{
    public ListFolderResult(List<Metadata> entries, string cursor, bool hasMore)
    {
        Entries = entries;
        Cursor = cursor;
        HasMore = hasMore;
    }

    public List<Metadata> Entries { get; }

    public string Cursor { get; }

    public bool HasMore { get; }
}

public class DownloadArg
{
    public DownloadArg(string path)
    {
        Path = path;
    }

    public string Path { get; }
}

public class ExportArg
{
    public ExportArg(string path)
    {
        Path = path;
    }

    public string Path { get; }
}

public class ExportResult
{
    public ExportResult(ExportMetadata exportMetadata, FileMetadata fileMetadata)
    {
        ExportMetadata = exportMetadata;
        FileMetadata = fileMetadata;
    }

    public ExportMetadata ExportMetadata { get; }

    public FileMetadata FileMetadata { get; }
}

public class ExportMetadata
{
    public ExportMetadata(string name, ulong size, string exportHash)
    {
        Name = name;
        Size = size;
        ExportHash = exportHash;
    }

    public string Name { get; }

    public ulong Size { get; }

    /// <summary>The content hash of the exported bytes.</summary>
    public string ExportHash { get; }
}

/// <summary>The lookup part of a path error.</summary>
public class LookupError
{
    public static readonly LookupError NotFound = new("not_found");
    public static readonly LookupError NotFile = new("not_file");
    public static readonly LookupError NotFolder = new("not_folder");

    private readonly string _tag;

    private LookupError(string tag)
    {
        _tag = tag;
    }

    public bool IsNotFound => _tag == "not_found";

    public bool IsNotFile => _tag == "not_file";

    public bool IsNotFolder => _tag == "not_folder";

    public override string ToString() => _tag;
}

public class GetMetadataError
{
    public GetMetadataError(LookupError path)
    {
        AsPath = new PathLookup(path);
    }

    public bool IsPath => AsPath != null;

    public PathLookup AsPath { get; }

    public sealed class PathLookup
    {
        internal PathLookup(LookupError value)
        {
            Value = value;
        }

        public LookupError Value { get; }
    }
}

/// <summary>Carries a finished upload session; 030 keeps it with a chunked upload's result.</summary>
public class UploadSessionFinishArg
{
}
