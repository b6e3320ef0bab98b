using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;

namespace MelveVia.Migrate.Common.Database
{
    /// <summary>
    /// Utility class for cleaning up SQLite cache files from data and static folders.
    /// </summary>
    public static class SqliteCacheCleaner
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("SqliteCacheCleaner");

        /// <summary>
        /// Removes SQLite cache files from both data and static folders for a given database.
        /// </summary>
        /// <param name="databaseName">The name of the database/app to clean cache for.</param>
        /// <param name="folderContext">The folder context to reverse lookup left over data and static items in those folders.</param>
        public static void RemoveCacheFiles(string databaseName, FolderContext folderContext)
        {
            ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));
            ThrowIf.Argument.IsNull(folderContext, nameof(folderContext));

            // Clean data folder
            CleanCacheFilesFromFolder(folderContext.GetDataFolder(databaseName), "Data");

            // Clean static folder
            CleanCacheFilesFromFolder(folderContext.GetStaticFolder(databaseName), "Static");
        }

        /// <summary>
        /// Deletes every *.db3* and *.nsf* file in the folder, which also catches side files such
        /// as -journal or -wal.
        /// </summary>
        private static void CleanCacheFilesFromFolder(string folder, string folderType)
        {
            Logger.Debug("Remove cache files in {FolderType} directory: {DirectoryPath}", folderType, folder);

            if (!Directory.Exists(folder))
            {
                Logger.Debug("{FolderType} directory does not exist: {DirectoryPath}", folderType, folder);
                return;
            }

            var files = new List<string>(Directory.GetFiles(folder, "*.db3*"));
            files.AddRange(Directory.GetFiles(folder, "*.nsf*"));

            /*
             * Pooling leaves lingering file locks on sqlite files
             * Force a disconnect from all sqlite dbs before deleting
             */
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 10, 10000));

            foreach (string file in files)
            {
                // Pools are cleared before every file, because any open pooled connection keeps a
                // lock that makes the delete fail.
                SQLiteConnection.ClearAllPools();

                try
                {
                    if (File.Exists(file))
                    {
                        Logger.Debug("Removing cache file from {FolderType}: {CapturedFile}", folderType, file);
                        retryExecuter.Execute(() => File.Delete(file), "Removing cache file: " + file);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn("Unable to delete cache file from {FolderType}: {CapturedFile}. {ExMessage}", folderType, file, e.Message);
                }
            }

            Logger.Debug("Completed removing cache files from {FolderType} directory: {DirectoryPath}", folderType, folder);
        }

        /// <summary>
        /// Cleans cache files from the domains folder.
        /// This is a separate method as domains have a different structure than applications.
        /// </summary>
        public static void RemoveDomainCacheFiles(FolderContext folderContext)
        {
            ThrowIf.Argument.IsNull(folderContext, nameof(folderContext));

            string domainsFolder = Path.Combine(folderContext.GetBaseFolder(), FolderContext.DomainsFolderPart);
            Logger.Debug("Checking for domain cache files in: {DomainsFolder}", domainsFolder);

            if (!Directory.Exists(domainsFolder))
            {
                Logger.Debug("Domains folder does not exist: {DomainsFolder}", domainsFolder);
                return;
            }

            try
            {
                // Get all domain directories
                var domainDirectories = Directory.GetDirectories(domainsFolder);
                Logger.Info("Found {DomainCount} domain directories to clean", domainDirectories.Length);

                foreach (var domainDirectory in domainDirectories)
                {
                    var domainName = Path.GetFileName(domainDirectory);

                    // Clean static folder for each domain (domains typically store cache files in static folder)
                    var staticFolder = Path.Combine(domainDirectory, FolderContext.StaticFolderPart);
                    if (Directory.Exists(staticFolder))
                    {
                        CleanCacheFilesFromFolder(staticFolder, $"Domain '{domainName}' Static");
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error while cleaning domain cache files from: {DomainsFolder}", domainsFolder);
            }
        }
    }
}
