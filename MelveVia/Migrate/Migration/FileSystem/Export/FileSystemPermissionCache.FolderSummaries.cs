using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.FileSystem.Interfaces;
using MelveVia.Migrate.Migration.FileSystem.Models;

namespace MelveVia.Migrate.Migration.FileSystem.Export;

/// <summary>
/// Manages caching of folder permission summaries during export process that work best with many files and folders.
/// </summary>
public partial class FileSystemPermissionCache : IFileSystemPermissionCache, IDisposable
{
    private readonly GenericSqliteBackedDictionary<InternalBinaryValue, FileSystemFolderPermissionSummary> _folderCache;
    private static readonly Logger Logger = LogManager.GetLogger(nameof(FileSystemPermissionCache));

    public FileSystemPermissionCache(Configuration configuration, string userName,
        IDbAccessCreator? dbAccessCreator = null)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userName, nameof(userName));

        // There is one table per user name, so each user's export keeps its summaries apart. The
        // user name becomes part of the table name.
        var tableName = "TempFileSystemFolderCache_" + userName;
        var sqliteBackedDictionary = new SqliteBackedDictionary<FileSystemFolderPermissionSummary>(configuration, userName, tableName, false, dbAccessCreator);

        // Disable caching of dictionary for extended period of time, as summaries caching wants to track changes to sqlite storage in real time
        sqliteBackedDictionary.CacheSize = 0;
        // With a cache size of 0, every read goes to SQLite. Summaries read from this class
        // therefore reflect earlier writes immediately.
        _folderCache = sqliteBackedDictionary;

        Logger.Debug("Created FileSystemPermissionCache for user {0}", userName);
    }

    /// <summary>
    /// Store folder summary with filesystem object statistics
    /// </summary>
    /// <param name="folderPath">Full path to the folder</param>
    /// <param name="memberEmails">List of email addresses of principals with direct (non-inherited) permissions at the target</param>
    /// <param name="hasDisabledInheritance">Whether this folder has inheritance disabled</param>
    /// <param name="hasDenyAces">Whether this folder has explicit DENY ACEs</param>
    public void StoreFolderSummary(string folderPath, List<string> memberEmails, bool hasDisabledInheritance, bool hasDenyAces)
    {
        if (string.IsNullOrEmpty(folderPath))
            throw new ArgumentException("Folder path cannot be null or empty", nameof(folderPath));

        var summary = new FileSystemFolderPermissionSummary
        {
            FolderPath = folderPath,
            DirectMemberEmails = memberEmails ?? new List<string>(),
            HasDisabledInheritance = hasDisabledInheritance,
            HasDenyAces = hasDenyAces
        };

        // Add or update the summary directly (SqliteBackedDictionary handles storage-based addition)
        if (_folderCache.ContainsKey(folderPath))
        {
            _folderCache[folderPath] = summary;
            Logger.Trace("Updated folder summary for '{0}' with {1} direct members", folderPath, summary.DirectMemberEmails.Count);
        }
        else
        {
            _folderCache.Add(folderPath, summary);
            Logger.Trace("Added folder summary for '{0}' with {1} direct members", folderPath, summary.DirectMemberEmails.Count);
        }
    }

    /// <summary>
    /// Store folder summary with filesystem object statistics and principal ACE roles.
    /// </summary>
    /// <param name="folderPath">Full path to the folder</param>
    /// <param name="memberEmails">List of email addresses of principals with direct (non-inherited) permissions at the target</param>
    /// <param name="memberRoles">Dictionary mapping email address to ACE role</param>
    /// <param name="hasDisabledInheritance">Whether this folder has inheritance disabled</param>
    /// <param name="hasDenyAces">Whether this folder has explicit DENY ACEs</param>
    public void StoreFolderSummaryWithRoles(string folderPath, List<string> memberEmails, Dictionary<string, int> memberRoles, bool hasDisabledInheritance, bool hasDenyAces)
    {
        if (string.IsNullOrEmpty(folderPath))
            throw new ArgumentException("Folder path cannot be null or empty", nameof(folderPath));

        var summary = new FileSystemFolderPermissionSummary
        {
            FolderPath = folderPath,
            DirectMemberEmails = memberEmails ?? new List<string>(),
            MemberRoles = memberRoles ?? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase),
            HasDisabledInheritance = hasDisabledInheritance,
            HasDenyAces = hasDenyAces
        };

        // Add or update the summary directly (SqliteBackedDictionary handles storage-based addition)
        if (_folderCache.ContainsKey(folderPath))
        {
            _folderCache[folderPath] = summary;
            Logger.Trace("Updated folder summary for '{0}' with {1} direct members and {2} role entries", folderPath, summary.DirectMemberEmails.Count, summary.MemberRoles.Count);
        }
        else
        {
            _folderCache.Add(folderPath, summary);
            Logger.Trace("Added folder summary for '{0}' with {1} direct members and {2} role entries", folderPath, summary.DirectMemberEmails.Count, summary.MemberRoles.Count);
        }

        // Log role entries for debugging
        if (summary.MemberRoles.Any())
        {
            // Role values are cast to InternalBinaryPerms purely for the log text, so each stored
            // int must be a value of that enum.
            var roleDescriptions = string.Join(", ", summary.MemberRoles.Select(r => $"{r.Key}={FileSystemHelper.MapPermissionLevel((InternalBinaryPerms)r.Value)}"));
            Logger.Debug("Folder '{0}' member roles: {1}", folderPath, roleDescriptions);
        }
    }

    /// <summary>
    /// Mark that a folder has been exported WITH inheritance disabled.
    /// This is needed because when inheritance is disabled, child exports should include blocked permissions.
    /// </summary>
    public void MarkExportedWithInheritedPermissionsDisabled(string folderPath)
    {
        if (string.IsNullOrEmpty(folderPath))
            return;

        // The flag applies only to a folder that already has a stored summary. If none exists, the
        // call does nothing.
        if (_folderCache.TryGetValue(folderPath, out var summary))
        {
            summary.ExportedWithInheritedPermissionsDisabled = true;
            // The summary has to be written back, because with no in-memory cache, changing the
            // fetched object alone would not persist.
            _folderCache[folderPath] = summary;
            Logger.Debug("Marked folder '{0}' as exported with inheritance disabled", folderPath);
        }
    }

    public bool ContainsFolderSummary(string folderPath)
    {
        if (string.IsNullOrEmpty(folderPath))
            return false;

        return _folderCache.ContainsKey(folderPath);
    }

    /// <summary>
    /// Get folder summary for a given folder path
    /// </summary>
    /// <param name="folderPath">Full path to the folder</param>
    /// <returns>Folder summary with resolved member users or null if not found</returns>
    public FileSystemFolderPermissionSummary? GetFolderSummary(string folderPath)
    {
        // Unlike ContainsFolderSummary, an empty path throws here instead of reporting that
        // nothing was found.
        if (string.IsNullOrEmpty(folderPath))
            throw new ArgumentException("Folder path cannot be null or empty", nameof(folderPath));

        if (_folderCache.TryGetValue(folderPath, out var summary))
        {
            return summary;
        }

        return null;
    }

    public void Dispose()
    {
        _folderCache?.Dispose();
    }
}
