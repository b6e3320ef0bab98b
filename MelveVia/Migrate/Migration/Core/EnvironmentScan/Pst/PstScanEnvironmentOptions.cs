/*
 * Scan options whose only change to BaseScanEnvironmentOptions is a ReportType override returning
 * pst.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Pst;

public class PstScanEnvironmentOptions : BaseScanEnvironmentOptions
{
    public PstScanEnvironmentOptions() { }
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.pst;
}
