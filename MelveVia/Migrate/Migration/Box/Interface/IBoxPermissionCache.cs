using System;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core.Models;

namespace MelveVia.Migrate.Migration.Box.Interface;

/// <summary>
/// Interface for Box permission cache operations.
/// Provides on-demand permission analysis for stateless transformation pipeline.
/// </summary>
public interface IBoxPermissionCache : IDisposable
{
    /// <summary>
    /// Analyzes Box object permissions on-demand without caching.
    /// This method enables stateless document transformation by performing real-time permission analysis.
    /// </summary>
    /// <param name="folder">Box folder to analyze</param>
    /// <param name="collaborations">Collection of Box collaborations/permissions</param>
    /// <returns>TransformationAnalysis with permission context for stateless transformation</returns>
    TransformationAnalysis AnalyzeFolderOnDemand(Models.BoxFolder folder, BoxCollection<BoxCollaboration> collaborations);
    /// <summary>
    /// Same as AnalyzeFolderOnDemand but for a single file, so files can be transformed without a
    /// cached summary of their own.
    /// </summary>
    TransformationAnalysis AnalyzeFileOnDemand(Models.BoxFile file, BoxCollection<BoxCollaboration> collaborations);

    /// <summary>
    /// Stores permission summary for a specific folder ID in cache.
    /// This is required for inheritance resolution when child items need to check parent folder summaries.
    /// </summary>
    /// <param name="folderId">Box folder ID to store summary for</param>
    /// <param name="collaborations">Collection of Box collaborations/permissions</param>
    void StoreFolderSummary(string folderId, BoxCollection<BoxCollaboration> collaborations);

    /// <summary>
    /// Initializes the cache with the root folder's permissions.
    /// This must be called before any folder processing begins to ensure proper inheritance resolution.
    /// </summary>
    /// <param name="rootCollaborations">Root folder's collaboration permissions from Box API</param>
    void InitializeRootFolderInCache(BoxCollection<BoxCollaboration> rootCollaborations);

    /// <summary>
    /// Determines if a permission summary exists for a specific folder.
    /// This method is critical for export processors to make export decisions.
    /// </summary>
    /// <param name="folderId">Folder ID to check</param>
    /// <returns>True if summary exists, false otherwise</returns>
    bool ContainsFolderSummary(string folderId);

    /// <summary>
    /// Retrieves the permission summary for a specific folder.
    /// This method is used for inheritance resolution in export processing.
    /// </summary>
    /// <param name="folderId">Folder ID to get summary for</param>
    /// <returns>BoxFolderPermissionSummary for the specified folder, or null if not cached</returns>
    BoxFolderPermissionSummary? GetFolderSummary(string folderId);

    /// <summary>
    /// Marks a folder that bypasses incremental cleanup (e.g. isExportedWithInheritedPermissionsDisabled folders).
    /// These folders should NOT be freed as they are consumed after the folder completes.
    /// </summary>
    void MarkExportedWithInheritedPermissionsDisabled(string folderId);
}
