using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// Helper class for expanding ACLs with group members from Active Directory
/// </summary>
/// <remarks>
/// Initializes a new instance of the AclExpansionHelper class
/// </remarks>
public partial class AclExpansionHelper(ActiveDirectoryGroupResolver groupResolver)
{
    /// <summary>
    /// The constructor fails fast on a null resolver.
    /// </summary>
    private readonly ActiveDirectoryGroupResolver _groupResolver = groupResolver ?? throw new ArgumentNullException(Messages.aci(-1610708012));

    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Extracts the simple identity from an ACL user string
    /// Handles both DOMAIN\user and user@domain formats
    /// </summary>
    /// <param name="aclUser">The ACL user string</param>
    /// <returns>The simple username without domain</returns>
    public string ExtractIdentityFromAclUser(string? aclUser)
    {
        if (string.IsNullOrWhiteSpace(aclUser))
        {
            // Null, empty or whitespace input is passed back as given, so callers may receive
            // null.
            return aclUser;
        }

        // Handle user@domain format
        if (aclUser.Contains(Messages.aci(-1610708061)))
        {
            var parts = aclUser.Split('@');
            if (parts.Length > 0)
            {
                return parts[0];
            }
            return aclUser;
        }

        // Handle DOMAIN\user format
        var lastSlash = aclUser.LastIndexOf('\\');
        // A trailing backslash ("DOMAIN\") has nothing after it, so the input is returned
        // unchanged.
        if (lastSlash >= 0 && lastSlash < aclUser.Length - 1)
        {
            return aclUser.Substring(lastSlash + 1);
        }

        return aclUser;
    }

    /// <summary>
    /// Filters out ACL items for users on the denied list (e.g., well-known/system accounts).
    /// </summary>
    /// <param name="items">The ACL items to filter (modified in-place)</param>
    /// <param name="deniedIdentities">Set of identity strings to deny</param>
    /// <returns>The number of ACL items that were removed</returns>
    public static int FilterDeniedUserAces(List<AclItem> items, HashSet<string> deniedIdentities)
    {
        var filter = new DeniedFilter();
        filter.DeniedIdentities = deniedIdentities;
        // A null list, null set or empty set removes nothing and reports zero.
        if (items == null || filter.DeniedIdentities == null || filter.DeniedIdentities.Count == 0)
        {
            return 0;
        }

        // Removes in place; the matching rule lives in DeniedFilter.IsDenied, and the return value
        // is the count removed.
        return items.RemoveAll(filter.IsDenied);
    }

    /// <summary>
    /// Extracts the simple identity from an ACL user string.
    /// Handles DOMAIN\user and user@domain formats.
    /// </summary>
    private static string ExtractSimpleIdentity(string? aclUser)
    {
        if (string.IsNullOrWhiteSpace(aclUser))
        {
            return aclUser;
        }

        var lastSlash = aclUser.LastIndexOf('\\');
        if (lastSlash >= 0 && lastSlash < aclUser.Length - 1)
        {
            return aclUser.Substring(lastSlash + 1);
        }

        // Requires at least one character before '@'; "@domain" is returned unchanged.
        var atIndex = aclUser.IndexOf('@');
        if (atIndex > 0)
        {
            return aclUser.Substring(0, atIndex);
        }

        return aclUser;
    }

    private sealed class IdentityHolder
    {
        public string Identity;
    }

    private sealed partial class DeniedFilter
    {
        public HashSet<string> DeniedIdentities;
    }
}

/// <summary>
/// Represents the result of ACL expansion with AD group members
/// </summary>
public class AclExpansionResult
{
    public List<AclItem>? ExpandedItems { get; set; }

    public int GroupsExpanded { get; set; }

    public int UsersAdded { get; set; }

    public int UsersExcluded { get; set; }
}
