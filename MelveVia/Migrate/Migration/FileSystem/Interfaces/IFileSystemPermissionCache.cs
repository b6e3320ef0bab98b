using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.FileSystem.Models;

namespace MelveVia.Migrate.Migration.FileSystem.Interfaces;

/// <summary>
/// Interface for FileSystem-specific permission cache with on-demand pattern analysis capabilities
/// </summary>
public interface IFileSystemPermissionCache : IDisposable
{
    /// <summary>
    /// Performs on-demand pattern analysis for a specific folder when needed during task processing.
    /// Uses single-loop search through B-tree parent folders for efficiency.
    /// </summary>
    /// <param name="folderPath">Folder path that needs analysis</param>
    /// <param name="currentMemberEmails">Current folder member emails to check</param>
    /// <param name="hasDisabledInheritance">Whether current folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether current folder has deny ACEs</param>
    /// <returns>Transformation analysis for the specific folder</returns>
    TransformationAnalysis AnalyzeFolderOnDemand(
        string folderPath,
        List<string> currentMemberEmails,
        bool hasDisabledInheritance,
        bool hasDenyAces);

    /// <summary>
    /// Performs on-demand pattern analysis for a specific folder with role information.
    /// Role-aware version of AnalyzeFolderOnDemand that demotes roles during ACL matching.
    /// </summary>
    /// <param name="folderPath">Folder path that needs analysis</param>
    /// <param name="currentMemberEmails">Current folder member emails to check</param>
    /// <param name="currentMemberRoles">Current folder member roles (email -> role mapping) for demotion checking</param>
    /// <param name="hasDisabledInheritance">Whether current folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether current folder has deny ACEs</param>
    /// <returns>Transformation analysis for the specific folder</returns>
    TransformationAnalysis AnalyzeFolderOnDemandWithRoles(
        string folderPath,
        List<string> currentMemberEmails,
        Dictionary<string, int> currentMemberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces);

    /// <summary>
    /// Stores a folder summary during audit for later on-demand analysis.
    /// </summary>
    /// <param name="folderPath">Folder path</param>
    /// <param name="memberEmails">Folder member emails</param>
    /// <param name="hasDisabledInheritance">Whether folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether folder has deny ACEs (blocking inheritance)</param>
    void StoreFolderSummary(
        string folderPath,
        List<string> memberEmails,
        bool hasDisabledInheritance,
        bool hasDenyAces);

    /// <summary>
    /// Stores a folder summary with role-aware information during audit for later on-demand analysis.
    /// This method should be used when member roles are available for more accurate ACL matching.
    /// </summary>
    /// <param name="folderPath">Folder path</param>
    /// <param name="memberEmails">Folder member emails</param>
    /// <param name="memberRoles">Folder member roles mapping</param>
    /// <param name="hasDisabledInheritance">Whether folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether folder has deny ACEs (blocking inheritance)</param>
    void StoreFolderSummaryWithRoles(
        string folderPath,
        List<string> memberEmails,
        Dictionary<string, int> memberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces);

    /// <summary>
    /// Checks if a folder path has been analyzed and stored as a summary (B-tree node).
    /// </summary>
    /// <param name="folderPath">Folder path to check</param>
    /// <returns>True if folder has a summary in cache</returns>
    bool ContainsFolderSummary(string folderPath);

    /// <summary>
    /// Retrieves a stored folder summary by path.
    /// </summary>
    /// <param name="folderPath">Folder path to lookup</param>
    /// <returns>Folder summary if found, null otherwise</returns>
    FileSystemFolderPermissionSummary? GetFolderSummary(string folderPath);

    /// <summary>
    /// Performs on-demand pattern analysis for a specific file when needed during task processing.
    /// Uses single-loop search through B-tree parent folders for efficiency.
    /// </summary>
    /// <param name="filePath">File path that needs analysis</param>
    /// <param name="currentMemberEmails">Current file member emails to check</param>
    /// <param name="currentMemberRoles">Current member roles mapping</param>
    /// <param name="hasDisabledInheritance">Whether current file has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether current file has deny ACEs</param>
    /// <returns>Transformation analysis for the specific file</returns>
    TransformationAnalysis AnalyzeFileOnDemand(
        string filePath,
        List<string> currentMemberEmails,
        Dictionary<string, int> currentMemberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces);

    /// <summary>
    /// Marks a folder as exported with inherited permissions disabled, so contained files can inherit this information.
    /// </summary>
    /// <param name="folderPath">Folder path that was exported with disabled inheritance</param>
    void MarkExportedWithInheritedPermissionsDisabled(string folderPath);


    /// <summary>
    /// Makes decision if we should revert the Limited Access on Root flag to true
    /// </summary>
    /// <param name="folderPath">Folder Path we are analyzing</param>
    /// <param name="currentHasDenyAces">Does the Deny Aces flag get set for the root folder</param>
    /// <returns></returns>
    bool ShouldRevertLimitedAccess(string folderPath, bool currentHasDenyAces);
}
