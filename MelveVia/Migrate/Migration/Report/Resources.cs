namespace MelveVia.Migrate.Migration.Report
{
    /// <summary>
    /// The report file names: the job report is {0} (the report folder) and {1} (the run's date
    /// string) formatted into ResourceReportFilename; a user's report is the prefix, the user and
    /// the date, with the HTML file type.
    /// </summary>
    internal static class Resources
    {
        internal static readonly string ResourceReportFilename = "{0}" + System.IO.Path.DirectorySeparatorChar + "MigrationReport-{1}.html";
        internal const string ResourceUserReportFilename = "UserReport-";
        internal const string ResourceHtmlFileType = ".html";
    }
}
