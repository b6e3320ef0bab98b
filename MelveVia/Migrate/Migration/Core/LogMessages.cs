/*
 * Keeps the engine's log and exception texts as constants: those with {0} are format templates for
 * one argument, the rest are fixed texts or fragments joined with other text.
 */
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Log and exception texts of the engine.
    /// </summary>
    public static class LogMessages
    {
        public const string CONFIGURATION_IS_NULL_ERROR = "configuration";
        public const string UNEXPECTED_NULL_PARAMETER = "An unexpected null parameter was passed.";

        // SharePoint and Teams environment scan.
        public const string SHPT_PROCESS_ITEM_FAILED = "SharePoint scan of {0} failed";
        public const string SHPT_SCAN_USERNAME_NOT_EMAIL = "Scan user name {0} is not an email address";
        public const string SHPT_SCAN_USERNAME_CONVERTED_TO_EMAIL = "Scan user name converted to {0}";
        public const string SHPT_LIBRARY_READ_FAILED = "Unable to read the libraries of";
        public const string SHPT_LIBRARY_READ_FAILED_DETAIL = "Unable to read a library: {0}";
        /// <summary>
        /// This ends on "for", and TEAMS_SET_VIA_WEBURI opens with a full stop, so the pair reads
        /// as one sentence when a name is placed between them.
        /// </summary>
        public const string TEAMS_GROUP_NOT_FOUND_GRAPH = "No Microsoft 365 group was found through Microsoft Graph for";
        public const string TEAMS_SET_VIA_WEBURI = ". Give the team's site by its web address instead.";
    }
}
