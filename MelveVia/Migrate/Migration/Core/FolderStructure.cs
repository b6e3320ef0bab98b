/*
 * Prepares the working folders an application run needs, all resolved through the configuration's
 * storage context, which is initialised first. It creates the application, temp, history, data,
 * static and result folders and clears selected json and tmp files from the static folder. For
 * multi-server migrations it adds per-domain folders, and it creates the drive scan results folder
 * last.
 */
using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core
{
    public static class FolderStructure
    {
        public static void CreateRequiredFolders(Configuration configuration, bool throwImportDomainEmptyException = true)
        {
            configuration.InitStorageContext();
            string appName = configuration.ApplicationName;
            string importDomain = configuration.ImportDomain;

            // Directory.CreateDirectory does nothing for a folder that already exists, so repeated
            // calls leave existing folders in place.
            Directory.CreateDirectory(configuration.StorageContext.GetTempFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetApplicationFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetHistoryFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetDataFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetStaticFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetBaseResultsFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetBaseMigrationReadinessScanResultsFolder(appName));

            FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), ".json");

            // These patterns have no wildcard and name exact files, such as "docMapped.json".
            foreach (string file in new[] { "docMapped", "driveCsvArguments", "driveCsvHeaders", "driveResults" })
            {
                FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), file + ".json");
            }

            // The patterns become "*.tmp", "driveResults*.tmp" and "driveCsvArguments*.tmp".
            foreach (string file in new[] { string.Empty, "driveResults", "driveCsvArguments" })
            {
                FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), file + "*.tmp");
            }

            if (configuration.MultiServerMigration)
            {
                if (!string.IsNullOrEmpty(importDomain))
                {
                    Directory.CreateDirectory(configuration.StorageContext.GetDomainHistoryFolder(importDomain));
                    Directory.CreateDirectory(configuration.StorageContext.GetDomainStaticFolder(importDomain));
                    if (!string.IsNullOrEmpty(appName))
                    {
                        // The failed-item folder is keyed by domain and application, so it is left
                        // out when there is no application name.
                        Directory.CreateDirectory(configuration.StorageContext.GetDomainFailedItemFolder(importDomain, appName));
                    }
                }
                else if (throwImportDomainEmptyException)
                {
                    // This is thrown after the shared folders are created, so in this case the
                    // drive scan results folder below is not created.
                    throw new ArgumentException("configuration.ImportDomain is required");
                }
            }

            Directory.CreateDirectory(configuration.StorageContext.GetBaseDriveScanResultsFolder(appName));
        }
    }
}
