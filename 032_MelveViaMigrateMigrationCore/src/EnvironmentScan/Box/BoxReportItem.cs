<<<<<<< HEAD
using System.Collections.Generic;
=======
>>>>>>> h/connectors
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;

/// <summary>
<<<<<<< HEAD
/// A scanned Box file or folder. The constructor fixes the report type to Box. Written from its
/// callers (the Box scanner and BoxItemValidator); the recovered source lacks it.
=======
/// A Box item of the scan report; the constructor fixes the report type to Box.
>>>>>>> h/connectors
/// </summary>
public class BoxReportItem : ReportItemBase
{
    public BoxReportItem() : base(EnvironmentScanReportType.Box)
    {
    }

    /// <summary>
<<<<<<< HEAD
    /// The collaborators from outside the domain; filled only when permissions are reported, so
    /// null means "not looked at" and an empty list "none".
=======
    /// The logins of the item's collaborators from outside the domain.
>>>>>>> h/connectors
    /// </summary>
    public List<string> ExternalCollaborators { get; set; }
}
