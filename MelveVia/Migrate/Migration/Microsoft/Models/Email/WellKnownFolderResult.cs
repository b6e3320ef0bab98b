/*
 * Records the result of resolving one well-known mail folder. The constructor fixes its well-known
 * name, its type and whether to scan it (true unless stated otherwise), and the caller fills in
 * the remaining properties afterwards.
 */
#region

using MelveVia.Migrate.Migration.Core.Enums;
using Microsoft.Graph.Models;
using Newtonsoft.Json;

#endregion

namespace MelveVia.Migrate.Migration.Microsoft.Models.Email;

public class WellKnownFolderResult
{
    public WellKnownFolderResult(string wellKnownName, MsGraphEnumUtil.WellKnownFolderType wellKnownType,
        bool shouldScan = true)
    {
        WellKnownName = wellKnownName;
        WellKnownType = wellKnownType;
        ShouldScan = shouldScan;
    }

    public bool ShouldScan { get; set; }
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string WellKnownName { get; set; }
    public MsGraphEnumUtil.WellKnownFolderType WellKnownType { get; set; }

    public int TotalItemCount { get; set; }

    public int UnreadItemCount { get; set; }

    public bool IsHidden { get; set; }

    public string ParentFolderId { get; set; }

    public string ErrorMessage { get; set; }

    public MailFolder Folder { get; set; }

    /// <summary>
    /// Newtonsoft.Json serializes every public property, so a non-null Folder is written out in
    /// full as well.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
