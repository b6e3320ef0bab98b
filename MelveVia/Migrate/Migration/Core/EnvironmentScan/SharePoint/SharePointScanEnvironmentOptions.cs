/*
 * Scan options that differ from the base options only in a read-only report type override, which
 * always returns SharePoint.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointScanEnvironmentOptions : BaseScanEnvironmentOptions
    {

        public SharePointScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType

        {
            get { return EnvironmentScanReportType.SharePoint; }
        }
    }
}
