/*
 * Holds the portal's maintenance-tab notification keys as constants. Each value spells its own
 * nesting path plus its name, so every key stays distinct even where constant names repeat across
 * sections.
 */
namespace ObbeNo.Localization;

/// <summary>
/// Keys of the portal's notification texts, by the page that shows them. The resources that hold
/// their texts are not in the repository: each key is its own path.
/// </summary>
public static class LocalizationKeys
{
    /// <summary>
    /// Nested classes group the keys by section. A new key keeps the MaintenanceTab.Section.NAME
    /// pattern, since CLEAR_TOKENS_SUCCESS_MSG appears in four sections and only the path tells
    /// them apart.
    /// </summary>
    public static class MaintenanceTab
    {
        /// <summary>
        /// The Google section has a success key for tokens, plus paired success and fail keys for
        /// both the Drive and the Vault mappings.
        /// </summary>
        public static class ClearCacheGoogle
        {
            public const string CLEAR_TOKENS_SUCCESS_MSG = "MaintenanceTab.ClearCacheGoogle.CLEAR_TOKENS_SUCCESS_MSG";
            public const string CLEAR_GOOGLE_DRIVE_MAPPINGS_SUCCESS_MSG = "MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_DRIVE_MAPPINGS_SUCCESS_MSG";
            public const string CLEAR_GOOGLE_DRIVE_MAPPINGS_FAIL_MSG = "MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_DRIVE_MAPPINGS_FAIL_MSG";
            public const string CLEAR_GOOGLE_VAULT_MAPPINGS_SUCCESS_MSG = "MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_VAULT_MAPPINGS_SUCCESS_MSG";
            public const string CLEAR_GOOGLE_VAULT_MAPPINGS_FAIL_MSG = "MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_VAULT_MAPPINGS_FAIL_MSG";
        }

        /// <summary>
        /// The Office365, Box and Dropbox sections each pair a token success key with a fail key.
        /// </summary>
        public static class ClearCacheOffice365
        {
            public const string CLEAR_TOKENS_SUCCESS_MSG = "MaintenanceTab.ClearCacheOffice365.CLEAR_TOKENS_SUCCESS_MSG";
            public const string CLEAR_TOKENS_FAIL_MSG = "MaintenanceTab.ClearCacheOffice365.CLEAR_TOKENS_FAIL_MSG";
        }

        public static class ClearCacheBox
        {
            public const string CLEAR_TOKENS_SUCCESS_MSG = "MaintenanceTab.ClearCacheBox.CLEAR_TOKENS_SUCCESS_MSG";
            public const string CLEAR_TOKENS_FAIL_MSG = "MaintenanceTab.ClearCacheBox.CLEAR_TOKENS_FAIL_MSG";
        }

        public static class ClearCacheDropbox
        {
            public const string CLEAR_TOKENS_SUCCESS_MSG = "MaintenanceTab.ClearCacheDropbox.CLEAR_TOKENS_SUCCESS_MSG";
            public const string CLEAR_TOKENS_FAIL_MSG = "MaintenanceTab.ClearCacheDropbox.CLEAR_TOKENS_FAIL_MSG";
        }

        /// <summary>
        /// Success and fail keys for the outcome of clearing migration history.
        /// </summary>
        public static class ClearMigrationHistory
        {
            public const string CLEAR_HISTORY_SUCCESS_MSG = "MaintenanceTab.ClearMigrationHistory.CLEAR_HISTORY_SUCCESS_MSG";
            public const string CLEAR_HISTORY_FAIL_MSG = "MaintenanceTab.ClearMigrationHistory.CLEAR_HISTORY_FAIL_MSG";
        }
    }
}
