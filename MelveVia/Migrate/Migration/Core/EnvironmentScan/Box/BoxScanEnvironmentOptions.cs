using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;

/// <summary>
/// Per-platform options differ only in the report type they state.
/// </summary>
public class BoxScanEnvironmentOptions : BaseScanEnvironmentOptions
{
    /// <summary>
    /// Always Box; it has no setter.
    /// </summary>
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Box;
}
