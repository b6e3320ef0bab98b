/*
 * Creates a scan report generator from a statistics aggregator, a configuration and scan options,
 * tying each generator to the aggregator it is given.
 */
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public interface IEnvironmentScanReportGeneratorFactory
    {
        IEnvironmentScanReportGenerator CreateScanReportGenerator(IEnvironmentStatisticsAggregator statisticsAggregator, Configuration configuration, BaseScanEnvironmentOptions options);
    }
}
