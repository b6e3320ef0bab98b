namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Date formats of the scan reports.
    /// </summary>
    public static class DateTimeFormat
    {
        public const string Full = "yyyy-MM-dd HH:mm:ss";
    }
}
