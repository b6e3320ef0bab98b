using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;

/// <summary>
/// A scanned Box file or folder. The constructor fixes the report type to Box.
/// </summary>
public class BoxReportItem : ReportItemBase
{
    public BoxReportItem() : base(EnvironmentScanReportType.Box)
    {
    }

    /// <summary>
    /// The collaborators from outside the domain; filled only when permissions are reported, so
    /// null means "not looked at" and an empty list "none".
    /// </summary>
    public List<string> ExternalCollaborators { get; set; }
}
