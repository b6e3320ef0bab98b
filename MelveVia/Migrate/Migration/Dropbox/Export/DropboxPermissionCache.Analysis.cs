/*
 * Keeps a permission summary for each exported folder and compares folders and files against those
 * summaries when asked. StoreFolderSummary records a folder's direct members, groups and their
 * roles under the folder's id. The two Analyze methods look up the parent's summary through
 * ParentSummary. They return a TransformationAnalysis listing who is dropped or downgraded
 * (folders) or who gains access (files). A parent's summary must be stored before its children are
 * analysed; otherwise the comparison falls back to the team folder root summary, or to none.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Dropbox.Models;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

namespace MelveVia.Migrate.Migration.Dropbox.Export
{
    /// <summary>
    /// The summaries of exported folders and the on-demand analysis against them. An item is
    /// compared with its parent folder's summary, or the team folder's root summary when the
    /// parent has none. A folder that does not inherit its parent's access and leaves out some of
    /// its members, or gives them a lower role, narrows the sharing; a file shared with someone its
    /// folder is not shared with, or with a higher role, widens it. Either needs its sharing
    /// transformed on a Google destination, where an item inherits its folder's sharing.
    /// </summary>
    public partial class DropboxPermissionCache
    {
        /// <summary>
        /// Key of the summary used when an item has no parent id or its parent has no stored
        /// summary; the fallback only finds something if a summary was stored under this id.
        /// </summary>
        private const string TeamFolderRoot = "TeamFolder_ROOT";

        public void StoreFolderSummary(DropboxListFolder.ListFolderEntry folder)
        {
            // Read before the overwrite so that the ExportedWithInheritedPermissionsDisabled flag
            // survives a re-store; every other field is rebuilt from the entry.
            var existing = GetFolderSummary(folder.Id);
            _folderSummaries[folder.Id] = new FolderPermissionSummary
            {
                FolderId = folder.Id,
                DirectMemberEmails = ExtractMemberEmailsFromEntry(folder).ToList(),
                MemberRoles = BuildMemberRoles(folder),
                DirectGroupNames = ExtractGroupNamesFromEntry(folder).ToList(),
                GroupRoles = BuildGroupRoles(folder),
                IsInherit = folder.IsInherit,
                IsTeamFolder = folder.IsTeamFolder,
                ExportedWithInheritedPermissionsDisabled = existing?.ExportedWithInheritedPermissionsDisabled ?? false
            };
        }

        public TransformationAnalysis AnalyzeFolderOnDemand(DropboxListFolder.ListFolderEntry currentFolder)
        {
            var parent = ParentSummary(currentFolder);
            var analysis = new TransformationAnalysis { ParentUniqueId = parent?.FolderId ?? string.Empty };
            // An inheriting folder keeps all of its parent's access, so nothing narrows; the
            // analysis returns with RequiresTransformation left at its default and an empty
            // reason.
            if (parent == null || currentFolder.IsInherit)
            {
                analysis.Reason = parent == null ? "No parent folder permissions to compare for folder" : string.Empty;
                return analysis;
            }

            var roles = BuildMemberRoles(currentFolder);
            foreach (var member in parent.DirectMemberEmails)
            {
                // A parent member with no role entry gets role 0. Roles compare as numbers, a
                // larger one meaning more access: parent a→2, b→1 against folder a→1 puts a in
                // DowngradedRoleMembers and b in RemovedMembers with role 1.
                parent.MemberRoles.TryGetValue(member, out var parentRole);
                if (!roles.TryGetValue(member, out var role))
                {
                    analysis.RemovedMembers.Add(member);
                    analysis.RemovedMemberRoles[member] = parentRole;
                }
                else if (role < parentRole)
                {
                    analysis.DowngradedRoleMembers.Add(member);
                }
            }

            var groups = BuildGroupRoles(currentFolder);
            // Groups are checked only for removal, not for a lower role, and members the folder
            // adds beyond its parent play no part here.
            foreach (var group in parent.DirectGroupNames.Where(g => !groups.ContainsKey(g)))
            {
                analysis.RemovedGroups.Add(group);
                analysis.RemovedGroupRoles[group] = parent.GroupRoles.TryGetValue(group, out var groupRole) ? groupRole : 0;
            }

            // The count includes removed groups as well as members; in the example above it is 2.
            var narrowed = analysis.RemovedMembers.Count + analysis.DowngradedRoleMembers.Count + analysis.RemovedGroups.Count;
            analysis.RequiresTransformation = narrowed > 0;
            analysis.Reason = analysis.RequiresTransformation
                ? $"{narrowed} members of the parent folder lose access or role on this folder"
                : string.Empty;
            return analysis;
        }

        public TransformationAnalysis AnalyzeFileOnDemand(DropboxListFolder.ListFolderEntry currentFile)
        {
            var parent = ParentSummary(currentFile);
            var analysis = new TransformationAnalysis { ParentUniqueId = parent?.FolderId ?? string.Empty };
            // Without a parent summary the parent counts as shared with nobody, so every member
            // and group of the file is reported as added.
            var parentRoles = parent?.MemberRoles ?? new Dictionary<string, int>();
            foreach (var member in BuildMemberRoles(currentFile))
            {
                // Parent a→1 against file a→2, c→1 adds both: a for the higher role, c for being
                // absent from the folder.
                if (!parentRoles.TryGetValue(member.Key, out var parentRole) || member.Value > parentRole)
                {
                    analysis.AddedMembers.Add(member.Key);
                    analysis.AddedMemberRoles[member.Key] = member.Value;
                }
            }

            var parentGroups = parent?.GroupRoles ?? new Dictionary<string, int>();
            foreach (var group in BuildGroupRoles(currentFile))
            {
                if (!parentGroups.TryGetValue(group.Key, out var parentRole) || group.Value > parentRole)
                {
                    analysis.AddedGroups.Add(group.Key);
                    analysis.AddedGroupRoles[group.Key] = group.Value;
                }
            }

            var widened = analysis.AddedMembers.Count + analysis.AddedGroups.Count;
            analysis.RequiresTransformation = widened > 0;
            analysis.Reason = analysis.RequiresTransformation
                ? $"{widened} members have access to this file beyond its folder"
                : string.Empty;
            return analysis;
        }

        private FolderPermissionSummary ParentSummary(DropboxListFolder.ListFolderEntry entry)
        {
            // Falls back to the root summary both when the parent id is empty and when nothing is
            // stored under it; null when neither exists.
            return (string.IsNullOrEmpty(entry.ParentFolderId) ? null : GetFolderSummary(entry.ParentFolderId))
                   ?? GetFolderSummary(TeamFolderRoot);
        }
    }
}
