/*
 * Report item for Dropbox scans; the constructor fixes the report type to Dropbox and adds one
 * team-membership flag.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;

public class DropboxReportItem : ReportItemBase
{
    public DropboxReportItem() : base(EnvironmentScanReportType.Dropbox)
    {
    }

    public bool AllUsersFromSameTeam { get; set; }
}
