using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

// The lock-file half of the Drive lock manager. GetPlatformLock retries it until it returns an id.
public partial class GoogleDriveLockManager
{
    /// <summary>
    /// Creates a lock file named lockTitle whose description is the document's original location,
    /// then lists every file of that name. The lock is held when this file is the only one, or the
    /// oldest of those that count: locks of the same document, and fresh locks of another document
    /// that share the name. Locks of another document older than three minutes are left over from
    /// a stopped run and are deleted. When another lock wins, this file is deleted and null is
    /// returned, so the caller waits and tries again.
    /// </summary>
    private string CreateLockItem(DriveService service, InternalDocument document, string userEmail, string lockTitle)
    {
        var description = document.OriginalLocation ?? string.Empty;
        var body = new File
        {
            Title = lockTitle,
            Description = description,
            MimeType = "text/plain"
        };
        var newFile = service.Files.Insert(body).ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
            ScopeMessageType.Unknown, null, "CreateLockItem");
        if (newFile == null)
        {
            return null;
        }

        var list = ListDistributedLockInfo(service, lockTitle);
        if (SingleResultInOrder(newFile, list, description))
        {
            return newFile.Id;
        }

        var contenders = new List<File>();
        foreach (var lockFile in list.Items)
        {
            var sameDocument = lockFile.Id == newFile.Id || string.Equals(lockFile.Description, description);
            if (sameDocument || !IsValidLock(newFile, lockFile, description))
            {
                contenders.Add(lockFile);
                continue;
            }

            logger.Trace("LOCK: removing stale lock {LockId} ({Description}) for {User}", lockFile.Id, lockFile.Description, userEmail);
            TryDeleteLockItem(service, lockFile.Id);
        }

        var winner = contenders
            .OrderBy(file => file.ModifiedDateDateTimeOffset ?? DateTimeOffset.MaxValue)
            .ThenBy(file => file.Id, StringComparer.Ordinal)
            .FirstOrDefault();
        if (winner == null || winner.Id == newFile.Id)
        {
            return newFile.Id;
        }

        TryDeleteLockItem(service, newFile.Id);
        return null;
    }

    private void TryDeleteLockItem(DriveService service, string fileId)
    {
        try
        {
            service.Files.Delete(fileId).ExecuteWithRetry(_configuration, null, ReturnBehaviour.Null, null, -1, null,
                ScopeMessageType.Unknown, null, "DeleteLockItem");
        }
        catch (Exception ex)
        {
            logger.Debug(ex, "LOCK: unable to delete lock item {FileId}", fileId);
        }
    }
}
