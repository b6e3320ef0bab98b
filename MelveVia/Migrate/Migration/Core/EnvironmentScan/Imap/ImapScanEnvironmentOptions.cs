/*
 * Scan options for IMAP environments, adding nothing to its base but a report type fixed to IMAP.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Imap
{
    public class ImapScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public ImapScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.IMAP;
    }
}
