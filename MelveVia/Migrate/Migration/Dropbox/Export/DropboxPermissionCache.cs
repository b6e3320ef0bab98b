/*
 * Keeps one user's folder permission summaries in a SQLite-backed dictionary whose in-memory cache
 * size is set to zero, in a table named after that user. Private helpers turn a listed folder
 * entry's users and groups into case-insensitive name sets and role maps. When the same email or
 * group appears more than once, the highest role is kept, ranked lead 3, editor 2, reader 1 and
 * anything else 0. InitializeTeamFolderMembers stores a single root summary under a fixed key only
 * if none is there yet. Callers then look up summaries by folder ID, flag a stored folder as
 * exported with inherited permissions disabled, and dispose the cache to release the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models;
using DropboxListFolder = MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;
using DropboxListMembers = MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;
using NLog;

namespace MelveVia.Migrate.Migration.Dropbox.Export
{
    public partial class DropboxPermissionCache : IDropboxPermissionCache, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetLogger("DropboxPermissionCache");
        /// <summary>
        /// Summaries keyed by folder ID; the team folder's own summary lives under the fixed key
        /// "TeamFolder_ROOT" rather than a real folder ID.
        /// </summary>
        private readonly SqliteBackedDictionary<FolderPermissionSummary> _folderSummaries;

        /// <summary>
        /// Throws when configuration is null or userName is empty; dbAccessCreator may be null and
        /// is passed straight to the dictionary.
        /// </summary>
        public DropboxPermissionCache(Configuration configuration, string userName, IDbAccessCreator dbAccessCreator = null)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));

            // One table per user, so user name "u1" gives table "PermissionCache_u1" and different
            // users' summaries never share rows.
            string tableName = "PermissionCache_" + userName;

            var folderSummaries = new SqliteBackedDictionary<FolderPermissionSummary>(
                configuration,
                userName,
                tableName,
                true,
                dbAccessCreator);

            folderSummaries.CacheSize = 0; // Disable in-memory caching
            _folderSummaries = folderSummaries;

            _logger.Debug("Initialized DropboxPermissionCache for user {0} using warm folder summaries only", userName);
        }

        private HashSet<string> ExtractMemberEmailsFromEntry(DropboxListFolder.ListFolderEntry entry)
        {
            var memberEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (entry.Users != null)
            {
                foreach (var userDetail in entry.Users)
                {
                    var email = userDetail.User?.MemberEmail ?? userDetail.User?.TeamMemberId;
                    if (!string.IsNullOrEmpty(email))
                    {
                        memberEmails.Add(email);
                    }
                }
            }
            return memberEmails;
        }

        /// <summary>
        /// Keys users the same way as ExtractMemberEmailsFromEntry and keeps the strongest role per
        /// key, so a user listed first as reader (1) and then as editor (2) ends with 2, while
        /// editor followed by reader stays at 2.
        /// </summary>
        private Dictionary<string, int> BuildMemberRoles(DropboxListFolder.ListFolderEntry entry)
        {
            var memberRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (entry.Users != null)
            {
                foreach (var userDetail in entry.Users)
                {
                    var email = userDetail.User?.MemberEmail ?? userDetail.User?.TeamMemberId;
                    if (!string.IsNullOrEmpty(email))
                    {
                        var role = AccessTypeToInt(userDetail.AccessType?.Tag);
                        if (!memberRoles.TryGetValue(email, out var existingRole) || role > existingRole)
                        {
                            memberRoles[email] = role;
                        }
                    }
                }
            }
            return memberRoles;
        }

        /// <summary>
        /// Null Groups or groups without a name are skipped, and names differing only in case count
        /// once.
        /// </summary>
        private HashSet<string> ExtractGroupNamesFromEntry(DropboxListFolder.ListFolderEntry entry)
        {
            var groupNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (entry.Groups != null)
            {
                foreach (var groupDetail in entry.Groups)
                {
                    var groupName = groupDetail.Group?.GroupName;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        groupNames.Add(groupName);
                    }
                }
            }
            return groupNames;
        }

        /// <summary>
        /// Same highest-role-wins rule as BuildMemberRoles, applied to group names.
        /// </summary>
        private Dictionary<string, int> BuildGroupRoles(DropboxListFolder.ListFolderEntry entry)
        {
            var groupRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (entry.Groups != null)
            {
                foreach (var groupDetail in entry.Groups)
                {
                    var groupName = groupDetail.Group?.GroupName;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        var role = AccessTypeToInt(groupDetail.AccessType?.Tag);
                        if (!groupRoles.TryGetValue(groupName, out var existingRole) || role > existingRole)
                        {
                            groupRoles[groupName] = role;
                        }
                    }
                }
            }
            return groupRoles;
        }

        /// <summary>
        /// Matching is case-insensitive, so "Editor" gives 2; a null or empty tag gives 0 silently,
        /// while an unknown tag is logged and also gives 0, so it can never outrank a recognised
        /// role.
        /// </summary>
        private static int AccessTypeToInt(string? accessType)
        {
            if (string.IsNullOrEmpty(accessType)) return 0;
            switch (accessType.ToLowerInvariant())
            {
                case "lead":
                    return 3;
                case "editor":
                    return 2;
                case "reader":
                    return 1;
                default:
                    _logger.Warn("Unrecognized access type '{0}', treating as no access", accessType);
                    return 0;
            }
        }

        /// <summary>
        /// Reverse of AccessTypeToInt for log output; 0 reads as "none", and any value outside 0 to
        /// 3, such as 5, reads as "unknown(5)".
        /// </summary>
        private static string AccessTypeToString(int accessLevel)
        {
            return accessLevel switch
            {
                3 => "lead",
                2 => "editor",
                1 => "reader",
                0 => "none",
                _ => $"unknown({accessLevel})"
            };
        }

        private static string SerializeMembers(List<DropboxListMembers.UserDetail>? members)
        {
            if (members == null || members.Count == 0)
            {
                return "none";
            }

            var memberStrings = new List<string>();
            foreach (var userDetail in members)
            {
                var email = userDetail.User?.MemberEmail ?? userDetail.User?.TeamMemberId ?? "";
                var role = userDetail.AccessType?.Tag ?? "";
                memberStrings.Add($"{email}:{role}");
            }
            return string.Join(", ", memberStrings);
        }

        /// <summary>
        /// A null or empty ID is ignored without an error, unlike GetFolderSummary.
        /// </summary>
        public void MarkExportedWithInheritedPermissionsDisabled(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                return;
            }

            // Only folders that already have a summary are flagged; an unknown ID leaves the
            // dictionary unchanged.
            if (_folderSummaries.TryGetValue(folderId, out var summary))
            {
                summary.ExportedWithInheritedPermissionsDisabled = true;
                // The flagged summary is written back under the same key through the dictionary's
                // indexer.
                _folderSummaries[folderId] = summary;
                _logger.Debug("Marked folder {0} as exported with inherited permissions disabled (child sync called)", folderId);
            }
        }

        /// <summary>
        /// Returns false for a null or empty ID instead of throwing.
        /// </summary>
        public bool ContainsFolderSummary(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                return false;
            }

            return _folderSummaries.ContainsKey(folderId);
        }

        /// <summary>
        /// Throws for a null or empty ID but returns null for an ID that has no summary, so callers
        /// must handle both cases.
        /// </summary>
        public FolderPermissionSummary? GetFolderSummary(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentException("Folder ID cannot be null or empty", nameof(folderId));
            }

            if (_folderSummaries.TryGetValue(folderId, out var summary))
            {
                return summary;
            }

            return null;
        }

        public void InitializeTeamFolderMembers(List<DropboxListMembers.UserDetail>? teamFolderMembers, List<DropboxListMembers.GroupDetail>? teamFolderGroups = null)
        {
            // Returns early only when both lists are null or empty; a non-empty group list alone
            // is enough to build the root summary.
            if (teamFolderMembers == null || !teamFolderMembers.Any())
            {
                if (teamFolderGroups == null || !teamFolderGroups.Any())
                {
                    _logger.Debug("No team folder members or groups provided to initialize cache");
                    return;
                }
            }

            // Extract member emails and roles from team folder members
            var memberEmails = new List<string>();
            var memberRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (teamFolderMembers != null)
            {
                // This list keeps order and duplicates, unlike the case-insensitive role map, so a
                // member listed twice counts 2 here but has one role entry, and the logged member
                // count reflects the list.
                memberEmails = teamFolderMembers.Where(m => m.User != null && !string.IsNullOrEmpty(m.User.MemberEmail ?? m.User.TeamMemberId))
                    .Select(m => m.User!.MemberEmail ?? m.User.TeamMemberId!)
                    .ToList();

                foreach (var userDetail in teamFolderMembers)
                {
                    var email = userDetail.User?.MemberEmail ?? userDetail.User?.TeamMemberId;
                    if (!string.IsNullOrEmpty(email))
                    {
                        var role = AccessTypeToInt(userDetail.AccessType?.Tag);
                        if (!memberRoles.TryGetValue(email, out var existingRole) || role > existingRole)
                        {
                            memberRoles[email] = role;
                        }
                    }
                }
            }

            // Extract group names and roles from team folder groups
            var groupNames = new List<string>();
            var groupRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (teamFolderGroups != null)
            {
                // Group names follow the same rule: duplicates stay in the list while groupRoles
                // keeps one entry per name with its highest role.
                groupNames = teamFolderGroups.Where(g => g.Group != null && !string.IsNullOrEmpty(g.Group.GroupName))
                    .Select(g => g.Group!.GroupName!)
                    .ToList();

                foreach (var groupDetail in teamFolderGroups)
                {
                    var groupName = groupDetail.Group?.GroupName;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        var role = AccessTypeToInt(groupDetail.AccessType?.Tag);
                        if (!groupRoles.TryGetValue(groupName, out var existingRole) || role > existingRole)
                        {
                            groupRoles[groupName] = role;
                        }
                    }
                }
            }

            // Create the team folder summary (ROOT folder)
            var teamFolderSummary = new FolderPermissionSummary
            {
                FolderId = "TeamFolder_ROOT",
                DirectMemberEmails = memberEmails,
                MemberRoles = memberRoles,
                DirectGroupNames = groupNames,
                GroupRoles = groupRoles,
                IsInherit = true,
                IsTeamFolder = true
            };

            // Add to the dictionary with key "TeamFolder_ROOT"
            if (!_folderSummaries.ContainsKey("TeamFolder_ROOT"))
            {
                // The first initialization wins; later calls with different members or groups do
                // not replace an existing root summary.
                _folderSummaries.Add("TeamFolder_ROOT", teamFolderSummary);
                _logger.Info("Initialized cache with team folder ROOT: {0} members, {1} groups", memberEmails.Count, groupNames.Count);

                if (memberEmails.Any())
                {
                    _logger.Debug("Team folder member emails: {0}", string.Join(", ", memberEmails));
                    var memberRoleString = string.Join(", ", memberRoles.Select(kvp => $"{kvp.Key}:{AccessTypeToString(kvp.Value)}"));
                    _logger.Debug("Team folder member roles: {0}", memberRoleString);
                }

                if (groupNames.Any())
                {
                    _logger.Debug("Team folder group names: {0}", string.Join(", ", groupNames));
                }
            }
            else
            {
                _logger.Debug("Team folder ROOT already exists in cache, skipping initialization");
            }
        }

        public void Dispose()
        {
            // The null-conditional call keeps Dispose from throwing if the field is null.
            _folderSummaries?.Dispose();
        }
    }
}
