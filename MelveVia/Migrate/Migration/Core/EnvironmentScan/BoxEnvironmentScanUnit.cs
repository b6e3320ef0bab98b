/*
 * Extends the base scan row with Box collaboration figures; both constructors add nothing of their
 * own and leave the work to the base.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

/// <summary>
/// Box item result: one counter per collaboration role, and the limited-access figures shared
/// with the other platforms' units.
/// </summary>
public class BoxEnvironmentScanUnit : BaseEnvironmentScanUnit
{
    public BoxEnvironmentScanUnit()
    {
    }

    /// <summary>
    /// The base copies Limitations and LimitationsReason from the result only when it is not null,
    /// so a null result leaves both empty.
    /// </summary>
    public BoxEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
    {
    }

    /// <summary>
    /// Role counters start at zero, so an unfilled row reads as no collaborators rather than
    /// unknown.
    /// </summary>
    public int CoOwner { get; set; }
    public int Editor { get; set; }
    public int ViewerUploader { get; set; }
    public int PreviewerUploader { get; set; }
    public int Viewer { get; set; }
    public int Previewer { get; set; }
    public int Uploader { get; set; }
    public bool RequiresLimitedAccess { get; set; }
    public string LimitedAccessReason { get; set; } = string.Empty;
    public int UniqueCollaboratorsCount { get; set; }
    public int RemovedMembersCount { get; set; }
    public int DowngradedRolesCount { get; set; }
    public string RestrictionType { get; set; } = string.Empty;
}
