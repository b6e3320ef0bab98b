/*
 * Computes which migration actions the UI may offer for a given export/import platform pair. The
 * two migration enums are first mapped to domain platform values, and the configuration is asked
 * for the user types allowed on each side. Each flag in the result is simply whether its user type
 * appears in the matching list. The one remaining flag depends only on the source platform.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using ObbeNo.Domain.Platforms;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class AllowedActionsHelper : IAllowedActionsHelper
{
    public AllowedActionsHelper()
    {
    }

    public AllowedActionsDto BuildAllowedActionsModel(MigrationPlatformExport sourceMigrationExport, MigrationPlatformImport destinationMigrationExport)
    {
        SourcePlatform sourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(sourceMigrationExport);
        DestinationPlatform destPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destinationMigrationExport);

        // Import types feed the MigrateSelectedAs and MigrateSelectedTo flags, and export types
        // feed the Add flags. A type missing from its list, or an empty list, leaves the matching
        // flags false.
        List<UserType> allowedImportTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(sourcePlatform, destPlatform);
        List<UserType> allowedExportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(sourcePlatform, destPlatform);

        // Group drives both MigrateSelectedAsGoogleGroup and AddGroup, while DropboxTeamFolder has
        // only an Add flag and no migrate-as counterpart.
        AllowedActionsDto allowedActions = new()
        {
            MigrateSelectedAsGoogleGroup = allowedImportTypes.Contains(UserType.Group),
            MigrateSelectedAsUser = allowedImportTypes.Contains(UserType.User),
            MigrateSelectedAsResource = allowedImportTypes.Contains(UserType.Resource),
            MigrateSelectedAsPublicFolder = allowedImportTypes.Contains(UserType.PublicFolder),
            MigrateSelectedAsUnifiedGroup = allowedImportTypes.Contains(UserType.UnifiedGroup),
            MigrateSelectedAsMicrosoftTeam = allowedImportTypes.Contains(UserType.MicrosoftTeam),
            MigrateSelectedAsTeamSite = allowedImportTypes.Contains(UserType.TeamSite),
            MigrateSelectedToSharedDrive = allowedImportTypes.Contains(UserType.SharedDrive),
            MigrateSelectedAsGoogleSpace = allowedImportTypes.Contains(UserType.GoogleSpace),

            AddResource = allowedExportTypes.Contains(UserType.Resource),
            AddPublicFolder = allowedExportTypes.Contains(UserType.PublicFolder),
            AddUnifiedGroup = allowedExportTypes.Contains(UserType.UnifiedGroup),
            AddMicrosoftTeam = allowedExportTypes.Contains(UserType.MicrosoftTeam),
            AddTeamSite = allowedExportTypes.Contains(UserType.TeamSite),
            AddSharedDrive = allowedExportTypes.Contains(UserType.SharedDrive),
            AddGroup = allowedExportTypes.Contains(UserType.Group),
            AddDropboxTeamFolder = allowedExportTypes.Contains(UserType.DropboxTeamFolder),
            AddGoogleSpace = allowedExportTypes.Contains(UserType.GoogleSpace)
        };

        allowedActions.AllowAutoImportBatchItems = CheckAllowAutoImportBatchItems(sourcePlatform);

        return allowedActions;
    }

    internal static bool CheckAllowAutoImportBatchItems(SourcePlatform sourcePlatform)
    {
        // Auto-import of batch items is turned off for exactly three sources. Every other source
        // falls to the default and allows it, including any enum member added later.
        switch (sourcePlatform)
        {
            case SourcePlatform.SharePointOnline:
            case SourcePlatform.GoogleWorkspace:
            case SourcePlatform.ExchangeOnline:
                return false;
            default:
                return true;
        }
    }
}
