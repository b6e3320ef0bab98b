/*
 * Scan options that differ from the base options only in their report type, which is fixed to
 * OneDrive by a read-only override.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    public class OneDriveScanEnvironmentOptions : BaseScanEnvironmentOptions
    {

        public OneDriveScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.OneDrive; }
        }
    }
}
