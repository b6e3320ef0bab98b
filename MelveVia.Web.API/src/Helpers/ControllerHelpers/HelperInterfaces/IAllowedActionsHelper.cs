/*
 * Builds an AllowedActionsDto for a given pair of source export platform and destination import
 * platform.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IAllowedActionsHelper
    {
        AllowedActionsDto BuildAllowedActionsModel(MigrationPlatformExport sourceMigrationExport, MigrationPlatformImport destinationMigrationExport);
    }
}
