/*
 * One Google Drive file row in a scan report; the constructor fixes the base report type to
 * GOOGLE_DRIVE, and permission counts and external flags start at zero or false.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveFileReportItem : ReportItemBase
    {
        public DriveFileReportItem() : base(EnvironmentScanReportType.GOOGLE_DRIVE)
        {
        }


        public string Title { get; set; }
        public string UserId { get; set; }
        public long PermissionCountEdit { get; set; } = 0;
        public long PermissionCountTotal { get; set; } = 0;
        public bool ExternallyShared { get; set; } = false;
        public bool ExternallyOwned { get; set; } = false;
    }
}
