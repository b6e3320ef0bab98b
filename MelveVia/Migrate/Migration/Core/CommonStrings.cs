/*
 * Holds the fixed texts reported when the licence server refuses a migration. They are
 * compile-time constants, so every assembly that uses one has the text copied in when it is built,
 * and a change here reaches that assembly only when it is rebuilt.
 */
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The messages shown when the licence server refuses a migration.
    /// </summary>
    public static class CommonStrings
    {
        public const string LicenseActivationErrorWarning = "The licence is not valid or has not been activated.";
        public const string LicenseExpiredErrorWarning = "The licence has expired.";
        public const string LicenseInvalidPlatformError = "The licence does not cover this migration platform.";
        public const string UsageLimitReached = "The usage limit of the licence has been reached.";
        public const string LicenseExceededLicense = "The number of licences has been exceeded.";
        public const string DeleteMigrationsNotAllowed = "Deleting migrations is not allowed by the licence.";
        public const string LicenseInvalidMigrationTypeError = "The licence does not cover this migration type.";
        public const string QueryMaxDurationReached = "The maximum query duration of the licence has been reached.";
        /// <summary>
        /// This text speaks of one item, where the texts above speak of the licence or the
        /// migration as a whole.
        /// </summary>
        public const string DUPLICATE_TRANSFER_DETECTION = "This item has already been migrated under the licence.";
    }
}
