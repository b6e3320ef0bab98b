/*
 * Builds the report generator for one environment scan run. The HTML mail writer, database access
 * creator and CSV mail writer are injected once and shared by every generator this factory
 * creates. The HTML file writer is new for each call, because it depends on the run's
 * configuration and output folder.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentScanReportGeneratorFactory : IEnvironmentScanReportGeneratorFactory
    {
        private readonly IHtmlFileReportWriterFactory _htmlFileReportWriterFactory;
        private readonly IHtmlMailReportWriter _htmlMailReportWriter;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly ICsvMailReportWriter _csvMailReportWriter;

        public EnvironmentScanReportGeneratorFactory(IHtmlMailReportWriter htmlMailReportWriter,
                                                      IHtmlFileReportWriterFactory htmlFileReportWriterFactory,
                                                      IDbAccessCreator dbAccessCreator,
                                                      ICsvMailReportWriter csvMailReportWriter)
        {
            // Each of the four dependencies is checked for null here, so a missing one fails at
            // construction and not later while a report is being generated.
            _htmlMailReportWriter = htmlMailReportWriter ?? throw new ArgumentNullException(nameof(htmlMailReportWriter));
            _htmlFileReportWriterFactory = htmlFileReportWriterFactory ?? throw new ArgumentNullException(nameof(htmlFileReportWriterFactory));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _csvMailReportWriter = csvMailReportWriter ?? throw new ArgumentNullException(nameof(csvMailReportWriter));
        }

        public IEnvironmentScanReportGenerator CreateScanReportGenerator(IEnvironmentStatisticsAggregator statisticsAggregator, Configuration configuration, BaseScanEnvironmentOptions options)
        {
            // The options argument is dereferenced for OutputFolderPath, so it must not be null.
            // The file writer is then handed to the generator together with the shared writers and
            // the caller's aggregator.
            var htmlFileReportWriter = _htmlFileReportWriterFactory.CreateHtmlFileReportWriter(configuration, options.OutputFolderPath);
            return new EnvironmentScanReportGenerator(configuration, _htmlMailReportWriter, htmlFileReportWriter, statisticsAggregator, _dbAccessCreator, _csvMailReportWriter);
        }
    }
}
