/*
 * Converts role and principal types between the SharePoint client library's enums and the
 * migration core's own enums, in both directions. Each conversion is a pure switch expression with
 * no shared state, so calls can happen in any order.
 */
using MelveVia.Migrate.Migration.Core;
using Microsoft.SharePoint.Client;
using SPPrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Any value not listed in a switch, such as a new enum member or a cast integer, falls to the None
/// member of the target enum instead of throwing.
/// </summary>
public static class CSOMEnumMapper
{
    /// <summary>
    /// Reviewer is not carried across by name: it becomes Owner here, and the reverse overload
    /// turns Owner back into Reviewer, so the pair round-trips every listed value.
    /// </summary>
    public static SharePointRoleType Map(RoleType roleType) => roleType switch
    {
        RoleType.None => SharePointRoleType.None,
        RoleType.Guest => SharePointRoleType.Guest,
        RoleType.Reader => SharePointRoleType.Reader,
        RoleType.Contributor => SharePointRoleType.Contributor,
        RoleType.WebDesigner => SharePointRoleType.WebDesigner,
        RoleType.Administrator => SharePointRoleType.Administrator,
        RoleType.Editor => SharePointRoleType.Editor,
        RoleType.Reviewer => SharePointRoleType.Owner,
        RoleType.System => SharePointRoleType.System,
        _ => SharePointRoleType.None
    };

    /// <summary>
    /// Inverse of the overload above; Owner maps back to Reviewer so that a role read from
    /// SharePoint and written back keeps its original value.
    /// </summary>
    public static RoleType Map(SharePointRoleType roleType) => roleType switch
    {
        SharePointRoleType.None => RoleType.None,
        SharePointRoleType.Guest => RoleType.Guest,
        SharePointRoleType.Reader => RoleType.Reader,
        SharePointRoleType.Contributor => RoleType.Contributor,
        SharePointRoleType.WebDesigner => RoleType.WebDesigner,
        SharePointRoleType.Administrator => RoleType.Administrator,
        SharePointRoleType.Editor => RoleType.Editor,
        SharePointRoleType.Owner => RoleType.Reviewer,
        SharePointRoleType.System => RoleType.System,
        _ => RoleType.None
    };

    /// <summary>
    /// Only the six listed principal kinds are carried over by name; any other value, including a
    /// combination of flags, becomes None.
    /// </summary>
    public static SharePointPrincipalType Map(SPPrincipalType principalType) => principalType switch
    {
        SPPrincipalType.None => SharePointPrincipalType.None,
        SPPrincipalType.All => SharePointPrincipalType.All,
        SPPrincipalType.SecurityGroup => SharePointPrincipalType.SecurityGroup,
        SPPrincipalType.User => SharePointPrincipalType.User,
        SPPrincipalType.DistributionList => SharePointPrincipalType.DistributionList,
        SPPrincipalType.SharePointGroup => SharePointPrincipalType.SharePointGroup,
        _ => SharePointPrincipalType.None
    };

    /// <summary>
    /// Inverse of the principal overload above. Unlisted values become None, so a flag combination
    /// does not survive a round trip.
    /// </summary>
    public static SPPrincipalType Map(SharePointPrincipalType principalType) => principalType switch
    {
        SharePointPrincipalType.None => SPPrincipalType.None,
        SharePointPrincipalType.All => SPPrincipalType.All,
        SharePointPrincipalType.SecurityGroup => SPPrincipalType.SecurityGroup,
        SharePointPrincipalType.User => SPPrincipalType.User,
        SharePointPrincipalType.DistributionList => SPPrincipalType.DistributionList,
        SharePointPrincipalType.SharePointGroup => SPPrincipalType.SharePointGroup,
        _ => SPPrincipalType.None
    };
}
