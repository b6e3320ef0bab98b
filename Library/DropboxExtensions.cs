/*
 * Extension helpers for Dropbox listing entries, path strings and permission lists.
 * ComputeEntryHash joins an entry's name, server modification time, parent path and the sharing
 * signature from BuildSharingSignature, then hashes the result with SHA1. A change to any of these
 * parts gives a new hash. NormalizePath and RemoveOwnerEntries work only on their own inputs and
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;

/// <summary>
/// Extension helpers for Dropbox entries, paths and permissions
/// </summary>
internal static class DropboxExtensions
{
    /// <summary>
    /// Compute a hash of the entry metadata and its sharing members
    /// </summary>
    public static string ComputeEntryHash(this ListFolderEntry entry)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(entry.Name);
        builder.Append(entry.ServerModified);
        builder.Append(string.IsNullOrEmpty(entry.ParentPath) ? string.Empty : entry.ParentPath);
        builder.Append(BuildSharingSignature(entry));
        return StringUtil.SHA1(builder.ToString());
    }

    private static string BuildSharingSignature(ListFolderEntry entry)
    {
        StringBuilder builder = new StringBuilder();
        if (entry != null)
        {
            if (entry.Users != null)
            {
                // Users and groups are sorted by id first, so the same members returned in a
                // different order still give the same signature. A missing id sorts and appends as
                // an empty string.
                foreach (var user in entry.Users.OrderBy(u => string.IsNullOrEmpty(u.User.TeamMemberId) ? string.Empty : u.User.TeamMemberId))
                {
                    builder.Append(string.IsNullOrEmpty(user.User.TeamMemberId) ? string.Empty : user.User.TeamMemberId);
                    if (user.AccessType != null)
                    {
                        builder.Append(string.IsNullOrEmpty(user.AccessType.Tag) ? string.Empty : user.AccessType.Tag);
                    }
                }
            }

            if (entry.Groups != null)
            {
                foreach (var group in entry.Groups.OrderBy(g => string.IsNullOrEmpty(g.Group.GroupId) ? string.Empty : g.Group.GroupId))
                {
                    builder.Append(string.IsNullOrEmpty(group.Group.GroupId) ? string.Empty : group.Group.GroupId);
                    if (group.AccessType != null)
                    {
                        builder.Append(string.IsNullOrEmpty(group.AccessType.Tag) ? string.Empty : group.AccessType.Tag);
                    }
                }
            }

            if (entry.Invitees != null)
            {
                foreach (var invitee in entry.Invitees)
                {
                    // The null-conditional keeps an invitee with no Invitee object from throwing,
                    // so such an invitee adds only its access tag.
                    builder.Append(string.IsNullOrEmpty(invitee.Invitee?.Email) ? string.Empty : invitee.Invitee.Email);
                    if (invitee.AccessType != null)
                    {
                        builder.Append(string.IsNullOrEmpty(invitee.AccessType.Tag) ? string.Empty : invitee.AccessType.Tag);
                    }
                }
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Normalize a Dropbox path
    /// </summary>
    public static string NormalizePath(this string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        // An empty path is returned unchanged. Any other path loses all trailing slashes, so
        // "/a/b//" becomes "/a/b" and "/" becomes "".
        if (path == "")
            return path;

        if (!path.StartsWith(""))
            return "" + path.TrimEnd('/');

        return path.TrimEnd('/');
    }

    /// <summary>
    /// Remove the owner entries from the permission list
    /// </summary>
    public static List<AclItem> RemoveOwnerEntries(this List<AclItem> aclItems)
    {
        // Removes the owner entries in place and returns the same list instance, so the caller's
        // list is changed too. A null list returns null.
        aclItems?.RemoveAll(acl => AclItem.ACE_ROLE_OWNER.Equals(acl.Role));
        return aclItems;
    }
}
