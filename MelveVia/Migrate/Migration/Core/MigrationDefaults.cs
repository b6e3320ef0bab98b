namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Values a run writes as an item's status.
    /// </summary>
    public static class MigrationDefaults
    {
        /// <summary>
        /// The status (and results code) of an item stopped because the licence expired.
        /// </summary>
        public const string CsvCodeLicenseExpired = "LicenseExpired";
    }
}
