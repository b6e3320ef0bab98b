/*
 * Builds a file-report writer bound to a configuration and its output folder.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Report
{
    public interface IHtmlFileReportWriterFactory
    {
        IHtmlFileReportWriter CreateHtmlFileReportWriter(Configuration configuration, string outputFolderPath);
    }
}
