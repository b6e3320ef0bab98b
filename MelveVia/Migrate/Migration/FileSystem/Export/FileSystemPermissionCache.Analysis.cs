using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.FileSystem.Models;

namespace MelveVia.Migrate.Migration.FileSystem.Export;

/// <summary>
/// The analysis the on-demand methods run against the stored folder summaries: an item is
/// compared with the closest folder above it that has a summary. A Google Drive item inherits
/// every member of its parent folder, so an item that lacks some of them, holds a lower role, has
/// its inheritance broken or carries deny entries needs its sharing transformed.
/// </summary>
public partial class FileSystemPermissionCache
{
    private IDictionary<string, FileSystemFolderPermissionSummary> folderSummaryCache => _folderCache;

    /// <summary>
    /// The summary of the closest folder above path (its parent first, then up to the root), or
    /// null when none of them has one. Both path separators are understood.
    /// </summary>
    internal static FileSystemFolderPermissionSummary? FindBestSummaryMatch(IDictionary<string, FileSystemFolderPermissionSummary> summaries, string path)
    {
        string current = path?.TrimEnd('\\', '/') ?? string.Empty;
        while (true)
        {
            int separator = current.LastIndexOfAny(new[] { '\\', '/' });
            if (separator <= 0)
            {
                return null;
            }

            current = current.Substring(0, separator);
            // A root such as "C:" or "\\server\share" is looked up with and without its separator.
            if (summaries.TryGetValue(current, out var summary) || summaries.TryGetValue(current + path![separator], out summary))
            {
                return summary;
            }
        }
    }

    private TransformationAnalysis CreateMinimalAnalysis(string resourcePath, bool isFile)
    {
        return new TransformationAnalysis
        {
            RequiresTransformation = false,
            Reason = isFile ? "No parent folder permissions to compare" : "No parent folder permissions to compare for folder"
        };
    }

    private TransformationAnalysis CreateAnalysisFromSummary(string resourcePath, List<string> currentMemberEmails,
        FileSystemFolderPermissionSummary summary, bool hasDisabledInheritance, bool hasDenyAces, bool isFile)
    {
        return CreateAnalysisFromSummaryWithRoles(resourcePath, currentMemberEmails, null, summary, hasDisabledInheritance, hasDenyAces, isFile);
    }

    /// <summary>
    /// Members of the parent that the item lacks are removed members (with the parent's role);
    /// members whose role on the item is lower than on the parent are downgraded. Without roles
    /// for the item, no member counts as downgraded.
    /// </summary>
    private TransformationAnalysis CreateAnalysisFromSummaryWithRoles(string resourcePath, List<string> currentMemberEmails,
        Dictionary<string, int>? currentMemberRoles, FileSystemFolderPermissionSummary summary, bool hasDisabledInheritance,
        bool hasDenyAces, bool isFile)
    {
        var current = new HashSet<string>(currentMemberEmails ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
        var analysis = new TransformationAnalysis { ParentUniqueId = summary.FolderPath };

        foreach (string member in summary.DirectMemberEmails)
        {
            if (!current.Contains(member))
            {
                analysis.RemovedMembers.Add(member);
                if (summary.MemberRoles.TryGetValue(member, out int role))
                {
                    analysis.RemovedMemberRoles[member] = role;
                }
            }
            else if (currentMemberRoles != null && summary.MemberRoles.TryGetValue(member, out int parentRole)
                     && currentMemberRoles.TryGetValue(member, out int currentRole) && currentRole < parentRole)
            {
                analysis.DowngradedRoleMembers.Add(member);
            }
        }

        var reasons = new List<string>();
        if (hasDisabledInheritance)
        {
            reasons.Add("inheritance disabled");
        }
        if (hasDenyAces)
        {
            reasons.Add("deny entries");
        }
        if (analysis.RemovedMembers.Count > 0)
        {
            reasons.Add($"{analysis.RemovedMembers.Count} parent members removed");
        }
        if (analysis.DowngradedRoleMembers.Count > 0)
        {
            reasons.Add($"{analysis.DowngradedRoleMembers.Count} parent members downgraded");
        }

        analysis.RequiresTransformation = reasons.Count > 0;
        analysis.Reason = analysis.RequiresTransformation
            ? $"{(isFile ? "File" : "Folder")} narrower than '{summary.FolderPath}': {string.Join(", ", reasons)}"
            : string.Empty;

        if (analysis.RequiresTransformation)
        {
            CompromisedItems[resourcePath] = new CompromisedItem(resourcePath, analysis);
        }

        return analysis;
    }
}
