using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

public static class MimeTypesHelper
{
    // Gmail not support 'application/vnd.google-apps.shortcut', because treats like this mime type as file
    public static List<string> GoogleMimeTypes = new List<string>
    {
        "application/vnd.google-apps.document",
        "application/vnd.google-apps.drawing",
        "application/vnd.google-apps.presentation",
        "application/vnd.google-apps.spreadsheet"
    };

    public static List<string> GoogleDocMimeTypes = new List<string>
    {
         "application/vnd.google-apps.document",
         "application/vnd.google-apps.presentation",
         "application/vnd.google-apps.spreadsheet"
    };

    // until authors will not tell about support it
    public static List<string> UnmigratableGoogleMimeTypes = new List<string>
    {
        // analytics SaaS reports have no migratable drive item.
        "application/vnd.google-analytics.rap.report",
        "application/vnd.google-apps.site"
    };

    public static List<string> UncopyableToGoogleMimeTypes = new List<string>
    {
        // google maps do not have API so we cannot copy it to google target.
        "application/vnd.google-apps.map"
    };

    /// <summary>
    /// Empty or null types count as migratable. Maps and drive-sdk types are blocked only for
    /// Google imports.
    /// </summary>
    public static bool IsUnmigratableGoogleMimeTypes(string mimeType, MigrationPlatformImport platformImport)
    {
        if (string.IsNullOrEmpty(mimeType))
        {
            return false;
        }

        if (UnmigratableGoogleMimeTypes.Contains(mimeType))
        {
            return true;
        }

        if (PlatformHelper.IsGoogleImport(platformImport))
        {
            if (UncopyableToGoogleMimeTypes.Contains(mimeType))
            {
                return true;
            }

            // The match is by prefix, because third-party app types carry an app-specific suffix
            // after this prefix.
            if (mimeType.StartsWith("application/vnd.google-apps.drive-sdk"))
            {
                return true;
            }
        }

        return false;   
    }

    /// <summary>
    /// Drawings are left out here, unlike GoogleMimeTypes. The match is exact and case-sensitive.
    /// </summary>
    public static bool IsGoogleDocMimeTypes(string mimeType)
    {
        return GoogleDocMimeTypes.Contains(mimeType);
    }
}
