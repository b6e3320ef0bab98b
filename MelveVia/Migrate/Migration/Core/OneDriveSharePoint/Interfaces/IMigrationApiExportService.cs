/*
 * Declares an export run over a configured site or list, or over one relative folder path, and
 * exposes the deployment map of users and groups.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IMigrationApiExportService
    {
        void Process(IMigrationExportConfiguration migrationExportConfiguration);
        DeploymentUserGroupMap UsersGroupsMap { get; }
        void ProcessSharePointFolderObjects(string relativeFolderPath, IMigrationExportConfiguration migrationExportConfiguration);
    }
}
