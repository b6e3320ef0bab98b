/*
 * Declares a reader that saves a manifest located by IManifestReaderOptions and a user-group map
 * found by path. It then exposes read-only counts for each kind of item and the highest list-item
 * id.
 */
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestReader
    {
        void SaveManifest(IManifestReaderOptions manifestReaderOptions);

        DeploymentUserGroupMap SaveDeploymentUserGroupMap(string deploymentUserGroupMapPath);

        int GetMaxListItemId();

        int DocumentLibrary { get; }

        int Files { get; }

        int Folders { get; }

        int ListItems { get; }

        int Lists { get; }

        int Total { get; }
    }
}
