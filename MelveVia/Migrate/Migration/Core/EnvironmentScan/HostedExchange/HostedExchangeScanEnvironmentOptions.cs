/*
 * Scan options for hosted Exchange environments; the only thing it adds to its base is a report
 * type fixed to HOSTED_EXCHANGE.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.HostedExchange
{
    public class HostedExchangeScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public HostedExchangeScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType { get { return EnvironmentScanReportType.HOSTED_EXCHANGE; } }
    }
}
