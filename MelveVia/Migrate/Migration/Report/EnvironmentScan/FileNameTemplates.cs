namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// The names of the CSV files a mail scan writes into its output folder.
    /// </summary>
    public static class FileNameTemplates
    {
        public const string PostExecutionMailScanReport = "MailScanReport.csv";
        public const string PostExecutionMailScanReportError = "MailScanReportErrors.csv";
    }
}
