/*
 * Builds MigrationApiExportSettings from a configuration's migration platform, a user type and a
 * user id. GetMigrationApiExportSettings checks its arguments and uses a nested switch on platform
 * and user type to pick a source type and an optional item type. It rejects combinations that
 * produce neither, then fills SiteUrl through GetSiteUrl. GetSiteUrl returns a fixed URL constant
 * for each platform, or for some platforms loads a value from an InternalObjectCache scoped to the
 * user id. The two switches list different platforms, so a platform can pass the first and still
 * be rejected by the second.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using System;
using System.Runtime.CompilerServices;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportSettingsHelper
    {
        public const string OTHER_SOURCE_TYPE = "Other";
        public const string SHAREPOINT_ONPREM_SERVER_SOURCE_TYPE = "SharePointOnPremServer";
        public const string FILE_SHARE_SOURCE_TYPE = "FileShare";
        public const string SHAREPOINT_ONLINE_SOURCE_TYPE = "SharePointOnline";
        public const string ONEDRIVE_SOURCE_TYPE = "OneDrive";
        public const string GOOGLE_DRIVE_SOURCE_TYPE = "GoogleDrive";
        public const string GOOGLE_SHARED_DRIVE_SOURCE_TYPE = "GoogleSharedDrive";
        public const string AMAZON_STORAGE_SOURCE_TYPE = "AmazonS3";
        public const string GOOGLE_TAKEOUT_SOURCE_TYPE = "GoogleTakeout";
        public const string HTTP_AZURE_COM = "http://azure.com";
        public const string HTTP_AMAZON_COM = "http://amazon.com";
        public const string HTTP_GCP_COM = "http://gcp.com";
        public const string HTTP_GOOGLE_TAKEOUT_COM = "http://googletakeout.com";
        public const string HTTP_GOOGLE_VAULT_COM = "http://googlevault.com";
        public const string HTTP_DROPBOX_COM = "http://dropbox.com";
        public const string HTTP_BOX_COM = "http://box.com";
        public const string HTTP_GOOGLE_COM = "http://google.com";
        public const string FILE_SYSTEM = "http://LocalFileSystem";

        public static MigrationApiExportSettings GetMigrationApiExportSettings(Configuration configuration, UserType userType, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // Starts as Other with no item type, and this pair is what the check after the switch
            // tests, so any branch that leaves both untouched ends in an exception.
            var apiSourceType = OTHER_SOURCE_TYPE;
            string itemType = null;
            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.FileSystem:
                    // Under FileSystem only FileShare users get their own source type. Box users
                    // keep Other but get item type "Box". Any other user type, such as OneDrive,
                    // keeps the starting pair and throws below.
                    switch (userType)
                    {
                        case UserType.FileShare:
                            apiSourceType = FILE_SHARE_SOURCE_TYPE;
                            break;
                        case UserType.Box:
                            itemType = "Box";
                            break;
                    }
                    break;
                case MigrationPlatformExport.SharePointOnline:
                    // OneDrive and its two destination variants share the OneDrive source type.
                    // User types other than these and FileShare fall through to the unsupported
                    // check.
                    switch (userType)
                    {
                        case UserType.FileShare:
                            apiSourceType = FILE_SHARE_SOURCE_TYPE;
                            break;
                        case UserType.OneDrive:
                        case UserType.OneDriveDestination:
                        case UserType.OneDriveDestinationMultipathExploration:
                            apiSourceType = ONEDRIVE_SOURCE_TYPE;
                            break;
                    }
                    break;
                case MigrationPlatformExport.AmazonS3:
                    apiSourceType = AMAZON_STORAGE_SOURCE_TYPE;
                    break;
                case MigrationPlatformExport.GoogleDriveLibrary:
                    apiSourceType = GOOGLE_DRIVE_SOURCE_TYPE;
                    break;
                case MigrationPlatformExport.AzureStorage:
                case MigrationPlatformExport.BoxStorage:
                case MigrationPlatformExport.DropboxStorage:
                case MigrationPlatformExport.GoogleVault:
                    // Uses the enum member name as the source type, so AzureStorage yields
                    // "AzureStorage" rather than one of the constants.
                    apiSourceType = configuration.MigrationPlatform.ToString();
                    break;
                case MigrationPlatformExport.SharePointOnPrem:
                case MigrationPlatformExport.OneDrive:
                case MigrationPlatformExport.MicrosoftTeams:
                    apiSourceType = GOOGLE_TAKEOUT_SOURCE_TYPE;
                    break;
                default:
                    // Any platform not listed sets a non-null item type, so it always passes the
                    // check below. For example, GoogleTakeout gives source Other with item
                    // "GoogleTakeout".
                    itemType = configuration.MigrationPlatform.ToString();
                    break;               
            }

            // Only the untouched Other/null pair is rejected; Other together with an item type is
            // accepted.
            if (apiSourceType.Equals(OTHER_SOURCE_TYPE) && itemType == null)
            {
                throw new SharePointMigrationException($"Unsupported migration platform");
            }

            // GetSiteUrl runs only after validation, so an unsupported combination throws before
            // any cache load.
            return new MigrationApiExportSettings(apiSourceType, itemType)
            {
                SiteUrl = GetSiteUrl(configuration, userId) 
            };
        }

        /// <summary>
        /// Platforms not listed here throw ArgumentOutOfRangeException, even when the first switch
        /// accepted them through its default branch.
        /// </summary>
        private static string GetSiteUrl(Configuration configuration, string userId)
        {
            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.AmazonS3:
                    return HTTP_AMAZON_COM;
                case MigrationPlatformExport.FileSystem:
                    return FILE_SYSTEM;
                case MigrationPlatformExport.AzureStorage:
                    return HTTP_AZURE_COM;
                case MigrationPlatformExport.BoxStorage:
                    return HTTP_BOX_COM;
                case MigrationPlatformExport.GoogleTakeout:
                    return HTTP_GOOGLE_TAKEOUT_COM;
                case MigrationPlatformExport.SharePointOnline:
                case MigrationPlatformExport.SharePointOnPrem:
                case MigrationPlatformExport.OneDrive:
                case MigrationPlatformExport.MicrosoftTeams:
                    // Builds a new cache for each call from the configuration and user id, and
                    // returns its loaded Value as the site URL.
                    var cache = new InternalObjectCache(configuration, null) { UserId = userId };
                    cache.Load("BoxCachedConfiguration");
                    return cache.Value;
                case MigrationPlatformExport.DropboxStorage:
                    return HTTP_DROPBOX_COM;
                case MigrationPlatformExport.GoogleVault:
                    return HTTP_GOOGLE_VAULT_COM;
                case MigrationPlatformExport.GoogleSharedDrive:
                    return HTTP_GOOGLE_COM;
                case MigrationPlatformExport.GoogleDriveLibrary:
                    return HTTP_GCP_COM;
                default:
                    throw new ArgumentOutOfRangeException($"{configuration.MigrationPlatform} is not supported");
            }
        }
    }
}
