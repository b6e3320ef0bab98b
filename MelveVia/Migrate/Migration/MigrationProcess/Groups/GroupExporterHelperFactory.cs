/*
 * Chooses a groups exporter helper from the configuration's export platform and, for Google Drive,
 * its import platform too. It returns a Google helper only for Google Drive exports into GSuites
 * or GovG5, and an O365 helper for any O365 export. Every other pairing yields null, so callers
 * must handle a null result.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using System;

namespace MelveVia.Migrate.Migration.MigrationProcess.Groups
{
    /// <summary>
    /// Class GroupExporterHelperFactory.
    /// </summary>
    public class GroupExporterHelperFactory : IGroupExporterHelperFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupExporterHelperFactory"/> class.
        /// </summary>
        public GroupExporterHelperFactory()
        {
        }

        /// <summary>
        /// Builds the groups exporter helper.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>IGroupsExporterHelper.</returns>
        public IGroupsExporterHelper BuildGroupsExporterHelper(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Stays null when no case below matches, and the method returns it without throwing.
            IGroupsExporterHelper groupsExporterHelper = null;

            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.GoogleDrive:

                    // Google Drive exports get a helper only for the two Google import targets.
                    // Other import platforms leave the result null.
                    switch (configuration.MigrationPlatformImport)
                    {
                        case MigrationPlatformImport.GSuites:
                        case MigrationPlatformImport.GovG5:
                            groupsExporterHelper = new GoogleGroupsExporterHelper(configuration);
                            break;
                    }

                    break;

                case MigrationPlatformExport.O365:

                    // The import platform is not checked for O365 exports.
                    groupsExporterHelper = new O365GroupExporterHelper(configuration);
                    break;
            }

            return groupsExporterHelper;
        }
    }
}
