namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Groupwise
{
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    /// Defines GroupWise specific environment scan options.
    /// </summary>
    public class GroupWiseScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupWiseScanEnvironmentOptions"/> class.
        /// </summary>
        public GroupWiseScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Gets report type which generates the report.
        /// </summary>
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.GroupwiseReport;
    }
}
