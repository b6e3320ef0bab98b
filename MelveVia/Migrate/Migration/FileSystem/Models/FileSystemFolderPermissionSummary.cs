using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.FileSystem.Models;

/// <summary>
/// ToString returns this object as JSON through Newtonsoft.
/// </summary>
[Serializable]
public class FileSystemFolderPermissionSummary
{
    public string FolderPath { get; set; } = string.Empty;
    /// <summary>
    /// Emails of the folder's direct members.
    /// </summary>
    public List<string> DirectMemberEmails { get; set; } = new();

    /// <summary>
    /// Maps each direct member email to a role value.
    /// </summary>
    public Dictionary<string, int> MemberRoles { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True when inheritance is disabled on this folder.
    /// </summary>
    public bool HasDisabledInheritance { get; set; }

    /// <summary>
    /// True when this folder has at least one direct Deny ACE.
    /// </summary>
    public bool HasDenyAces { get; set; }

    /// <summary>
    /// True when the folder was exported with inherited permissions disabled.
    /// </summary>
    public bool ExportedWithInheritedPermissionsDisabled { get; set; }

    /// <summary>
    /// True when a folder higher up the tree has broken inheritance.
    /// </summary>
    public bool HasRestrictedAncestor { get; set; }

    /// <summary>
    /// The length of FolderPath.
    /// </summary>
    [JsonIgnore]
    public int Length => FolderPath.Length;

    /// <summary>
    /// The number of folders in FolderPath ("C:\a\b" is 2 deep, a root 0).
    /// </summary>
    [JsonIgnore]
    public int Depth => FolderPath.TrimEnd('\\', '/').Count(c => c == '\\' || c == '/') - (FolderPath.StartsWith(@"\\") ? 3 : 0);

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
