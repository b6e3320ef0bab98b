namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Formats of the scan reports' figures.
    /// </summary>
    internal static class Extensions
    {
        internal static class ReportFormatting
        {
            /// <summary>
            /// A count with group separators (1,234).
            /// </summary>
            public const string Count = "N0";
        }
    }
}
