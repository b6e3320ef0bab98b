namespace MelveVia.Migrate.Common.Operations
{
    /// <summary>
    /// Messages of the exceptions that report operations throw.
    /// </summary>
    public static class ExceptionConstants
    {
        public const string BadReportType = "Unsupported report type";
    }
}
