/*
 * Declares a factory that builds the OneDrive and SharePoint services, importers, exporters and
 * Graph services. Several create methods take objects this same factory makes:
 * CreateOneDriveImporter takes an ISharePointOnlineService, CreateMigrationApiExportService takes
 * an IOneDriveCsom, and CreateOneDriveExporter takes an IOneDriveServiceReader and an
 * IExportBatchManager. Callers can therefore create those dependencies first and pass them on.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;
using static MelveVia.Migrate.Migration.Core.Groups.Office365Group.ChannelMessage;
using MelveVia.Migrate.Migration.SharePoint;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface IOneDriveSharePointObjectFactory
{
    IOneDriveCsom CreateOneDriveCsom();

    IOneDriveRest CreateOneDriveRest();

    /// <summary>
    /// Only userConfiguration is required; the Teams URL defaults to null, both flags default to
    /// false and userStatistics defaults to null.
    /// </summary>
    ISharePointOnlineService CreateSharePointOnlineService(UserConfiguration userConfiguration,
        string unifiedGroupMicrosoftTeamUrl = null, bool isTestConnection = false, bool isSitesMigration = false, IUserStatistics userStatistics = null);

    IOneDriveImporter CreateOneDriveImporter(UserConfiguration user, ISharePointOnlineService sharePointOnlineService);

    IMigrationApiExportService CreateMigrationApiExportService(UserConfiguration user, IUserStatistics statistics, IOneDriveCsom oneDriveCsom,
        IImportMonitor importMonitor);

    /// <summary>
    /// Every argument is required, including destinationUrl and isPrivateMicrosoftTeamChannel, and
    /// the reader and batch manager can come from CreateOneDriveServiceReader and
    /// CreateExportBatchManager.
    /// </summary>
    IOneDriveExporter CreateOneDriveExporter(UserConfiguration userConfiguration, IUserStatistics userStatistics,
        IOneDriveServiceReader oneDriveServiceReader,
        IImportMonitor importMonitor, IExportBatchManager exportBatchManager, IFailedItemManager failedItemManager,
        string destinationUrl,
        bool isPrivateMicrosoftTeamChannel);

    ISharePointAdminService CreateOneDriveAdminService(bool forceCheckSiteGlobalAdministrator = false);

    IO365GroupImporter CreateO365GroupImporter(UserConfiguration user, IUserStatistics statistics, IImportMonitor monitor);

    IGraphGroupService CreateGraphGroupService();

    IOneDriveConfig CreateOneDriveConfig(string domainName, string userName, bool isSitesMigration);

    IO365GroupsExporterHelper CreateO365GroupExporterHelper();

    IOneDriveServiceReader CreateOneDriveServiceReader(Configuration configuration, string importName, string userIdExport,
        bool forceCheckSiteGlobalAdministrator, bool isSiteMigration);

    /// <summary>
    /// Takes the package limits as a long size and an int item count.
    /// </summary>
    IExportBatchManager CreateExportBatchManager(UserConfiguration userConfiguration, long maxPackageSize,
        int maxPackageItems);

    IGraphService CreateGraphService();
}
