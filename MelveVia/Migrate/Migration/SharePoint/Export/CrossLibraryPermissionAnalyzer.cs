using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.Export;

/// <summary>
/// Determines which libraries in an export site require the
/// <c>/_layouts/15/people.aspx?filter=direct</c> trick to discover every user with access.
/// </summary>
public static class CrossLibraryPermissionAnalyzer
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Returns the set of <c>InternalSharePointList.Id.ToString()</c> values whose principals do not
    /// cover, at the same rank or better, every principal found across all the site's libraries.
    /// </summary>
    public static HashSet<string> ComputeRestrictedLibraries(IList<InternalSharePointList> libraries)
    {
        var restricted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // With fewer than two libraries there is nothing to compare, so the result is always
        // empty.
        if (libraries == null || libraries.Count < 2)
        {
            // A single library (or an empty set) cannot have cross-library per-library security
            // because there is no second library to compare against.
            return restricted;
        }

        // Union map: for each principal key, track the highest rank assigned to it across all libraries.
        var unionRanks = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var libraryPrincipals = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);

        foreach (var library in libraries)
        {
            // Null entries and libraries with an empty Id are skipped; they never appear in the
            // result.
            if (library == null || library.Id == Guid.Empty)
            {
                continue;
            }

            var principals = ExtractPrincipalRanks(library.SharePointRoleAssignment);
            // Libraries with a duplicate Id overwrite each other here, so the later one wins. Both
            // still feed the union.
            libraryPrincipals[library.Id.ToString()] = principals;

            foreach (var principal in principals)
            {
                if (!unionRanks.TryGetValue(principal.Key, out var currentBest) || principal.Value > currentBest)
                {
                    unionRanks[principal.Key] = principal.Value;
                }
            }
        }

        // When no library has a comparable principal, none is treated as restricted.
        if (unionRanks.Count == 0)
        {
            return restricted;
        }

        // A library is restricted if any principal in the union is missing from it or held at a
        // lower rank. For example, with union {a:3, b:2} and library {a:3}, b is missing, so the
        // library is restricted.
        foreach (var entry in libraryPrincipals)
        {
            // Only libraries that fall short of the union are added to the result.
            if (!LacksUnionAccess(entry.Value, unionRanks))
            {
                continue;
            }

            restricted.Add(entry.Key);
            Log.Debug("Library {LibraryId} carries per-library security (principal count={Count}, union count={Union}); scheduled for ?filter=direct refresh.",
                entry.Key, entry.Value.Count, unionRanks.Count);
        }

        return restricted;
    }

    /// <summary>
    /// Returns <c>true</c> when the library is missing a principal of the union, or holds it at a
    /// lower rank than the union does.
    /// </summary>
    private static bool LacksUnionAccess(
        IDictionary<string, int> library,
        IDictionary<string, int> union)
    {
        foreach (var kvp in union)
        {
            if (!library.TryGetValue(kvp.Key, out var libraryRank))
            {
                // An absent principal counts the same as a lower rank.
                return true;
            }

            if (libraryRank < kvp.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps each principal key (typically email) to its highest <see cref="SharePointRoleType"/>
    /// rank inside one library.
    /// </summary>
    private static Dictionary<string, int> ExtractPrincipalRanks(List<SharePointRoleAssignment> roleAssignments)
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (roleAssignments == null || roleAssignments.Count == 0)
        {
            return result;
        }

        foreach (var ra in roleAssignments)
        {
            // Assignments with no member cannot be keyed, so they are ignored.
            if (ra?.Member == null)
            {
                continue;
            }

            // Fall back to LoginName when no email is present.
            var key = ra.Member.Email;
            if (string.IsNullOrEmpty(key))
            {
                key = ra.Member.LoginName;
            }

            // Keys are normalised before comparison so that the same person matches across
            // libraries. The dictionaries also ignore case.
            key = SharePointPermissionCache.NormaliseMemberKey(key);
            // App principals and all-none/guest assignments are left out so they cannot make every
            // other library look restricted.
            if (string.IsNullOrEmpty(key) || IsTenantWideOrGroupPrincipal(key) || IsTrulyAnonymousAssignment(ra))
            {
                continue;
            }

            // A member with no bindings keeps rank 0 but still counts as present in the library.
            var libraryRank = 0;
            if (ra.RoleDefinitionBindings != null)
            {
                foreach (var role in ra.RoleDefinitionBindings)
                {
                    var rank = SharePointRoleRank.GetAccessRank(role.RoleTypeKind);
                    if (rank > libraryRank)
                    {
                        libraryRank = rank;
                    }
                }
            }

            // Keep the highest rank seen for this principal inside the library
            if (!result.TryGetValue(key, out var existing) || libraryRank > existing)
            {
                result[key] = libraryRank;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns <c>true</c> for principals whose key starts with the app principal login prefix;
    /// those are left out of the comparison.
    /// </summary>
    private static bool IsTenantWideOrGroupPrincipal(string memberIdentifier)
    {
        if (string.IsNullOrEmpty(memberIdentifier))
        {
            return false;
        }

        return memberIdentifier.StartsWith(LocalisedAccessConstants.SharePointAppPrincipalLoginNamePrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns <c>true</c> when the role assignment has role bindings and every one of them is a
    /// none or guest role.
    /// </summary>
    private static bool IsTrulyAnonymousAssignment(SharePointRoleAssignment roleAssignment)
    {
        // An assignment with no bindings is not treated as anonymous; it stays in the comparison
        // at rank 0.
        if (roleAssignment?.RoleDefinitionBindings == null || roleAssignment.RoleDefinitionBindings.Count == 0)
        {
            return false;
        }

        return roleAssignment.RoleDefinitionBindings.All(role =>
            role.RoleTypeKind == SharePointRoleType.None
            || role.RoleTypeKind == SharePointRoleType.Guest);
    }
}
