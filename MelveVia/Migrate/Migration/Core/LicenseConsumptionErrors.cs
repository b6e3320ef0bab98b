/*
 * Keeps the refusal codes as string constants whose values spell out their own field names
 * exactly, so a code received as text matches its constant by plain, case-sensitive string
 * equality; a code outside this set matches none of them.
 */
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The error codes that the licence server answers a refused consumption with.
    /// </summary>
    public static class LicenseConsumptionErrors
    {
        public const string InvalidLicense = "InvalidLicense";
        public const string ExpiredLicense = "ExpiredLicense";
        public const string InvalidPlatform = "InvalidPlatform";
        public const string MigrationQuotaReached = "MigrationQuotaReached";
        public const string ExceededLicense = "ExceededLicense";
        public const string DeleteNotAllowed = "DeleteNotAllowed";
        public const string ConfigurationNotForShare = "ConfigurationNotForShare";
        public const string QueryMaxDurationReached = "QueryMaxDurationReached";
        public const string DuplicateTransfer = "DuplicateTransfer";
    }
}
