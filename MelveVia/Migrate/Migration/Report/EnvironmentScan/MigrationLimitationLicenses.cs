using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// The scan limits as the report names them: 5,000 items for an Office 365 target and 400,000
    /// items for a shared drive (OverLimitChecker's limits).
    /// </summary>
    public static class MigrationLimitationLicenses
    {
        public const MigrationLimitType PreventExportOver5000ItemsLimitNyLicense = MigrationLimitType.Office365OverLimit;
        public const MigrationLimitType PreventExportOver400000ItemsPerDayLimitByLicense = MigrationLimitType.SharedDriveOverLimit;
    }
}
