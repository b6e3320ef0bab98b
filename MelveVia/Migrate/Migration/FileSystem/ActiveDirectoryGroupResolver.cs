/*
 * Turns directory group and user identities into lists of member emails and lists of group names.
 * It queries the domain through System.DirectoryServices.AccountManagement, and when a domain
 * lookup throws it falls back to the local machine context. ExpandGroupMembers and GetUserGroups
 * are the public entry points: each checks its own cache, walks group nesting depth-first with one
 * shared visited set and a depth limit, then stores the final list under the lowercased identity.
 * Principals that come back with a machine context are sent by their bare name to
 * GetReadyAdGroupMembers or GetReadyAdUserGroups. Both caches persist until ClearCache is called.
 */
using System.DirectoryServices.AccountManagement;
using NLog;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// Expands Active Directory groups to their members for snapshot-time enrichment.
/// Caches results for all referenced groups during export and handles nested groups.
/// Queries the domain first, with the local machine as fallback.
/// </summary>
public partial class ActiveDirectoryGroupResolver
{
    /// <summary>
    /// Snapshot principals keyed by account name. Only LookupAdUserAddress reads it, as the last
    /// source of a member's email, so the shape of its keys (bare or DOMAIN\name, lowercase or not)
    /// decides which lookups hit.
    /// </summary>
    private readonly Dictionary<string, ActiveDirectoryPrincipal> _adUsers;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Expanded member emails per group, keyed by the identity lowercased exactly as given.
    /// "CORP\g1" and "g1" are therefore cached separately. ExpandGroupMembers fills it and only
    /// ClearCache empties it.
    /// </summary>
    private readonly Dictionary<string, List<string>> _groupMemberCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Group names per user identity, keyed the same way. GetUserGroups stores empty or partial
    /// lists from failed lookups too, so those users are not queried again until ClearCache.
    /// </summary>
    private readonly Dictionary<string, List<string>> _userGroupCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Create a new ActiveDirectoryGroupResolver
    /// </summary>
    /// <param name="adUsers">Dictionary of AD users from snapshot (sourced from AD principal cache)</param>
    public ActiveDirectoryGroupResolver(Dictionary<string, ActiveDirectoryPrincipal> adUsers)
    {
        // A null snapshot dictionary throws at construction, so LookupAdUserAddress never has to
        // check it.
        _adUsers = adUsers ?? throw new ArgumentNullException(nameof(adUsers));
    }

    /// <summary>
    /// Expand an AD group to the email addresses of its members, including nested groups
    /// </summary>
    /// <param name="groupIdentity">Group SAM account name or other identifier</param>
    /// <param name="maxDepth">Maximum nesting depth to avoid circular references</param>
    /// <returns>List of email addresses, e.g., ["user1@example.com", "user2@example.com"]</returns>
    public List<string> ExpandGroupMembers(string groupIdentity, int maxDepth = 10)
    {
        // Null, empty or whitespace identities get a fresh empty list and are neither queried nor
        // cached.
        if (string.IsNullOrWhiteSpace(groupIdentity))
        {
            return new List<string>();
        }

        // Check cache first
        var normalized = groupIdentity.ToLowerInvariant();
        if (_groupMemberCache.TryGetValue(normalized, out var cachedMembers))
        {
            _logger.Debug($"Returning cached members for '{groupIdentity}' ({cachedMembers.Count} members)");
            // A cache hit hands back a copy, so changes the caller makes to it do not reach the
            // cache.
            return new List<string>(cachedMembers);
        }

        var result = new List<string>();
        // One visited set spans the whole expansion, so a group reached through two parents, or
        // through a cycle, is expanded only once.
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        _logger.Debug($"Expanding group '{groupIdentity}' using AD query");
        // Errors inside the walk are logged and swallowed, so whatever was collected before a
        // failure is what gets cached below.
        ExpandGroupMembersRecursively(groupIdentity, result, visited, 0, maxDepth);

        // Cache the expanded result
        _groupMemberCache[normalized] = result;
        _logger.Info($"Expanded group '{groupIdentity}' to {result.Count} members");
        return result;
    }

    /// <summary>
    /// Recursively expand a group to its members
    /// </summary>
    private void ExpandGroupMembersRecursively(string groupIdentity, List<string> result,
        HashSet<string> visited, int currentDepth, int maxDepth)
    {
        // Depth starts at 0, so the default maxDepth of 10 reads groups at depths 0 through 9. A
        // maxDepth of 0 or less yields an empty list, which is still cached.
        if (currentDepth >= maxDepth)
        {
            _logger.Warn($"Max nesting depth {maxDepth} reached for group '{groupIdentity}'");
            return;
        }

        var visitKey = groupIdentity.ToLowerInvariant();
        // The key is added before the query runs, so a group that fails to load is still marked
        // visited and is not retried within this walk.
        if (!visited.Add(visitKey))
        {
            _logger.Debug($"Circular reference detected for group '{groupIdentity}'");
            return;
        }

        try
        {
            var group = FindGroupPrincipal(groupIdentity);
            if (group != null)
            {
                bool isLocalGroup;
                try
                {
                    // A principal returned by the machine-context fallback reports
                    // ContextType.Machine and takes the local branch below.
                    isLocalGroup = group.ContextType == ContextType.Machine;
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Failed to determine group type for '{groupIdentity}', assuming domain group: {ex.Message}");
                    isLocalGroup = true;
                }

                if (isLocalGroup)
                {
                    group.Dispose();
                    // The local principal is released and its identity is cut to the part after
                    // the last backslash, e.g. "CORP\Staff" becomes "Staff", before
                    // GetReadyAdGroupMembers supplies the members. The local group's own member
                    // list is not read.
                    var adGroupIdentity = ResolveToAdIdentity(groupIdentity);
                    var members = GetReadyAdGroupMembers(adGroupIdentity);
                    result.AddRange(members);
                    return;
                }

                try
                {
                    _logger.Debug($"Found group '{groupIdentity}' ({group.DisplayName})");
                    // Only direct members are enumerated. Nesting is handled by recursing on each
                    // subgroup, so the depth limit and visited set apply at every level.
                    foreach (var member in group.GetMembers(recursive: false))
                    {
                        try
                        {
                            if (member is UserPrincipal user)
                            {
                                var memberEmail = GetUserEmailAddress(user);
                                // GetUserEmailAddress lowercases emails, so this ordinal check
                                // removes duplicates that differ only in case. It scans the whole
                                // result for each member.
                                if (!string.IsNullOrEmpty(memberEmail) && !result.Any(e => string.Equals(e, memberEmail, StringComparison.Ordinal)))
                                {
                                    result.Add(memberEmail);
                                    _logger.Debug($"Added user '{memberEmail}' from group '{groupIdentity}'");
                                }
                            }
                            else if (member is GroupPrincipal subGroup)
                            {
                                _logger.Debug($"Recursively expanding subgroup '{subGroup.SamAccountName}' from '{groupIdentity}'");
                                // The subgroup is looked up again by SAM account name, which
                                // re-enters FindGroupPrincipal with its domain-then-machine order.
                                ExpandGroupMembersRecursively(subGroup.SamAccountName!, result, visited, currentDepth + 1, maxDepth);
                            }

                            // Each member is disposed once it has been handled. If handling
                            // throws, the catch logs the error and the loop moves on to the next
                            // member.
                            member.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, $"Error processing group member in '{groupIdentity}'");
                        }
                    }
                }
                finally
                {
                    // The group is disposed after enumeration, even when GetMembers or the loop
                    // throws.
                    group.Dispose();
                }
            }
            else
            {
                _logger.Warn($"Group '{groupIdentity}' not found");
            }
        }
        catch (PrincipalServerDownException ex)
        {
            // Domain outages and any other failure end this group with a log entry instead of an
            // exception, leaving result as collected so far.
            _logger.Error($"AD query failed for group '{groupIdentity}', error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error expanding group '{groupIdentity}' with AD query");
        }
    }

    /// <summary>
    /// Get all groups that a user is a direct or indirect member of
    /// </summary>
    /// <param name="userIdentity">User SAM account name or email</param>
    /// <param name="maxDepth">Maximum nesting depth to avoid circular references</param>
    /// <returns>List of group SAM account names</returns>
    public List<string> GetUserGroups(string userIdentity, int maxDepth = 10)
    {
        // Null, empty or whitespace identities get a fresh empty list and are neither queried nor
        // cached.
        if (string.IsNullOrWhiteSpace(userIdentity))
        {
            return new List<string>();
        }

        // Check cache first
        var normalized = userIdentity.ToLowerInvariant();
        if (_userGroupCache.TryGetValue(normalized, out var cachedGroups))
        {
            _logger.Debug($"Returning cached groups for user '{userIdentity}' ({cachedGroups.Count} groups)");
            return new List<string>(cachedGroups);
        }

        var result = new List<string>();
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // Users are searched in the domain by SAM name, name, UPN and then SID, and on the
            // local machine if the domain lookup throws.
            var principal = FindUserPrincipal(userIdentity);
            if (principal != null)
            {
                bool isLocalUser;
                try
                {
                    isLocalUser = principal.ContextType == ContextType.Machine;
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Failed to determine principal type for '{userIdentity}', assuming domain user: {ex.Message}");
                    isLocalUser = true;
                }

                _logger.Debug($"Principal resolved for '{userIdentity}': ContextType={isLocalUser}");

                if (isLocalUser)
                {
                    principal.Dispose();
                    // As with groups, the local principal is released and the stripped name goes
                    // to GetReadyAdUserGroups instead of walking local memberships.
                    var adIdentity = ResolveToAdIdentity(userIdentity);
                    var adGroups = GetReadyAdUserGroups(adIdentity);
                    result.AddRange(adGroups);
                }
                else
                {
                    // The using declaration disposes the principal once the recursive walk
                    // finishes, including when the walk throws.
                    using var keepAlive = principal;
                    GetUserGroupsRecursively(principal, result, visited, 0, maxDepth);
                }
            }
            else
            {
                _logger.Warn($"User '{userIdentity}' not found");
            }
        }
        catch (PrincipalServerDownException ex)
        {
            _logger.Error($"AD query failed for user '{userIdentity}', error: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error getting groups for user '{userIdentity}' with AD query");
        }

        // Cache the result
        _userGroupCache[normalized] = result;
        _logger.Info($"Found {result.Count} groups for user '{userIdentity}'");
        return result;
    }

    /// <summary>
    /// Recursively collect all groups for a user or group principal
    /// </summary>
    private void GetUserGroupsRecursively(Principal principal, List<string> result,
        HashSet<string> visited, int currentDepth, int maxDepth)
    {
        if (currentDepth >= maxDepth)
        {
            _logger.Warn($"Max nesting depth {maxDepth} reached while processing groups");
            return;
        }

        try
        {
            // GetGroups returns the principal's direct groups, and the walk repeats on each group
            // to collect ancestors depth-first. For example, a user in A, with A in B, gives [A,
            // B].
            foreach (var group in principal.GetGroups())
            {
                try
                {
                    var groupIdentity = group.SamAccountName;
                    if (!string.IsNullOrWhiteSpace(groupIdentity))
                    {
                        var normalized = groupIdentity.ToLowerInvariant();
                        // Only unseen groups are added and recursed into, which removes duplicates
                        // and stops cycles. Stored names keep their original case.
                        if (visited.Add(normalized))
                        {
                            result.Add(groupIdentity);
                            _logger.Debug($"Found group membership: '{groupIdentity}'");
                            GetUserGroupsRecursively(group, result, visited, currentDepth + 1, maxDepth);
                        }
                    }

                    // Every group is disposed, whether or not it was new or had a name. An
                    // exception for one group is logged and the loop continues.
                    group.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, $"Error processing group membership");
                }
            }
        }
        catch (Exception ex)
        {
            // A failure of GetGroups itself ends only this level. Callers at outer levels keep the
            // groups they already added and continue.
            _logger.Warn(ex, $"Error getting user groups");
        }
    }

    /// <summary>
    /// Clear the groups cache (useful for testing or refreshing)
    /// </summary>
    public void ClearCache()
    {
        // Only the two result caches are cleared; the snapshot dictionary from the constructor is
        // kept.
        _groupMemberCache.Clear();
        _userGroupCache.Clear();
        _logger.Info("Cleared AD group expansion and group membership resolution cache");
    }

    /// <summary>
    /// Test-only access to the email address resolution logic
    /// </summary>
    public string? TestLookupAdUserAddress(string samAccountName)
    {
        return LookupAdUserAddress(samAccountName);
    }

    /// <summary>
    /// Test-only access to the internal group member cache
    /// </summary>
    public Dictionary<string, List<string>> TestGetGroupMemberCache()
    {
        // Returns the live dictionary, not a copy, so changes made through it alter the cache
        // itself.
        return _groupMemberCache;
    }

    /// <summary>
    /// Find a group principal by identity name
    /// </summary>
    private GroupPrincipal? FindGroupPrincipal(string groupIdentity)
    {
        try
        {
            // If creating the domain context or searching it throws, the catch blocks below send
            // the search to the local machine instead.
            var context = new PrincipalContext(ContextType.Domain);
            {
                // The identity is tried as SAM account name, then name, then distinguished name,
                // then SID. The first hit is returned with its context left open.
                var group = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, groupIdentity);
                if (group != null)
                    return group;

                group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupIdentity);
                if (group != null)
                    return group;

                group = GroupPrincipal.FindByIdentity(context, IdentityType.DistinguishedName, groupIdentity);
                if (group != null)
                    return group;

                group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupIdentity);
                // The context is disposed only when all four lookups miss.
                if (group == null)
                    context.Dispose();
                return group;
            }
        }
        catch (PrincipalServerDownException ex)
        {
            _logger.Warn($"AD server unavailable for group '{groupIdentity}', will use live AD fallback: {ex.Message}");
            // The machine fallback runs for server-down errors and for any other exception alike.
            return TryLiveGroupPrincipal(groupIdentity);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error finding group '{groupIdentity}' in AD principal cache");
            return TryLiveGroupPrincipal(groupIdentity);
        }
    }

    /// <summary>
    /// Find a user principal by identity
    /// </summary>
    private UserPrincipal? FindUserPrincipal(string userIdentity)
    {
        try
        {
            var context = new PrincipalContext(ContextType.Domain);
            {
                var principal = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userIdentity);
                if (principal != null)
                    return principal;

                principal = UserPrincipal.FindByIdentity(context, IdentityType.Name, userIdentity);
                if (principal != null)
                    return principal;

                principal = UserPrincipal.FindByIdentity(context, IdentityType.UserPrincipalName, userIdentity);
                if (principal != null)
                    return principal;

                principal = UserPrincipal.FindByIdentity(context, IdentityType.Sid, userIdentity);
                if (principal == null)
                    context.Dispose();
                return principal;
            }
        }
        catch (PrincipalServerDownException ex)
        {
            _logger.Warn($"AD server unavailable for user '{userIdentity}', will use live AD fallback: {ex.Message}");
            return TryLiveUserPrincipal(userIdentity);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error finding user '{userIdentity}' in AD principal cache");
            return TryLiveUserPrincipal(userIdentity);
        }
    }

    /// <summary>
    /// Get the email address of an AD user from the already-resolved UserPrincipal object.
    /// </summary>
    private string? GetUserEmailAddress(UserPrincipal user)
    {
        try
        {
            // Preference order is the mail attribute, then UPN, then the snapshot dictionary by
            // SAM name. Each result is lowercased so callers can compare ordinally.
            if (!string.IsNullOrWhiteSpace(user.EmailAddress))
            {
                return user.EmailAddress.ToLowerInvariant();
            }

            if (!string.IsNullOrWhiteSpace(user.UserPrincipalName))
            {
                return user.UserPrincipalName.ToLowerInvariant();
            }

            if (!string.IsNullOrWhiteSpace(user.SamAccountName))
            {
                var fromDict = LookupAdUserAddress(user.SamAccountName);
                if (!string.IsNullOrWhiteSpace(fromDict))
                {
                    return fromDict.ToLowerInvariant();
                }
            }

            // Reached when all three sources are blank. Null is returned and the caller skips the
            // member.
            _logger.Warn($"AD user '{user.SamAccountName}' has no email attributes (EmailAddress, UPN, or mail) - may be unresolvable");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error getting email for user '{user.SamAccountName}'");
        }

        return null;
    }

    /// <summary>
    /// Searches the local machine for the identity with any domain prefix removed, first as SAM
    /// account name and then as name. The context lives in a using declaration, and any exception
    /// yields null.
    /// </summary>
    private GroupPrincipal? TryLiveGroupPrincipal(string groupIdentity)
    {
        try
        {
            _logger.Debug($"Using live AD query for group '{groupIdentity}'");
            using var context = new PrincipalContext(ContextType.Machine);
            var localIdentity = ResolveToAdIdentity(groupIdentity);

            var group = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, localIdentity);
            if (group != null)
            {
                _logger.Info($"Found group '{localIdentity}' on the local machine");
                return group;
            }

            group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, localIdentity);
            if (group != null)
            {
                _logger.Info($"Found group '{localIdentity}' on the local machine");
                return group;
            }

            _logger.Debug($"Group '{groupIdentity}' not found on the local machine");
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error querying AD for live group principal '{groupIdentity}'");
            return null;
        }
    }

    /// <summary>
    /// Searches the local machine for the user with any domain prefix removed, first as SAM account
    /// name and then as name. The context lives in a using declaration, and any exception yields
    /// null.
    /// </summary>
    private UserPrincipal? TryLiveUserPrincipal(string userIdentity)
    {
        try
        {
            _logger.Debug($"Using live AD query for user '{userIdentity}'");
            using var context = new PrincipalContext(ContextType.Machine);
            var localIdentity = ResolveToAdIdentity(userIdentity);

            var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, localIdentity);
            if (user != null)
            {
                _logger.Info($"Found user '{localIdentity}' on the local machine");
                return user;
            }

            user = UserPrincipal.FindByIdentity(context, IdentityType.Name, localIdentity);
            if (user != null)
            {
                _logger.Info($"Found user '{localIdentity}' on the local machine");
                return user;
            }

            _logger.Debug($"User '{userIdentity}' not found on the local machine");
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error querying AD for live user principal '{userIdentity}'");
            return null;
        }
    }

    /// <summary>
    /// Look up an AD user's email address from the _adUsers dictionary by SAM account name
    /// or domain\username qualified name.
    /// </summary>
    private string? LookupAdUserAddress(string samAccountName)
    {
        if (string.IsNullOrWhiteSpace(samAccountName))
        {
            return null;
        }

        ActiveDirectoryPrincipal? principal;
        // Computed once for the second and third tries; e.g. "CORP\User1" gives "user1".
        var adIdentity = ResolveToAdIdentity(samAccountName).ToLowerInvariant();

        if (_adUsers.TryGetValue(samAccountName.ToLowerInvariant(), out principal))
        {
            if (!string.IsNullOrWhiteSpace(principal.Address))
            {
                return principal.Address;
            }
        }

        // The second try uses the stripped, lowercased name, so an input qualified with a domain
        // can match a key stored without one.
        if (_adUsers.TryGetValue(adIdentity, out principal))
        {
            if (!string.IsNullOrWhiteSpace(principal.Address))
            {
                return principal.Address;
            }
        }

        foreach (var entry in _adUsers)
        {
            if (entry.Value.PrincipalType == PrincipalType.User &&
                string.Equals(ResolveToAdIdentity(entry.Key), adIdentity, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(entry.Value.Address))
                {
                    return entry.Value.Address;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the text after the last backslash, e.g. "CORP\Staff" gives "Staff" and "A\B\c" gives
    /// "c". Input with no backslash, input ending in one, and null, empty or whitespace input all
    /// come back unchanged.
    /// </summary>
    private static string ResolveToAdIdentity(string identity)
    {
        if (string.IsNullOrWhiteSpace(identity))
            return identity;

        var backslashIndex = identity.LastIndexOf('\\');
        if (backslashIndex >= 0 && backslashIndex < identity.Length - 1)
        {
            return identity[(backslashIndex + 1)..];
        }
        return identity;
    }
}
