using MelveVia.Migrate.Migration.Core.Attributes;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Members without an explicit value number on from the one before, so GoogleApps is 0 through
    /// Office365 at 7, and 8 is left unused.
    /// </summary>
    public enum MigrationPlatformImport
    {
        [PlatformGroup("Google Workspace", "Cloud Platforms", PlatformConstants.Routes.GOOGLE_APPS_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_APPS_ICON)]
        [Description("Google Workspace")]
        GoogleApps,
        [PlatformGroup("Google Vault", "Archives", PlatformConstants.Routes.GOOGLE_VAULT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_VAULT_ICON)]
        [Description("Google Vault")]
        GoogleVault,
        /// <summary>
        /// Only Exchange2007 carries the group, and it lists the later Exchange versions by their
        /// integer values, so that one entry covers every version.
        /// </summary>
        [PlatformGroup("Microsoft Exchange", "Legacy Platforms", PlatformConstants.Routes.EXCHANGE_ROUTE, (int)MigrationPlatformImport.Exchange2010, (int)MigrationPlatformImport.Exchange2013, (int)MigrationPlatformImport.Exchange2016, (int)MigrationPlatformImport.Exchange2019)]
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2007 SP1+/BPOS")]
        Exchange2007,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2010 SP2+")]
        Exchange2010,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2013")]
        Exchange2013,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2016")]
        Exchange2016,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2019 or Higher")]
        Exchange2019,
        [PlatformGroup("Microsoft 365 Online Archive", "Archives", PlatformConstants.Routes.OFFICE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.OFFICE_ARCHIVE_ICON)]
        [Description("Microsoft 365 Online Archive")]
        ExchangeOnlineArchive,
        [PlatformGroup("Microsoft 365", "Cloud Platforms", PlatformConstants.Routes.OFFICE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.OFFICE_ICON)]
        [Description("Microsoft 365")]
        Office365,
        /// <summary>
        /// Fixed at 9 so that the stored value stays the same whatever members are added above it.
        /// </summary>
        [PlatformGroup("Azure Storage", "Archives", PlatformConstants.Routes.AZURE_STORAGE_IMPORT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.AZURE_STORAGE_ICON)]
        [PlatformCentralisedLogging]
        [Description("Azure Storage")]
        AzureStorage = 9,
        [PlatformGroup("Google Cloud Storage", "Archives", PlatformConstants.Routes.GOOGLE_CLOUD_STORAGE_IMPORT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_CLOUD_STORAGE_ICON)]
        [PlatformCentralisedLogging]
        [Description("Google Cloud Storage")]
        GoogleCloudStorage = 10,
        [PlatformGroup("Amazon S3", "Archives", PlatformConstants.Routes.AMAZON_STORAGE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.AMAZON_STORAGE_ICON)]
        [Description("Amazon S3")]
        AmazonStorage = 11
    }
}
