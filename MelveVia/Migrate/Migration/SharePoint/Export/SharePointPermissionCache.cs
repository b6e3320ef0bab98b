using Microsoft.SharePoint.Client;
using NLog;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Models;
using System.Collections.Generic;
using System;
using System.Linq;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Migration.Core.SharePointRoleAssignment;

namespace MelveVia.Migrate.Migration.SharePoint.Export
{
    /// <summary>
    /// Implementation of SharPointPermissionCache, index based in unique Ids and stores permissions such as emails and required roles.
    /// </summary>
    public partial class SharePointPermissionCache : ISharePointPermissionCache, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(SharePointPermissionCache));

        /// <summary>
        /// Will hold a dictionary associated by a unique ID that will store:
        /// - the count of permissions in the folder
        /// - the permissions user list
        /// </summary>
        private readonly SqliteBackedDictionary<SharePointFolderPermissionSummary> itemsCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointPermissionCache"/> class.
        /// </summary>
        /// <param name="configuration">The configuration that can be used by the <see cref="SharePointPermissionCache"/>.</param>
        /// <param name="userName">Name of the associated user.</param>
        public SharePointPermissionCache(Core.Configuration configuration, string userName)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));

            // The user name becomes part of the database name, so each migrating user gets a
            // separate store and summaries never mix between users.
            var databaseName = "SharePointPermissionCache_" + userName;
            var sqliteDictionary = new SqliteBackedDictionary<SharePointFolderPermissionSummary>(configuration, userName, databaseName);
            // A cache size of zero is set so that reads go to the SQLite store each time, which
            // means updates written back through the indexer are what later reads see.
            sqliteDictionary.CacheSize = 0;

            this.itemsCache = sqliteDictionary;
            _logger.Debug("Initialized SharePoint Permission Cache for {UserName}", userName);
        }

        /// <summary>
        /// Normalises a member identifier for consistent comparison.
        /// For claims-encoded login names the segment after the last pipe is used, so that
        /// the same user is always keyed by the same string.
        /// </summary>
        public static string NormaliseMemberKey(string memberIdentifier)
        {
            if (string.IsNullOrEmpty(memberIdentifier)) return memberIdentifier;
            // Only identifiers with these two prefixes are cut at the pipe; any other identifier,
            // including one that holds a pipe, is returned unchanged.
            if (memberIdentifier.StartsWith("c:0t.c", StringComparison.OrdinalIgnoreCase) ||
                memberIdentifier.StartsWith("i:0e.t", StringComparison.OrdinalIgnoreCase))
            {
                if (memberIdentifier.IndexOf('|') >= 0)
                {
                    var lastPipeIndex = memberIdentifier.LastIndexOf('|');
                    if (lastPipeIndex >= 0 && lastPipeIndex < memberIdentifier.Length - 1)
                    {
                        return memberIdentifier.Substring(lastPipeIndex + 1);
                    }
                }
            }
            return memberIdentifier;
        }

        /// <summary>
        /// Determines whether the supplied login name represents a SharePoint system principal
        /// (app / service account) rather than a real migratable user.
        /// Uses a case-insensitive prefix check.
        /// </summary>
        private bool IsSystemAccountIdentifier(string memberIdentifier)
        {
            if (string.IsNullOrEmpty(memberIdentifier)) return false;
            // This check runs on the normalised identifier, so a claims login whose last segment
            // starts with "app@" is also treated as a system principal.
            return memberIdentifier.StartsWith("app@", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether a role assignment represents a sharing link
        /// rather than a direct principal assignment, i.e. all of its role definition
        /// bindings are of the link / guest kinds. Such assignments are not migratable
        /// principals and must not be included in folder role-cache entries.
        /// </summary>
        private bool IsSharingLinkRoleAssignment(SharePointRoleAssignment ra)
        {
            // An assignment with no bindings is not counted as a sharing link, so its member is
            // kept and ends up with access rank 0.
            if (ra?.RoleDefinitionBindings == null || !ra.RoleDefinitionBindings.Any())
            {
                return false;
            }

            return ra.RoleDefinitionBindings.All(by =>
                by.RoleTypeKind == SharePointRoleType.AnonymousLink ||
                by.RoleTypeKind == SharePointRoleType.Guest);
        }

        /// <summary>
        /// Extracts the resolved direct member emails from a list of SharePointRoleAssignments.
        /// Only assignments whose Member could be resolved to a non-empty email/login are included;
        /// system principals and sharing-link assignments are skipped.
        /// The email is deduplicated so that a user appearing in multiple role assignments
        /// is only counted once.
        /// </summary>
        private HashSet<string> ExtractDirectMemberEmails(List<SharePointRoleAssignment> roleAssignments)
        {
            var memberEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (roleAssignments == null || !roleAssignments.Any())
            {
                return memberEmails;
            }

            foreach (var ra in roleAssignments)
            {
                if (ra?.Member == null) continue;

                // Prefer Email; fall back to LoginName (which may be a claims-encoded UPN or AD group).
                var memberIdentifier = ra.Member.Email;
                if (string.IsNullOrEmpty(memberIdentifier))
                {
                    memberIdentifier = ra.Member.LoginName;
                }

                // Normalize the member identifier before caching so all downstream comparisons
                // use a stable, prefix-free identifier regardless of how SharePoint labelled the login.
                memberIdentifier = NormaliseMemberKey(memberIdentifier);

                // The extractors key by Email when it is present and by LoginName otherwise, so
                // one person can show up under two keys if assignments disagree on which of the
                // two is set.
                if (string.IsNullOrEmpty(memberIdentifier)) continue;

                // Filter out well-known SharePoint system principals before caching.
                // They are not real user accounts.
                if (IsSystemAccountIdentifier(memberIdentifier))
                {
                    _logger.Trace("Skipping SharePoint system principal {MemberIdentifier} from folder permission cache.", memberIdentifier);
                    continue;
                }

                // Sharing links are generated role assignments; they are not real principals
                // and must not be stored as direct members.
                if (IsSharingLinkRoleAssignment(ra))
                {
                    _logger.Trace("Skipping SharePoint sharing-link assignment {MemberIdentifier} from folder permission cache.", memberIdentifier);
                    continue;
                }

                memberEmails.Add(memberIdentifier);
            }

            return memberEmails;
        }

        /// <summary>
        /// Extracts the highest access rank per member from a list of SharePointRoleAssignments,
        /// keyed by the normalised member identifier, using <see cref="SharePointRoleRank.GetAccessRank"/>.
        /// When a member holds several role bindings the one with the greatest access rank is recorded.
        /// </summary>
        private Dictionary<string, int> ExtractMemberRoles(List<SharePointRoleAssignment> roleAssignments)
        {
            var memberRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (roleAssignments == null || !roleAssignments.Any())
            {
                return memberRoles;
            }

            foreach (var ra in roleAssignments)
            {
                if (ra?.Member == null) continue;

                var memberIdentifier = ra.Member.Email;
                if (string.IsNullOrEmpty(memberIdentifier))
                {
                    memberIdentifier = ra.Member.LoginName;
                }

                // Mirror the same normalisation applied in ExtractDirectMemberEmails so that
                // role lookups find the normalised key in the cache.
                memberIdentifier = NormaliseMemberKey(memberIdentifier);

                if (string.IsNullOrEmpty(memberIdentifier)) continue;

                // Skip SharePoint system principals — they are not real users and carry no
                // migratable role.
                if (IsSystemAccountIdentifier(memberIdentifier)) continue;

                // Skip sharing-link assignments — they are not real principals and must not
                // be cached as resolvable roles.
                if (IsSharingLinkRoleAssignment(ra)) continue;

                // Pick the numerically highest matching role binding for this member.
                int bestRole = 0;
                if (ra.RoleDefinitionBindings != null)
                {
                    foreach (var rd in ra.RoleDefinitionBindings)
                    {
                        // Map each role type to its access rank for cache storage.
                        var rank = SharePointRoleRank.GetAccessRank(rd.RoleTypeKind);
                        if (rank > bestRole)
                        {
                            bestRole = rank;
                        }
                    }
                }

                // The same member can appear in several assignments. Only the highest rank is
                // kept, so a Read (50) assignment followed by an Edit (70) one stores 70.
                if (!memberRoles.TryGetValue(memberIdentifier, out var existingRole) || bestRole > existingRole)
                {
                    memberRoles[memberIdentifier] = bestRole;
                }
            }

            return memberRoles;
        }

        /// <summary>
        /// Extracts the principal type per member from a list of SharePointRoleAssignments,
        /// keyed by the normalised member identifier. The first assignment of a member is recorded.
        /// </summary>
        private Dictionary<string, int> ExtractMemberPrincipalTypes(List<SharePointRoleAssignment> roleAssignments)
        {
            var memberPrincipalTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (roleAssignments == null || !roleAssignments.Any())
            {
                return memberPrincipalTypes;
            }

            foreach (var ra in roleAssignments)
            {
                if (ra?.Member == null) continue;

                var memberIdentifier = ra.Member.Email;
                if (string.IsNullOrEmpty(memberIdentifier))
                {
                    memberIdentifier = ra.Member.LoginName;
                }

                memberIdentifier = NormaliseMemberKey(memberIdentifier);

                if (string.IsNullOrEmpty(memberIdentifier)) continue;
                if (IsSystemAccountIdentifier(memberIdentifier)) continue;
                if (IsSharingLinkRoleAssignment(ra)) continue;

                // For principal type the first assignment wins, unlike the roles dictionary, which
                // keeps the highest rank.
                if (!memberPrincipalTypes.ContainsKey(memberIdentifier))
                {
                    memberPrincipalTypes[memberIdentifier] = (int)ra.Member.PrincipalType;
                }
            }

            return memberPrincipalTypes;
        }

        /// <inheritdoc />
        public void StoreFolderSummary(InternalSharePointItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var permissionSummary = new SharePointFolderPermissionSummary()
            {
                UniqueId = item.UniqueId,
                DirectMemberEmails = this.ExtractDirectMemberEmails(item.SharePointRoleAssignment).ToList(),
                MemberRoles = this.ExtractMemberRoles(item.SharePointRoleAssignment),
                MemberPrincipalTypes = this.ExtractMemberPrincipalTypes(item.SharePointRoleAssignment),
                HasUniqueRoleAssignments = item.HasUniqueRoleAssignments,
                ServerRelativeUrl = item.ServerRelativeUrl
            };

            // A folder with inherited permissions and no members of its own takes over
            // the permission summary of its parent folder.
            if (!item.HasUniqueRoleAssignments && permissionSummary.DirectMemberEmails.Count == 0 && permissionSummary.MemberRoles.Count == 0
                && !string.IsNullOrEmpty(item.ParentId))
            {
                if (itemsCache.TryGetValue(item.ParentId, out var parentSummary) && parentSummary.MemberRoles.Any())
                {
                    // The copies are new collections, so a later change to the child's summary
                    // does not reach the parent's entry. The dictionary copies keep the
                    // case-insensitive comparer.
                    permissionSummary.DirectMemberEmails = new List<string>(parentSummary.DirectMemberEmails);
                    permissionSummary.MemberRoles = new Dictionary<string, int>(parentSummary.MemberRoles,
                        StringComparer.OrdinalIgnoreCase);
                    permissionSummary.MemberPrincipalTypes = new Dictionary<string, int>(parentSummary.MemberPrincipalTypes,
                        StringComparer.OrdinalIgnoreCase);
                    _logger.Trace("Folder {UniqueId} has inherited permissions with {MemberCount} members. Copied parent folder permissions from {ParentId}.",
                        item.UniqueId, permissionSummary.MemberRoles.Count, item.ParentId);
                }
            }

            // The first summary stored for an id stays in place. Storing the same id again is
            // ignored and is not an update.
            if (!itemsCache.ContainsKey(item.UniqueId))
            {
                this.itemsCache.Add(item.UniqueId, permissionSummary);

                _logger.Trace("Stored folder with UniqueId {UniqueId} containing {MemberCount} resolved members.", item.UniqueId, permissionSummary.DirectMemberEmails.Count);

                if (permissionSummary.MemberRoles.Any())
                {
                    var roleSummary = string.Join(", ", permissionSummary.MemberRoles.Select(kv => $"{kv.Key}:{kv.Value}"));

                    _logger.Debug("SharePoint folder with UniqueId {UniqueId} ({FolderName}) has roles: {Roles}.",
                        item.UniqueId, item.Name, roleSummary);
                }
            }
        }

        /// <inheritdoc />
        public bool ContainsFolderSummary(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                return false;
            }

            return itemsCache.ContainsKey(uniqueId);
        }

        /// <inheritdoc />
        public SharePointFolderPermissionSummary GetFolderSummary(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                // An empty id throws here, while ContainsFolderSummary and
                // MarkExportedWithInheritedPermissionsDisabled quietly return false or do nothing.
                throw new ArgumentException($"'{nameof(uniqueId)}' cannot be null or empty.", nameof(uniqueId));
            }

            if (itemsCache.TryGetValue(uniqueId, out var permissionSummary))
            {
                return permissionSummary;
            }

            // A missing entry returns null, so callers have to check for it.
            return null;
        }

        /// <inheritdoc />
        public void MarkExportedWithInheritedPermissionsDisabled(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                return;
            }

            if (itemsCache.TryGetValue(uniqueId, out var permissionSummary))
            {
                permissionSummary.ExportedWithInheritedPermissionsDisabled = true;
                // The changed summary is written back through the indexer so that the flag is
                // saved to the backing store and not just set on the object that was read.
                itemsCache[uniqueId] = permissionSummary;

                _logger.Debug("Marked folder {UniqueId} as exported with inherited permissions disabled.", uniqueId);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            itemsCache?.Dispose();
        }
    }
}
