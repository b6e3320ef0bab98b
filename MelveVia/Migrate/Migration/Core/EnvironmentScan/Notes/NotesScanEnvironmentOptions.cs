namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Notes
{
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    /// Defines notes specific environment scan options.
    /// </summary>
    public class NotesScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotesScanEnvironmentOptions"/> class.
        /// </summary>
        public NotesScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Gets report type which generates the report.
        /// </summary>
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.NotesReport;
    }
}
