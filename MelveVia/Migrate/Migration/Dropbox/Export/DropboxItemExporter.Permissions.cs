using MelveVia.Migrate.Migration.Core;
using DropboxListFolderEntry = MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder.ListFolderEntry;

namespace MelveVia.Migrate.Migration.Dropbox.Export;

/// <summary>
/// The sharing half of the item exporter, for a Google destination.
/// </summary>
public partial class DropboxItemExporter
{
    /// <summary>
    /// Keeps the folder's members for the items below it to compare against; a folder that narrows
    /// its parent's sharing is exported with its inherited permissions disabled, and is kept apart
    /// from the cache's clean-up.
    /// </summary>
    private void HandleFolderPermissions(DropboxListFolderEntry item)
    {
        var analysis = _permissionCache!.AnalyzeFolderOnDemand(item);
        _permissionCache.StoreFolderSummary(item);
        if (!analysis.RequiresTransformation)
        {
            return;
        }

        Logger.Debug("HandleFolderPermissions — transformation needed, Id: {0}, Name: {1}, Reason: {2}", item.Id, item.Name, analysis.Reason);
        _document.InheritedPermissionsDisabled = true;
        _permissionCache.MarkExportedWithInheritedPermissionsDisabled(item.Id);
    }

    /// <summary>
    /// Records that a shared file's sharing goes beyond its folder's, and whether that folder was
    /// exported in this run; the file keeps its own access list.
    /// </summary>
    private void LogTransformationNeeded(DropboxListFolderEntry item, SqliteBackedDictionary<object> exportedIds)
    {
        var parentExported = !string.IsNullOrEmpty(item.ParentFolderId) && exportedIds.ContainsKey(item.ParentFolderId);
        Logger.Info("Shared file {0} ({1}) is shared beyond its folder {2} (folder exported: {3}); its own access list is kept",
            item.Name, item.Id, item.ParentFolderId, parentExported);
    }
}
