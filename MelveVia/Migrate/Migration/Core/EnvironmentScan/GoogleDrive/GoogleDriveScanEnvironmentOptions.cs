/*
 * Scan options for Google Drive environments; the only thing it adds to its base is a report type
 * fixed to GOOGLE_DRIVE.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public GoogleDriveScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType { get { return EnvironmentScanReportType.GOOGLE_DRIVE; } }
    }
}
