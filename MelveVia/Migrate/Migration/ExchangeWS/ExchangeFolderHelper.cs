/*
 * Decides whether a folder may be migrated, based on its basic type and, for some types, its name.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public static class ExchangeFolderHelper
    {
        internal static bool IsFolderMigrationAllowed(Configuration configuration, BasicFolderType basicFolderType,
            string folderName)
        {
            switch (basicFolderType)
            {
                // These four types are allowed no matter what the folder name or configuration
                // says.
                case BasicFolderType.Default:
                case BasicFolderType.User:
                case BasicFolderType.Shared:
                case BasicFolderType.Seperate:
                    return true;
            }

            // Any other type is decided by the name rules for the location that type maps to, so
            // the same folder name can be allowed in one location and refused in another.
            return FolderNameUtils.AllowFolderMigration(configuration, folderName, FolderNameUtils.GetFolderLocationFromBasicFolderType(basicFolderType));
        }
    }
}
