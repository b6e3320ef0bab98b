/*
 * Declares the backup restore document processor: it sets folder names and permissions from an
 * ID-keyed mapping, saves and processes documents and chat attachments, and records per-item
 * errors.
 */
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage.Export;

namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreDocumentProcessor
{
    /// <summary>
    /// The permission analyzer is optional and defaults to null.
    /// </summary>
    void SetPermissionsAndFolderNames(
        IDictionary<string, BackupItemMapping> foldersMapping,
        InternalDocument rootFolder,
        PermissionAnalyzer permissionAnalyzer = null);

    /// <summary>
    /// Takes a parent ID and a set of processed IDs along with the mapping.
    /// </summary>
    void FixDocumentPermissions(
        IDictionary<string, BackupItemMapping> foldersMapping,
        BackupItemMapping item,
        string parentId,
        HashSet<string> processedIds);

    bool SaveDocument(InternalDocument document, bool allowUpdate);

    void ProcessDocument(InternalDocument document);

    void ProcessChatAttachment(InternalDocument document);

    /// <summary>
    /// The retry argument is optional and defaults to null.
    /// </summary>
    void SaveDocumentItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null);

    void SaveChatAttachmentItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null);
}
