namespace MelveVia.Migrate.Common.Operations
{
    /// <summary>
    /// Names and content type of a batch's downloaded migration report.
    /// </summary>
    public static class ReportConstants
    {
        public const string TotalPostfix = " Report.zip";

        public const string DownloadReportContentType = "application/octet-stream";
    }
}
