using System.Collections.Concurrent;
using System.Diagnostics;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.FileSystem.Models;
using MelveVia.Migrate.Migration.FileSystem.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem.Export;

/// <summary>
/// FileSystem-specific permission cache with two-phase on-demand analysis.
/// Extends the base file system cache with summary and analysis capabilities.
/// </summary>
public partial class FileSystemPermissionCache : FileSystemCacheBase, IFileSystemPermissionCache
{
#if FILESYSTEM_MEMORY_SUMMARIES
    /// <summary>
    /// The 'new' modifier hides the base class Logger, so entries written from this class carry
    /// this class's name rather than the base class name.
    /// </summary>
    private static new readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #region Summary Cache (Phase 1)

    /// <summary>
    /// Cache for folder permission summaries (minimal hash storage).
    /// </summary>
    private readonly ConcurrentDictionary<string, FileSystemFolderPermissionSummary> folderSummaryCache;

    #endregion

    /// <summary>
    /// Constructor for FileSystemPermissionCache.
    /// </summary>
    public FileSystemPermissionCache() : base()
    {
        folderSummaryCache = new ConcurrentDictionary<string, FileSystemFolderPermissionSummary>();
        
        Logger.Info($"FileSystemPermissionCache initialized with summary cache");
    }

#endif

    #region On-Demand Pattern Analysis (Single Loop Search)

    /// <summary>
    /// Performs on-demand pattern analysis for a specific folder when needed during task processing.
    /// Uses single-loop search through B-tree parent folders for efficiency.
    /// </summary>
    /// <param name="folderPath">Folder path that needs analysis</param>
    /// <param name="currentMemberEmails">Current folder member emails to check</param>
    /// <param name="hasDisabledInheritance">Whether current folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether current folder has deny ACEs</param>
    /// <returns>Transformation analysis for the specific folder</returns>
    public TransformationAnalysis AnalyzeFolderOnDemand(
        string folderPath,
        List<string> currentMemberEmails,
        bool hasDisabledInheritance,
        bool hasDenyAces)
    {
        try
        {
            // Check if folder already has analysis in compromised cache
            if (CompromisedItems.TryGetValue(folderPath, out var existingCompromised))
            {
                Logger.Trace($"Using cached compromised analysis for folder: {folderPath}");
                return existingCompromised.TransformationAnalysis;
            }

            // Single-loop search through all summaries
            var match = FindBestSummaryMatch(folderSummaryCache, folderPath);
            
            if (match != null)
            {
                Logger.Debug($"FOUND_PARENT_MATCH for '{folderPath}' based on parent '{match.FolderPath}' (Depth: {match.Depth}, Path Length: {match.Length})");
                return CreateAnalysisFromSummary(folderPath, currentMemberEmails, match, hasDisabledInheritance, hasDenyAces, isFile: false);
            }

            // No pattern found - create minimal analysis
            Logger.Debug($"No pattern found for folder '{folderPath}', creating minimal analysis");
            // When no summary applies, a minimal analysis is returned rather than null, so callers
            // always receive an analysis object.
            return CreateMinimalAnalysis(folderPath, isFile: false);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error during on-demand folder analysis for '{folderPath}'");
            // Any exception also ends in a minimal analysis and is only logged. Callers cannot
            // tell a failure from a path that simply had no matching summary.
            return CreateMinimalAnalysis(folderPath, isFile: false);
        }
    }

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
    public TransformationAnalysis AnalyzeFolderOnDemandWithRoles(
        string folderPath,
        List<string> currentMemberEmails,
        Dictionary<string, int> currentMemberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces)
    {
        try
        {
            // Check if folder already has analysis in compromised cache
            if (CompromisedItems.TryGetValue(folderPath, out var existingCompromised))
            {
                Logger.Trace($"Using cached compromised analysis for folder: {folderPath}");
                return existingCompromised.TransformationAnalysis;
            }

            // Single-loop search through all summaries
            var match = FindBestSummaryMatch(folderSummaryCache, folderPath);
            
            if (match != null)
            {
                Logger.Debug($"FOUND_PARENT_MATCH_WITH_ROLES for '{folderPath}' based on parent '{match.FolderPath}' (Depth: {match.Depth}, Path Length: {match.Length})");
                // This is the same lookup as AnalyzeFolderOnDemand. The only difference is that
                // the member roles are passed on to the role-aware analysis builder.
                return CreateAnalysisFromSummaryWithRoles(folderPath, currentMemberEmails, currentMemberRoles, match, hasDisabledInheritance, hasDenyAces, isFile: false);
            }

            // No pattern found - create minimal analysis
            Logger.Debug($"No pattern found for folder '{folderPath}', creating minimal analysis");
            return CreateMinimalAnalysis(folderPath, isFile: false);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error during role-aware on-demand folder analysis for '{folderPath}'");
            return CreateMinimalAnalysis(folderPath, isFile: false);
        }
    }

#if FILESYSTEM_MEMORY_SUMMARIES
    /// <summary>
    /// Stores a folder summary during audit for later on-demand analysis.
    /// </summary>
    /// <param name="folderPath">Folder path</param>
    /// <param name="memberEmails">Folder member emails</param>
    /// <param name="hasDisabledInheritance">Whether folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether folder has deny ACEs (blocking inheritance)</param>
    public void StoreFolderSummary(
        string folderPath,
        List<string> memberEmails,
        bool hasDisabledInheritance,
        bool hasDenyAces)
    {
        // Count and NamesHash come from the emails alone. NamesSignature here is computed from
        // emails only, while StoreFolderSummaryWithRoles builds it from emails and roles, so the
        // two store paths produce different signatures for the same members.
        var summary = new FileSystemFolderPermissionSummary
        {
            FolderPath = folderPath,
            Count = memberEmails.Count,
            NamesHash = FileSystemFolderPermissionSummary.ComputeMemberHash(memberEmails),
            NamesSignature = FileSystemFolderPermissionSummary.ComputeMemberSignature(memberEmails),
            HasDisabledInheritance = hasDisabledInheritance,
            HasDenyAces = hasDenyAces
        };

        // Get depth from cached folder data if available
        if (FoldersData.TryGetValue(folderPath, out var folderData))
        {
            summary.Depth = folderData.Depth;
        }

        // The indexer overwrites silently, so storing the same path again replaces the earlier
        // summary and the last writer wins.
        folderSummaryCache[folderPath] = summary;
        
        Logger.Trace($"Stored folder summary for '{folderPath}': {summary.Count} members, hash={summary.NamesHash}, depth={summary.Depth}, hasDisabledInheritance={hasDisabledInheritance}, hasDenyAces={hasDenyAces}");
    }

    /// <summary>
    /// Stores a folder summary during audit with role information for role-aware hash computation.
    /// </summary>
    /// <param name="folderPath">Folder path</param>
    /// <param name="memberEmails">Folder member emails</param>
    /// <param name="memberRoles">Folder member roles (email -> role mapping)</param>
    /// <param name="hasDisabledInheritance">Whether folder has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether folder has deny ACEs (blocking inheritance)</param>
    public void StoreFolderSummaryWithRoles(
        string folderPath,
        List<string> memberEmails,
        Dictionary<string, int> memberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces)
    {
        var summary = new FileSystemFolderPermissionSummary
        {
            FolderPath = folderPath,
            Count = memberEmails.Count,
            NamesHash = FileSystemFolderPermissionSummary.ComputeMemberHash(memberEmails),
            NamesSignature = FileSystemFolderPermissionSummary.ComputeMemberRoleSignature(memberEmails, memberRoles),
            HasDisabledInheritance = hasDisabledInheritance,
            HasDenyAces = hasDenyAces
        };

        // Get depth from cached folder data if available
        if (FoldersData.TryGetValue(folderPath, out var folderData))
        {
            summary.Depth = folderData.Depth;
        }

        folderSummaryCache[folderPath] = summary;
        
        Logger.Trace($"Stored role-aware folder summary for '{folderPath}': {summary.Count} members, hash={summary.NamesHash}, depth={summary.Depth}, hasDisabledInheritance={hasDisabledInheritance}, hasDenyAces={hasDenyAces}");
    }

    /// <summary>
    /// Checks if a folder path has been analyzed and stored as a summary (B-tree node).
    /// </summary>
    /// <param name="folderPath">Folder path to check</param>
    /// <returns>True if folder has a summary in cache</returns>
    public bool ContainsFolderSummary(string folderPath)
    {
        return folderSummaryCache.ContainsKey(folderPath);
    }

    /// <summary>
    /// Retrieves a stored folder summary by path.
    /// </summary>
    /// <param name="folderPath">Folder path to lookup</param>
    /// <returns>Folder summary if found, null otherwise</returns>
    public FileSystemFolderPermissionSummary? GetFolderSummary(string folderPath)
    {
        // When the key is missing, TryGetValue leaves summary at its default, so null is returned.
        folderSummaryCache.TryGetValue(folderPath, out var summary);
        return summary;
    }

#endif
    #endregion

    #region File On-Demand Analysis

    /// <summary>
    /// Performs on-demand analysis for a specific file when needed during task processing.
    /// Uses single-loop search through B-tree summaries for files, checking both file and directory levels.
    /// </summary>
    /// <param name="filePath">File path that needs analysis</param>
    /// <param name="currentMemberEmails">Current file member emails to check</param>
    /// <param name="currentMemberRoles">Current member roles mapping</param>
    /// <param name="hasDisabledInheritance">Whether current file has disabled inheritance</param>
    /// <param name="hasDenyAces">Whether current file has deny ACEs</param>
    /// <returns>Transformation analysis for the specific file</returns>
    public TransformationAnalysis AnalyzeFileOnDemand(
        string filePath,
        List<string> currentMemberEmails,
        Dictionary<string, int> currentMemberRoles,
        bool hasDisabledInheritance,
        bool hasDenyAces)
    {
        var sw = Stopwatch.StartNew();
        
        try
        {
            // Check if file already has analysis in compromised cache
            if (CompromisedItems.TryGetValue(filePath, out var existingCompromised))
            {
                Logger.Debug($"Using cached compromised analysis for file: {filePath}");
                return existingCompromised.TransformationAnalysis;
            }

            // Single-loop search through folder summaries using role-aware logic
            var bestMatch = FindBestSummaryMatch(folderSummaryCache, filePath);

            if (bestMatch != null)
            {                
                Logger.Debug($"FOUND_PARENT_MATCH_WITH_ROLES for file '{filePath}' based on parent '{bestMatch.FolderPath}' (Depth: {bestMatch.Depth}, Path Length: {bestMatch.Length})");
                
                return CreateAnalysisFromSummaryWithRoles(
                    resourcePath: filePath,
                    currentMemberEmails: currentMemberEmails,
                    currentMemberRoles: currentMemberRoles,
                    summary: bestMatch,
                    hasDisabledInheritance: hasDisabledInheritance,
                    hasDenyAces: hasDenyAces,
                    isFile: true
                );
            }

            // No pattern found - create minimal analysis
            Logger.Trace($"No pattern found for file '{filePath}', creating minimal analysis");
            return CreateMinimalAnalysis(filePath, isFile: true);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error during on-demand file analysis for '{filePath}'");
            return CreateMinimalAnalysis(filePath, isFile: true);
        }
        finally
        {
            sw.Stop();
            // Only calls taking longer than 10 ms are logged, and only at Debug level. This runs
            // in finally, so cache hits and failures are timed as well.
            if (sw.ElapsedMilliseconds > 10)
            {
                Logger.Debug($"Slow file on-demand analysis for '{filePath}': {sw.Elapsed.TotalMilliseconds:F3}ms");
            }
        }
    }

#if FILESYSTEM_MEMORY_SUMMARIES
    /// <summary>
    /// Marks a folder as exported with inherited permissions disabled, so contained files can inherit this information.
    /// </summary>
    /// <param name="folderPath">Folder path that was exported with disabled inheritance</param>
    public void MarkExportedWithInheritedPermissionsDisabled(string folderPath)
    {
        // Only folders already in FoldersData are marked. An unknown path is logged as a warning
        // and otherwise ignored, with no entry created and no exception thrown.
        if (FoldersData.TryGetValue(folderPath, out var folderData))
        {
            // Both flags are always set together. Nothing in this method clears
            // HasLimitedAccessOnRoot, so any later change to it is left to callers.
            folderData.HasInheritedPermissionsDisabled = true;
            folderData.HasLimitedAccessOnRoot = true;
            Logger.Debug($"Marked folder '{folderPath}' as exported with inherited permissions disabled, LIMITED ACCESS ON ROOT ENABLED");
        }
        else
        {
            Logger.Warn($"Attempted to mark folder '{folderPath}' as exported with inherited permissions disabled, but folder not found in cache");
        }
    }

#endif

    /// <summary>
    /// Makes decision if we should revert the Limited Access on Root flag to true
    /// </summary>
    /// <param name="folderPath">Folder Path we are analyzing</param>
    /// <param name="currentHasDenyAces">Does the Deny Aces flag get set for the root folder</param>
    /// <returns></returns>
    public bool ShouldRevertLimitedAccess(
        string folderPath,
        bool currentHasDenyAces)
    {
        // First try the standard B-tree lookup
        var summary = FindBestSummaryMatch(folderSummaryCache, folderPath);

        // A stored summary for this exact path wins over the search above. It suppresses the
        // revert unless both the caller's flag and the stored flag report deny ACEs. For example,
        // currentHasDenyAces=true with a stored HasDenyAces=false returns false here, and only
        // true/true falls through to the search result.
        if (folderSummaryCache.TryGetValue(folderPath, out var currentSummaryfolderSummaryCache) && (!currentHasDenyAces || !currentSummaryfolderSummaryCache.HasDenyAces))
        {
            Logger.Debug($"Skip revert flag because direct match found and contains no Deny Aces: {folderPath}");
            return false;
        }
            
        // When a direct summary exists and either deny flag is false, the method returns false
        // before this line. Otherwise the answer comes from the closest stored summary for the
        // path, which can be an ancestor, so a deny ACE recorded on a parent makes the method
        // return true. With no summary found at all, null compares unequal to true and the result
        // is false.
        return summary?.HasDenyAces == true;
    }

    #endregion
}
