/*
 * Folds the engine's many export and import platform values onto the portal's coarser source and
 * destination enums using two switch expressions. Versioned families collapse to one value: every
 * listed SharePoint version becomes SharePoint, and every Exchange version plus EWS becomes
 * Exchange. Several products also share one value, so the mapping is many-to-one and cannot be
 * reversed. A value not listed falls to Unknown rather than throwing.
 */
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Platforms;

/// <summary>
/// Maps the engine's export and import platforms onto the portal's source and destination platforms.
/// </summary>
public static class PlatformsConverter
{
    /// <summary>
    /// On the source side, ExchangeOnlineArchive merges into Office365, while ExchangeOnline and
    /// HostedExchange keep values of their own. The backup storage variants join their plain
    /// storage platform.
    /// </summary>
    public static SourcePlatform MapSourcePlatformByMigrationPlatformExport(MigrationPlatformExport platform)
    {
        // For example, Exchange2010 gives Exchange, SharePoint2016 gives SharePoint,
        // BackupAmazonStorage gives AmazonStorage, and Pst gives PST; an unlisted export gives
        // Unknown.
        return platform switch
        {
            MigrationPlatformExport.GoogleAppsMigration => SourcePlatform.GoogleWorkspace,
            MigrationPlatformExport.GoogleVault => SourcePlatform.GoogleVault,
            MigrationPlatformExport.GoogleTakeout => SourcePlatform.GoogleTakeout,
            MigrationPlatformExport.GoogleCloudStorage or MigrationPlatformExport.BackupGoogleCloudStorage => SourcePlatform.GoogleCloudStorage,
            MigrationPlatformExport.Office365 or MigrationPlatformExport.ExchangeOnlineArchive => SourcePlatform.Office365,
            MigrationPlatformExport.ExchangeOnline => SourcePlatform.ExchangeOnline,
            MigrationPlatformExport.OneDrive => SourcePlatform.OneDrive,
            MigrationPlatformExport.SharePointOnline => SourcePlatform.SharePointOnline,
            MigrationPlatformExport.SharePoint2007 or MigrationPlatformExport.SharePoint2010 or MigrationPlatformExport.SharePoint2013
                or MigrationPlatformExport.SharePoint2016 or MigrationPlatformExport.SharePoint2019 => SourcePlatform.SharePoint,
            MigrationPlatformExport.Exchange2000 or MigrationPlatformExport.Exchange2003 or MigrationPlatformExport.Exchange2007
                or MigrationPlatformExport.Exchange2010 or MigrationPlatformExport.Exchange2013 or MigrationPlatformExport.Exchange2016
                or MigrationPlatformExport.Exchange2019 or MigrationPlatformExport.EwsExchange or MigrationPlatformExport.ExchangeEWS => SourcePlatform.Exchange,
            MigrationPlatformExport.HostedExchange => SourcePlatform.HostedExchange,
            MigrationPlatformExport.Imap => SourcePlatform.Imap,
            MigrationPlatformExport.Zimbra => SourcePlatform.Zimbra,
            MigrationPlatformExport.Pst => SourcePlatform.PST,
            MigrationPlatformExport.MailArchive => SourcePlatform.MailArchive,
            MigrationPlatformExport.FileSystem => SourcePlatform.FileSystem,
            MigrationPlatformExport.Box => SourcePlatform.Box,
            MigrationPlatformExport.Dropbox => SourcePlatform.Dropbox,
            MigrationPlatformExport.AmazonStorage or MigrationPlatformExport.BackupAmazonStorage => SourcePlatform.AmazonStorage,
            MigrationPlatformExport.AzureStorage => SourcePlatform.AzureStorage,
            MigrationPlatformExport.Scalix => SourcePlatform.Scalix,
            MigrationPlatformExport.OracleCommunications => SourcePlatform.OracleCommunications,
            MigrationPlatformExport.DummyPlatform => SourcePlatform.Dummy,
            _ => SourcePlatform.Unknown
        };
    }

    /// <summary>
    /// On the destination side, ExchangeOnline and Teams merge into Office365, unlike the source
    /// side where ExchangeOnline stays separate. ExchangeOnlineArchive keeps its own value here.
    /// Every listed Google import kind, including shared drives and groups, becomes
    /// GoogleWorkspace.
    /// </summary>
    public static DestinationPlatform MapDestinationPlatformByMigrationPlatformImport(MigrationPlatformImport platform)
    {
        // For example, SharePointDocumentLibrary gives SharePointOnline, OneDriveBusiness gives
        // OneDrive and DropBox gives Dropbox. Any import value not listed gives Unknown, so
        // callers must handle Unknown instead of catching an exception.
        return platform switch
        {
            MigrationPlatformImport.GoogleApps or MigrationPlatformImport.GoogleSharedDrive or MigrationPlatformImport.GoogleWorkspaceIndividual
                or MigrationPlatformImport.GoogleWorkspaceAdmin or MigrationPlatformImport.GoogleWorkspaceRegional
                or MigrationPlatformImport.GoogleGroup => DestinationPlatform.GoogleWorkspace,
            MigrationPlatformImport.GoogleVault => DestinationPlatform.GoogleVault,
            MigrationPlatformImport.GoogleCloudStorage => DestinationPlatform.GoogleCloudStorage,
            MigrationPlatformImport.Office365 or MigrationPlatformImport.ExchangeOnline or MigrationPlatformImport.Teams => DestinationPlatform.Office365,
            MigrationPlatformImport.ExchangeOnlineArchive => DestinationPlatform.ExchangeOnlineArchive,
            MigrationPlatformImport.OneDrive or MigrationPlatformImport.OneDriveBusiness => DestinationPlatform.OneDrive,
            MigrationPlatformImport.SharePointOnline or MigrationPlatformImport.SharePointDocumentLibrary => DestinationPlatform.SharePointOnline,
            MigrationPlatformImport.SharePoint => DestinationPlatform.SharePoint,
            MigrationPlatformImport.Exchange2007 or MigrationPlatformImport.Exchange2010 or MigrationPlatformImport.Exchange2013
                or MigrationPlatformImport.Exchange2016 or MigrationPlatformImport.Exchange2019 or MigrationPlatformImport.Exchange
                or MigrationPlatformImport.EWS => DestinationPlatform.Exchange,
            MigrationPlatformImport.Box => DestinationPlatform.Box,
            MigrationPlatformImport.DropBox => DestinationPlatform.Dropbox,
            MigrationPlatformImport.AmazonStorage => DestinationPlatform.AmazonStorage,
            MigrationPlatformImport.AzureStorage => DestinationPlatform.AzureStorage,
            MigrationPlatformImport.Pst => DestinationPlatform.Pst,
            _ => DestinationPlatform.Unknown
        };
    }
}
