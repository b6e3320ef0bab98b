/*
 * A Google Drive item in a scan report, typed GOOGLE_DRIVE by its constructor; ParentIds starts
 * null and the three flags start false.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveReportItem : ReportItemBase
    {
        public DriveReportItem() : base(EnvironmentScanReportType.GOOGLE_DRIVE)
        {

        }
        public List<string> ParentIds { get; set; }
        public bool IsGoogleDocument { get; set; } = false;

        public bool IsMigratable { get; set; } = false;

        public bool IsExternallyShared { get; set; } = false;
    }
}
