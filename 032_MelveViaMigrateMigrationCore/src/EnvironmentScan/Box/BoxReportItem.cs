using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;

/// <summary>
/// A Box item of the scan report; the constructor fixes the report type to Box.
/// </summary>
public class BoxReportItem : ReportItemBase
{
    public BoxReportItem() : base(EnvironmentScanReportType.Box)
    {
    }

    /// <summary>
    /// The logins of the item's collaborators from outside the domain.
    /// </summary>
    public List<string> ExternalCollaborators { get; set; }
}
