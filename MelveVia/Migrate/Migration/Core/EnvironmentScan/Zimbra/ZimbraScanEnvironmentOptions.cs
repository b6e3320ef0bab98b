/*
 * Scan options that reuse the base options unchanged and override only ReportType, setting it to
 * Zimbra.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Zimbra
{
    public class ZimbraScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Zimbra;
    }
}
