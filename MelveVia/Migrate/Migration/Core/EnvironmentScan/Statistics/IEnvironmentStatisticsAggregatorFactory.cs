/*
 * Creates a statistics aggregator for a configuration, an environment scan report type and a scan
 * source option.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public interface IEnvironmentStatisticsAggregatorFactory
    {
        IEnvironmentStatisticsAggregator CreateStatisticsAgregator(Configuration configuration, EnvironmentScanReportType reportType, ScanSourceOption scanSourceOption);
    }
}
