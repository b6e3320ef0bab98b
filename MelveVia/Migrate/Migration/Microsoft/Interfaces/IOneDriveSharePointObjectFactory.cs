/*
 * Builds the OneDrive and SharePoint services, so callers get the CSOM and REST clients,
 * importers, exporters, readers, admin and Graph services from one place. Several creators take
 * objects made by others here: CreateOneDriveImporter needs an ISharePointOnlineService from
 * CreateSharePointOnlineService, CreateMigrationApiExportService needs an IOneDriveCsom, and
 * CreateOneDriveExporter needs an IOneDriveServiceReader and an IExportBatchManager, both of which
 * this factory can create. That sets a build order, with services first and then the importers or
 * exporters that use them.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IOneDriveSharePointObjectFactory
{
    IOneDriveCsom CreateOneDriveCsom();
    IOneDriveRest CreateOneDriveRest();

    ISharePointOnlineService CreateSharePointOnlineService(
        UserConfiguration userConfiguration,
        string? unifiedGroupMicrosoftTeamUrl = null,
        bool isTestConnection = false,
        bool isSitesMigration = false,
        IUserStatistics? userStatistics = null);
    
    IOneDriveImporter CreateOneDriveImporter(UserConfiguration user, ISharePointOnlineService sharePointOnlineService);

    IMigrationApiExportService CreateMigrationApiExportService(UserConfiguration user, IUserStatistics statistics,
        IOneDriveCsom oneDriveCsom, IImportMonitor importMonitor);

    /// <summary>
    /// This is the one member here that builds nothing; it removes an export container by node id.
    /// </summary>
    void DeleteMigrationApiExportContainer(string nodeId);
    IOneDriveExporter CreateOneDriveExporter(UserConfiguration userConfiguration,
        IUserStatistics userStatistics, IOneDriveServiceReader oneDriveServiceReader,
        IImportMonitor importMonitor, IExportBatchManager exportBatchManager,
        IFailedItemManager failedItemManager, string destinationUrl, bool isPrivateMicrosoftTeamChannel);
    
    ISharePointAdminService CreateOneDriveAdminService(bool forceCheckSiteGlobalAdministrator = false);
    
    IO365GroupImporter CreateO365GroupImporter(UserConfiguration user, IUserStatistics statistics, IImportMonitor monitor);
    IGraphGroupService CreateGraphGroupService();
    IOneDriveConfig CreateOneDriveConfig(string domainName, string userName, bool isSitesMigration);
    IO365GroupsExporterHelper CreateO365GroupExporterHelper();
    IOneDriveServiceReader CreateOneDriveServiceReader(Configuration configuration, string importName, string userIdExport, bool forceCheckSiteGlobalAdministrator, bool isSiteMigration);

    /// <summary>
    /// Takes separate limits for package size, as a long, and for item count, as an int.
    /// </summary>
    IExportBatchManager CreateExportBatchManager(UserConfiguration userConfiguration, long maxPackageSize, int maxPackageItems);

    IGraphService CreateGraphService();
}
