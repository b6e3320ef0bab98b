/*
 * Creates a new statistics aggregator for each call, passing the run's configuration, report type
 * and scan source. The one database access creator injected here is shared by all of them. Each
 * aggregator opens its tables and builds its queries inside its own constructor.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentStatisticsAggregatorFactory : IEnvironmentStatisticsAggregatorFactory
    {
        private readonly IDbAccessCreator _dbAccessCreator;

        public EnvironmentStatisticsAggregatorFactory(IDbAccessCreator dbAccessCreator)
        {
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
        }

        public IEnvironmentStatisticsAggregator CreateStatisticsAgregator(Configuration configuration, EnvironmentScanReportType reportType, ScanSourceOption scanSourceOption)
        {
            return new EnvironmentStatisticsAggregator(configuration, reportType, scanSourceOption, _dbAccessCreator);
        }
    }
}
