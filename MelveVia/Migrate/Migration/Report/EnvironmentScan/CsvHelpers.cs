namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Values of the scan's item list.
    /// </summary>
    public static class CsvHelpers
    {
        /// <summary>
        /// The export type of the entry that stands for all users rather than one user.
        /// </summary>
        public const string FileAttributeForAlluser = "AllUsers";
    }
}
