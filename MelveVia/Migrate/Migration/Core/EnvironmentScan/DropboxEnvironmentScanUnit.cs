/*
 * Holds one Dropbox item's scan result. It records whether the item is a team folder or lies
 * inside one, how many users, groups and invitees hold editor or viewer roles, and the
 * limited-access details. Both constructors start the two string fields as empty strings rather
 * than null.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

public class DropboxEnvironmentScanUnit : BaseEnvironmentScanUnit
{
    public DropboxEnvironmentScanUnit() : base()
    {
        LimitedAccessReason = string.Empty;
        RestrictionType = string.Empty;
    }

    /// <summary>
    /// Hands the validation result to the base class, then applies the same string defaults as the
    /// parameterless constructor.
    /// </summary>
    public DropboxEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
    {
        LimitedAccessReason = string.Empty;
        RestrictionType = string.Empty;
    }

    public bool IsTeamFolder { get; set; }
    public bool InsideTeamFolder { get; set; }
    /// <summary>
    /// Each kind of member (users, groups, invitees) has one count for editors and one for viewers.
    /// </summary>
    public int UsersEditor { get; set; }
    public int UsersViewer { get; set; }
    public int GroupsEditor { get; set; }
    public int GroupsViewer { get; set; }
    public int InviteesEditor { get; set; }
    public int InviteesViewer { get; set; }
    public bool RequiresLimitedAccess { get; set; }
    public string LimitedAccessReason { get; set; } = string.Empty;
    public int RemovedMembersCount { get; set; }
    public int DowngradedRolesCount { get; set; }
    public string RestrictionType { get; set; } = string.Empty;
}
