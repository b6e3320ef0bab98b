/*
 * Summarises one folder's permissions: direct user and group entries, role codes in dictionaries
 * with case-insensitive keys, and inheritance and team-folder flags. The constructor starts every
 * collection empty and inheritance on.
 */
namespace MelveVia.Migrate.Migration.Dropbox.Models;

using System;
using System.Collections.Generic;

/// <summary>
/// Permission/membership summary for a single Dropbox folder.
/// </summary>
[Serializable]
public class FolderPermissionSummary
{
    public FolderPermissionSummary()
    {
        DirectMemberEmails = new List<string>();
        // Keys that differ only in letter case map to the same entry, for members and groups
        // alike.
        MemberRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        DirectGroupNames = new List<string>();
        GroupRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // A new summary counts the folder as inheriting permissions until a caller clears this
        // flag.
        IsInherit = true;
    }

    public string FolderId { get; set; }

    /// <summary>
    /// Direct member emails (not groups).
    /// </summary>
    public List<string> DirectMemberEmails { get; set; }

    public Dictionary<string, int> MemberRoles { get; set; }

    /// <summary>
    /// Direct group names.
    /// </summary>
    public List<string> DirectGroupNames { get; set; }

    public Dictionary<string, int> GroupRoles { get; set; }

    public bool IsInherit { get; set; }

    public bool IsTeamFolder { get; set; }


    public bool ExportedWithInheritedPermissionsDisabled { get; set; }
}
