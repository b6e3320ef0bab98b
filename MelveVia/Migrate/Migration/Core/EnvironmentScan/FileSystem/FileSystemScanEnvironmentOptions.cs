/*
 * Scan options for file system environments; the only thing it adds to its base is a report type
 * fixed to FILESYSTEM.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.FileSystem
{
    public class FileSystemScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public FileSystemScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType { get { return EnvironmentScanReportType.FILESYSTEM; } }
    }
}
