/*
 * Declares an export driven by an IMigrationExportConfiguration, run whole through Process or for
 * one folder by relative path, with a DeploymentUserGroupMap exposed read-only.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable disable

public interface IMigrationApiExportService
{
    void Process(IMigrationExportConfiguration migrationExportConfiguration);
    DeploymentUserGroupMap UsersGroupsMap { get; }
    void ProcessSharePointFolderObjects(string relativeFolderPath, IMigrationExportConfiguration migrationExportConfiguration);
}
