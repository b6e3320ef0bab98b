/*
 * Exchange scan options; the only override is ReportType, which returns Exchange so code that
 * holds the base options type can tell this variant apart.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Exchange;

public class ExchangeScanEnvironmentOptions : BaseScanEnvironmentOptions
{
    public ExchangeScanEnvironmentOptions()
    {
            
    }

    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Exchange;
}
