namespace MelveVia.Migrate.Migration.Google.Auth;

/// <summary>
/// The numeric values may be persisted, so new members should be appended.
/// </summary>
public enum AuthenticationPlatformType
{
    GoogleAppsExport = 0,
    GoogleAppsImport = 1,
    GoogleCloudStorageExport = 2,
    GoogleCloudStorageImport = 3,
    GoogleVaultExport = 4,

    // Other spellings that callers use for the values above.
    GoogleExport = GoogleAppsExport,
    GoogleImport = GoogleAppsImport,
    Gmail = GoogleAppsExport,
    Engine = GoogleAppsImport
}
