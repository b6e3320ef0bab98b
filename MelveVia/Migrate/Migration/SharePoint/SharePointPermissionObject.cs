/*
 * Carries one permission entry for JSON through Newtonsoft.Json: member, whether it is a user,
 * role, access rights and a bit mask as text. The explicit property names equal the C# names, so
 * renaming a property keeps the JSON keys.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace MelveVia.Migrate.Migration.SharePoint;

[DebuggerDisplay("MemberName = {MemberName}, RoleName = {RoleName}, AccessRights = {AccessRights}")]
public class SharePointPermissionObject
{
    [JsonProperty("MemberName")]
    public string MemberName { get; set; }

    [JsonProperty("MemberIsUser")]
    public bool MemberIsUser { get; set; }

    [JsonProperty("RoleName")]
    public string RoleName { get; set; }

    [JsonProperty("AccessRights")]
    public string AccessRights { get; set; }

    [JsonProperty("PermissionsBitMask")]
    public string PermissionsBitMask { get; set; }
}
