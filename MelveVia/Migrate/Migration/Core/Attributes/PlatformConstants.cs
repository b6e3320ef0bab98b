/*
 * Groups platform string constants into two nested static classes: Icons holds site-relative image
 * paths and Routes holds route names. Because every member is const, its value is copied into each
 * calling assembly at build time, so changing a value needs those callers rebuilt as well. The two
 * classes are not paired one to one, so code that looks up an icon for a route cannot assume a
 * match exists.
 */
namespace MelveVia.Migrate.Migration.Core.Attributes
{
    public static class PlatformConstants
    {
        /// <summary>
        /// Each path starts at /Content/icons and ends in -hi.png. OFFICE_ARCHIVE_ICON has no
        /// matching route, while the Lotus Notes, GroupWise and both storage Import routes have no
        /// icon of their own.
        /// </summary>
        public static class Icons
        {
            public const string GOOGLE_APPS_ICON = "/Content/icons/gmail-hi.png";
            public const string PST_ARCHIVE_ICON = "/Content/icons/pst-hi.png";
            public const string EXCHANGE_ICON = "/Content/icons/exchange-hi.png";
            public const string OFFICE_ICON = "/Content/icons/office365-hi.png";
            public const string OFFICE_ARCHIVE_ICON = "/Content/icons/365archive-hi.png";
            public const string SCALIX_ICON = "/Content/icons/scalix-hi.png";
            public const string IMAP_ICON = "/Content/icons/imap-hi.png";
            public const string ZIMBRA_ICON = "/Content/icons/zimbra-hi.png";
            public const string FILE_SYSTEM_ICON = "/Content/icons/filesystem-hi.png";
            public const string BOX_ICON = "/Content/icons/box-hi.png";
            public const string DROBBOX_ICON = "/Content/icons/dropbox-hi.png";
            public const string SHARE_POINT_ICON = "/Content/icons/sharepoint-hi.png";
            public const string HOSTED_EXCHANGE_ICON = "/Content/icons/hosted-exchange-hi.png";
            public const string GOOGLE_VAULT_ICON = "/Content/icons/vault-hi.png";
            public const string AZURE_STORAGE_ICON = "/Content/icons/azurestorage-hi.png";
            public const string GOOGLE_CLOUD_STORAGE_ICON = "/Content/icons/googlecloudstorage-hi.png";
            public const string ORACLE_COMMUNICATIONS_ICON = "/Content/icons/oracleCommunications-hi.png";
            public const string GOOGLE_TAKEOUT_ICON = "/Content/icons/googletakeout-hi.png";
            public const string AMAZON_STORAGE_ICON = "/Content/icons/amazonstorage-hi.png";
            /// <summary>
            /// The mail archive icon points at the mbox image, so its file name does not follow its
            /// constant name.
            /// </summary>
            public const string MAIL_ARCHIVE_ICON = "/Content/icons/mbox-hi.png";
            public const string DUMMY_PLATFORM_ICON = "/Content/icons/dummyplatform-hi.png";

        }
        /// <summary>
        /// Each value is connDetails followed by a platform name.
        /// </summary>
        public static class Routes
        {
            public const string GOOGLE_APPS_ROUTE = "connDetailsGoogleApps";
            public const string LOTUS_NOTES_ROUTE = "connDetailsLotusNotes";
            public const string GROUP_WISE_ROUTE = "connDetailsGroupWise";
            public const string PST_ARCHIVE_ROUTE = "connDetailsPstArchive";
            public const string EXCHANGE_ROUTE = "connDetailsExchange";
            public const string OFFICE_ROUTE = "connDetailsOffice";
            public const string SCALIX_ROUTE = "connDetailsScalix";
            public const string IMAP_ROUTE = "connDetailsImap";
            public const string ZIMBRA_ROUTE = "connDetailsZimbra";
            public const string FIlE_SYSTEM_ROUTE = "connDetailsFileSystem";
            public const string BOX_ROUTE = "connDetailsBox";
            public const string DROPBOX_ROUTE = "connDetailsDropbox";
            public const string MAIL_ARCHIVE_ROUTE = "connDetailsMailArchive";
            public const string SHARE_POINT_ROUTE = "connDetailsSharePoint";
            public const string HOSTED_EXCHANGE_ROUTE = "connDetailsHostedExchange";
            public const string GOOGLE_VAULT_ROUTE = "connDetailsGoogleVault";
            public const string AZURE_STORAGE_ROUTE = "connDetailsAzureStorage";
            /// <summary>
            /// Azure storage has this Import route beside the plain one; Google Cloud storage has
            /// the same pair further down.
            /// </summary>
            public const string AZURE_STORAGE_IMPORT_ROUTE = "connDetailsAzureStorageImport";
            public const string ORACLE_COMMUNICATIONS_ROUTE = "connDetailsOracleCommunications";
            public const string GOOGLE_TAKEOUT_ROUTE = "connDetailsGoogleTakeout";
            public const string GOOGLE_CLOUD_STORAGE_ROUTE = "connDetailsGoogleCloudStorage";
            public const string GOOGLE_CLOUD_STORAGE_IMPORT_ROUTE = "connDetailsGoogleCloudStorageImport";
            public const string AMAZON_STORAGE_ROUTE = "connDetailsAmazonStorage";
            public const string DUMMY_PLATFORM_ROUTE = "connDetailsDummyPlatform";
        }
    }
}
