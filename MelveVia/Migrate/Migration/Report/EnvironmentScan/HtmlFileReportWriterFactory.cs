/*
 * Creates HTML report writers for an environment scan, building each one from the given
 * configuration and output folder path.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan {

    public class HtmlFileReportWriterFactory : IHtmlFileReportWriterFactory {

        /// <summary>
        /// Each call returns a new writer; the factory keeps no state between calls.
        /// </summary>
        public IHtmlFileReportWriter CreateHtmlFileReportWriter(Configuration configuration, string outputFolderPath) => new HtmlFileReportWriter(configuration, outputFolderPath);
    }
}
