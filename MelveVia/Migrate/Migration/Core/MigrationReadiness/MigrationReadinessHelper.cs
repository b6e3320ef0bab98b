using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.MigrationReadiness;

public static class MigrationReadinessHelper
{
    // This will return True if MigrationReadiness has to be run to create Drive Mapped Users
    // Currently check to run only happens for GoogleApps - GoogleAppsMigration and docs or users are selected
    public static bool IsDriveReadinessRequiredForConfig(Configuration configuration)
    {
        if (configuration.MigrationPlatformImport.Equals(MigrationPlatformImport.GoogleApps))
        {
            if (configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleAppsMigration))
            {
                // Either any user set to process both documents and the user, or a document
                // migration type other than None, makes the scan needed.
                return (configuration.UserConfigurations.Any(c => c.ProcessDocuments && c.ProcessUser))
                       || (!configuration.DocumentsMigrationType.Equals(DocumentMigrationType.None));
            }
        }

        return false;
    }
}
